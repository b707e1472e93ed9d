using System.Linq.Expressions;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

/// <summary>
/// Finds whether a query asks for given cards by key (IsnDoc or IsnRefDoc compared with a value):
/// such cards may also be reached through the links that the user followed in this session.
/// </summary>
public class DocRcQueryVisitedNodesVisitor : ExpressionVisitor
{
    private static readonly HashSet<string> CardKeys = ["IsnDoc", "IsnRefDoc"];

    public bool CheckVisitedNodes { get; private set; }

    protected override Expression VisitBinary(BinaryExpression node)
    {
        if (node.NodeType == ExpressionType.Equal && (IsCardKey(node.Left) || IsCardKey(node.Right)))
            CheckVisitedNodes = true;
        return base.VisitBinary(node);
    }

    private static bool IsCardKey(Expression expression)
        => (expression is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : expression)
            is MemberExpression { Member.Name: var name } && CardKeys.Contains(name);
}
