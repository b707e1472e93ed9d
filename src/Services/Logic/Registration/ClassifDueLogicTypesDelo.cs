/*
 * Supplies two pieces of data for the same six classifier entity types. The first is a function
 * that loads an entity's parent. The second is the tech right that governs the type, plus a flag
 * for whether the user's group is considered. Both dictionaries are static, so every instance
 * shares them. Parent lookups go through the data context helper and resolve each entity's
 * ParentNode reference.
 */
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using System.Linq.Expressions;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration
{
    internal class ClassifDueLogicTypesDelo : IClassifDueLogicTypes
    {
        /// <summary>
        /// Each function casts the entity to its key interface, so it must be called with an entity
        /// of that type or the cast throws. A department with a non-null IsnContact returns null
        /// without querying, so it is treated as having no parent.
        /// </summary>
        private static readonly Dictionary<Type, Func<DataContextHelperService, IKeyedEntity, CancellationToken, Task<IKeyedEntity?>>> _classifGetParentMap = new()
        {
            {
                typeof(IOrganizCl),
                async (DataContextHelperService dbh, IKeyedEntity obj, CancellationToken ct)
                    => await dbh.GetEntityFromReferenceAsync((IOrganizCl)obj, (IOrganizCl p)=>p.ParentNode, ct)
            },
            {
                typeof(ICitstatusCl),
                async (DataContextHelperService dbh, IKeyedEntity obj, CancellationToken ct)
                    => await dbh.GetEntityFromReferenceAsync((ICitstatusCl)obj, (ICitstatusCl p)=>p.ParentNode, ct)
            },
            {
                typeof(IDepartment),
                async (DataContextHelperService dbh, IKeyedEntity obj, CancellationToken ct)
                    =>  ((IDepartment)obj).IsnContact == null ? await dbh.GetEntityFromReferenceAsync((IDepartment)obj, (IDepartment p)=>p.ParentNode, ct) : null
            },
            {
                typeof(IDocgroupCl),
                async (DataContextHelperService dbh, IKeyedEntity obj, CancellationToken ct)
                    => await dbh.GetEntityFromReferenceAsync((IDocgroupCl)obj, (IDocgroupCl p)=>p.ParentNode, ct)
            },
            {
                typeof(IRegionCl),
                async (DataContextHelperService dbh, IKeyedEntity obj, CancellationToken ct)
                    => await dbh.GetEntityFromReferenceAsync((IRegionCl)obj, (IRegionCl p)=>p.ParentNode, ct)
            },
            {
                typeof(IRubricCl),
                async (DataContextHelperService dbh, IKeyedEntity obj, CancellationToken ct)
                    => await dbh.GetEntityFromReferenceAsync((IRubricCl)obj, (IRubricCl p)=>p.ParentNode, ct)
            },
        };

        /// <summary>
        /// Returns the shared static dictionary itself, so any change made through it is seen by
        /// every instance.
        /// </summary>
        public Dictionary<Type, Func<DataContextHelperService, IKeyedEntity, CancellationToken, Task<IKeyedEntity?>>> ClassifGetParentMap => _classifGetParentMap;

        /// <summary>
        /// The bool is the ConsiderUserGroup flag; it is true for departments, document groups and
        /// rubrics.
        /// </summary>
        private static readonly Dictionary<Type, (TechRightBase, bool)> _supportedTypes = new()
        {
            { typeof(IOrganizCl), (TechRightDelo.OrganizList, false)},
            { typeof(ICitstatusCl), (TechRightDelo.Citstatuses,false)},
            { typeof(IDepartment), (TechRightDelo.Departments, true)},
            { typeof(IDocgroupCl), (TechRightDelo.Docgroups, true)},
            { typeof(IRegionCl), (TechRightDelo.Regions, false)},
            { typeof(IRubricCl), (TechRightDelo.Rubrics, true)}
        };

        /// <summary>
        /// The unnamed tuple type converts to this named shape through identity conversion, so the
        /// same static dictionary is returned.
        /// </summary>
        public Dictionary<Type, (TechRightBase TechRight, bool ConsiderUserGroup)> SupportedTypes => _supportedTypes;
    }
}
