/*
 * Tells DbLockHelperService how to find an entity's lock owner: a fixed MainType or a
 * MainTypeAccessor that computes it, plus MainEntityAccessor, called only when that type differs
 * from the entity's own main interface.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    public class DbLockRules
    {
        public System.Func<DataContextHelperService, IKeyedEntity, CancellationToken, Task<IKeyedEntity>> MainEntityAccessor { get; set; } = null!;
        public System.Type? MainType { get; set; }
        public System.Func<DataContextHelperService, IKeyedEntity, CancellationToken, Task<System.Type>> MainTypeAccessor { get; set; } = null!;
    }
}
