// Stand-in for the host platform's key filter (Briraria.Platform.Storage): the rows that match any
// of several keys, each key giving its own condition.
using System.Linq.Expressions;

namespace Briraria.Platform.Storage;

public static class KeyFilterExtensions
{
    public static IQueryable<T> In<T, TKey>(this IQueryable<T> source, IEnumerable<TKey> keys, Func<TKey, Expression<Func<T, bool>>> keyCondition)
    {
        var parameter = Expression.Parameter(typeof(T), "p");
        Expression body = Expression.Constant(false);
        foreach (var key in keys)
        {
            var condition = keyCondition(key);
            body = Expression.OrElse(body, new ParameterReplacer(condition.Parameters[0], parameter).Visit(condition.Body));
        }
        return source.Where(Expression.Lambda<Func<T, bool>>(body, parameter));
    }

    private sealed class ParameterReplacer(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
    {
        protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : node;
    }
}
