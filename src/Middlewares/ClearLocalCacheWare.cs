using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    public class ClearLocalCacheWare : IMiddleware<MutationContext>
    {
        /// <summary>
        /// Removes each deleted IRefFile, IRefLink and IAddress from its owner's collection by
        /// property name. Otherwise the owners would still list deleted rows. Orphan rows with no
        /// owner are skipped.
        /// </summary>
        internal static void ClearPolymorphicCollectionsIfDeleted(MutationContext context)
        {
            // удаляем связи файла в БД ссылок на объекты (обратная связь для удалённых файлов)
            foreach (var owner in context.Db.ChangeTracker.Get<IRefFile>(p => p.State == EntityState.Deleted))
            {
                var ownerBriraria = owner.Owner;
                if (ownerBriraria != null)
                {
                    ((IEnumerable<IRefFile>)ownerBriraria["RefFiles"]).Remove(owner);
                }
            }

            // удаляем связи объекта в БД ссылок на связанные объекты (обратная связь для удалённых объектов)
            foreach (var owner in context.Db.ChangeTracker.Get<IRefLink>(p => p.State == EntityState.Deleted))
            {
                var ownerBriraria = owner.Owner;
                if (ownerBriraria != null)
                {
                    ((IEnumerable<IRefLink>)ownerBriraria["RefLinks"]).Remove(owner);
                }
            }

            // удаляем связи объекта в БД адресов (обратная связь для удалённых объектов)
            foreach (var owner in context.Db.ChangeTracker.Get<IAddress>(p => p.State == EntityState.Deleted))
            {
                var ownerBriraria = owner.Owner;
                if (ownerBriraria != null)
                {
                    ((IEnumerable<IAddress>)ownerBriraria["Addresses"]).Remove(owner);
                }
            }
        }

        public async Task InvokeAsync(MutationContext context, Delegate<MutationContext> next)
        {
            // Must run before the next middleware so that the changes are saved with consistent
            // owner collections.
            ClearPolymorphicCollectionsIfDeleted(context);

            // Вызов следующего мидлваря
            await next.Invoke(context);
        }
    }
}
