/*
 * Adds rights checks to a query for the current user. It initialises the shared data-context
 * helper with the query context, lets a checker from the factory add its restrictions, and runs
 * the rest of the pipeline. Afterwards it gives the same checker a reverse pass.
 */
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Rights;
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    /// <summary>
    /// Мидлварь провеки прав
    /// </summary>
    public class QueryAuthorizationWare<T> : IMiddleware<QueryContext<T>>
    {
        private readonly QueryRightsCheckerFactory _factory;

        private readonly DataContextHelperService _dataContextHelperService;

        public QueryAuthorizationWare(QueryRightsCheckerFactory factory, DataContextHelperService dataContextHelperService)
        {
            _factory = factory;
            _dataContextHelperService = dataContextHelperService;
        }

        public async Task InvokeAsync(QueryContext<T> context, Delegate<QueryContext<T>> next)
        {
            // The user is passed to the factory without a null check.
            var user = context.GetDeloContext().User;
            
            _dataContextHelperService.Init(context);
            
            var checker = _factory.CreateChecker<T>(user);
            await checker.AddRightsCheckAsync<T>(context);
            
            await next(context);

            await checker.ApplyReverseAsync<T>(context);
        }
    }
}
