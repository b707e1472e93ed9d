/*
 * Maps a parent entity type to loaders for child records that are handled together with it on
 * delete. Only IDocRc is registered here. Its children are the DosDocs rows that share its IsnDoc.
 */
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration
{
    internal class DeleteChildListsLogicTypesDelo : IDeleteChildListsLogicTypes
    {
        /// <summary>
        /// A type maps to a list, so several child loaders can run for one parent type.
        /// </summary>
        private static readonly Dictionary<Type, List<Func<IDataContext, IKeyedEntity, Task<IEnumerable<IKeyedEntity>>>>> _supportedTypes = new()
        {
            {
                typeof(IDocRc), new()
                {
                    async (IDataContext db, IKeyedEntity parent) =>
                    {
                        IDocRc rc = (IDocRc)parent;
                        // The rows are loaded with AsNoTracking, so the context does not track the
                        // returned entities.
                        return await db.DosDocs.Where(p => p.IsnDoc == rc.IsnDoc).AsNoTracking().ToListAsync();
                    }
                }
            }
        };

        public Dictionary<Type, List<Func<IDataContext, IKeyedEntity, Task<IEnumerable<IKeyedEntity>>>>> SupportedTypes => _supportedTypes;
    }
}
