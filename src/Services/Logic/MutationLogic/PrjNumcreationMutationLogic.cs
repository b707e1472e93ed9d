/*
 * Applies a project numbering change after the save by passing the operation and the number base,
 * document group, year and current number from Numcreation to ChangePrjNumcreationAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class PrjNumcreationMutationLogic : BaseNumcreationMutationLogic
    {
        public PrjNumcreationMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // Each value is cast to long?, so a null value in Numcreation reaches the helper as
            // null.
            await DataContextHelper.ChangePrjNumcreationAsync(
                Oper, 
                (long?)Numcreation["IsnNumBase"], 
                (long?)Numcreation["IsnDocgroup"],
                (long?)Numcreation["YearNumber"], 
                (long?)Numcreation["CurrentNumber"],
                cancellationToken);
        }
    }
}
