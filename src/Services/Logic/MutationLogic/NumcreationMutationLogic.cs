/*
 * Reverses a numbering change by passing Oper and the numbering base, document group, year and
 * current number read from Numcreation to ChangeNumcreationAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public class NumcreationMutationLogic : BaseNumcreationMutationLogic
{
    public NumcreationMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context) { }

    public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
    {
        // Each value is cast with "as long?", so a value that is not a long arrives as null
        // instead of throwing.
        await DataContextHelper.ChangeNumcreationAsync(Oper,
            Numcreation["IsnNumBase"] as long?,
            Numcreation["IsnDocgroup"] as long?,
            Numcreation["YearNumber"] as long?,
            Numcreation["CurrentNumber"] as long?,
            cancellationToken);
    }
}
