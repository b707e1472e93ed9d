/*
 * Declares the rules for two entity types, IDocRc and IResolution, kept in one static dictionary
 * that every instance shares through Entities. For each type, a MutationLogicHeadRules object
 * bundles four things: getters that return child collections, getters that return single related
 * entities, a function that computes an ordering number, and, for resolutions only, a step that
 * adds an argument to the mutation context. The rules hold only delegates and no per-call state.
 * Each delegate casts its IKeyedEntity argument to the key type, so it only works on entities of
 * that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    internal class MutationLogicHeadMapPartDelo: IMutationLogicHeadMapPart
    {
        /// <summary>
        /// Walks up the ParentResolution chain and adds 1 to order for each ancestor. It then
        /// returns order * 100 plus the Weight of the topmost resolution it reaches, so deeper
        /// resolutions sort later. Example: a resolution whose parent has no parent of its own and
        /// has Weight 3, called with order 2, recurses once with order 3 and returns 303.
        /// </summary>
        private static long GetOrder(IResolution resolution, long order)
        {
            // The check against the resolution itself stops the recursion when a resolution is
            // recorded as its own parent.
            if (resolution.ParentResolution != null && resolution.ParentResolution != resolution)
            {
                return GetOrder(resolution.ParentResolution, order + 1);
            }

            // A missing Weight counts as 0, so a root resolution with no weight, called with order
            // 2, yields 200.
            return order * 100 + (resolution.Weight ?? 0);
        }

        /// <summary>
        /// Keyed by entity type. Each value lists what to collect under an entity of that type and
        /// how to order it.
        /// </summary>
        private static readonly Dictionary<Type, MutationLogicHeadRules> _entities = new()
        {
            {
                typeof(IDocRc),
                new MutationLogicHeadRules(
                    new List<Func<IKeyedEntity, IEnumerable<IKeyedEntity>>>()
                    {
                        entity => ((IDocRc)entity).DocWho,
                        entity => ((IDocRc)entity).DocSigns,
                        entity => ((IDocRc)entity).DocExes,
                        entity => ((IDocRc)entity).DosDocs,
                        entity => ((IDocRc)entity).Journals,
                        entity => ((IDocRc)entity).Forwards,
                        entity => ((IDocRc)entity).Acquaintances,
                        entity => ((IDocRc)entity).RefAccessCards,
                        entity => ((IDocRc)entity).RefCorresps,
                        entity => ((IDocRc)entity).RefSends,
                        entity => ((IDocRc)entity).RefRubrics,
                        entity =>
                        {
                            // Collects the ArRubricValue of every RefRubrics item. Unlike the
                            // LibFilelink getter below, it adds values without a null check.
                            var list = new List<IArRubricValue>();
                            foreach (var d in ((IDocRc)entity).RefRubrics)
                            {
                                list.Add(d.ArRubricValue);
                            }

                            return list;
                        },
                        entity => ((IDocRc)entity).RefLetters,
                        entity => ((IDocRc)entity).RefSoisps,
                        entity => ((IDocRc)entity).RefVisas,
                        entity => ((IDocRc)entity).DocFolderItems,
                        entity => ((IDocRc)entity).RefFiles,
                        entity => ((IDocRc)entity).RefLinks,
                        entity =>
                        {
                            // Flattens the RefFileEds of every attached file into one list, so
                            // these grandchildren are gathered along with the direct children.
                            var list = new List<IRefFileEds>();
                            foreach (var f in ((IDocRc)entity).RefFiles)
                            {
                                list.AddRange(f.RefFileEds);
                            }

                            return list;
                        },
                        entity =>
                        {
                            var list = new List<IRefFileAccess>();
                            foreach (var f in ((IDocRc)entity).RefFiles)
                            {
                                list.AddRange(f.RefFileAccesses);
                            }

                            return list;
                        },
                        entity =>
                        {
                            // Skips files with no LibFilelink, so the list contains only linked
                            // entries.
                            var list = new List<ILibFilelink>();
                            foreach (var f in ((IDocRc)entity).RefFiles)
                            {
                                if (f.LibFilelink != null)
                                    list.Add(f.LibFilelink);
                            }

                            return list;
                        },
                    },
                    new List<Func<IKeyedEntity, IKeyedEntity>>()
                    {
                        entity => ((IDocRc)entity).ArRcValue, // arRcValue
                    },
                    ent => 1)
            },
            {
                typeof(IResolution),
                new MutationLogicHeadRules(
                    new List<Func<IKeyedEntity, IEnumerable<IKeyedEntity>>>()
                    {
                        entity => ((IResolution)entity).Replies,
                        entity => ((IResolution)entity).ResolutionCards,
                        entity => ((IResolution)entity).ResolutionPrjCopies,
                        entity => ((IResolution)entity).Prolongations,
                        entity =>
                        {
                            // Gathers the reminders of every reply, reaching two levels below the
                            // resolution.
                            var list = new List<IReminder>();
                            foreach (var d in ((IResolution)entity).Replies)
                            {
                                list.AddRange(d.Reminders);
                            }

                            return list; // reminder's
                        },
                        entity => ((IResolution)entity).DocFolderItems,
                        entity => ((IResolution)entity).RefFiles,
                        entity =>
                        {
                            // These three file getters mirror the ones for IDocRc, applied to the
                            // resolution's own RefFiles.
                            var list = new List<IRefFileEds>();
                            foreach (var f in ((IResolution)entity).RefFiles)
                            {
                                list.AddRange(f.RefFileEds);
                            }

                            return list;
                        },
                        entity =>
                        {
                            var list = new List<IRefFileAccess>();
                            foreach (var f in ((IResolution)entity).RefFiles)
                            {
                                list.AddRange(f.RefFileAccesses);
                            }

                            return list;
                        },
                        entity =>
                        {
                            var list = new List<ILibFilelink>();
                            foreach (var f in ((IResolution)entity).RefFiles)
                            {
                                if (f.LibFilelink != null)
                                    list.Add(f.LibFilelink);
                            }

                            return list;
                        },
                    },
                    new List<Func<IKeyedEntity, IKeyedEntity>>()
                    {
                        entity => ((IResolution)entity).RepeatRes,
                    },
                    ent => GetOrder((IResolution)ent, 2),
                    (ee, db) =>
                    {
                        // Runs per tracked entry and returns an action that the caller later
                        // applies to a MutationContext.
                        var resolution = (IResolution)ee.Entity;

                        // Takes every IResolution that the change tracker reports with any change,
                        // which may include this resolution itself.
                        var itemsChange =
                            db.ChangeTracker.Get<IResolution>(p => p.State.HasAnyChange());
                        // The count includes the current resolution when it is changed. For
                        // example, three changed resolutions, one of them this one, give Count =
                        // 3.
                        var itemsChangeCount = itemsChange.Count();

                        // IsAllow is true only when three conditions all hold: this entry is
                        // Modified, only fields from AllowedToChangeAttr changed, and at least one
                        // other resolution is also changed. A resolution changed on its own gets
                        // false.
                        if (ee.State == EntityState.Modified &&
                            ee.OnlyFieldsChanged(BasePrjDocMutationLogic.AllowedToChangeAttr) &&
                            itemsChange.Where(p => p != resolution).Any())
                        {
                            // The argument is built inside the returned action, so it is added
                            // only when the caller applies it, using the values captured here.
                            return (context) =>
                            {
                                context.AddArgument(new CustomArgumentAllowedToChangeResolution()
                                    { IsAllow = true, Count = itemsChangeCount });
                            };
                        }

                        // Every other case, including added or deleted entries, passes IsAllow =
                        // false with the same count.
                        return (context) =>
                        {
                            context.AddArgument(new CustomArgumentAllowedToChangeResolution()
                                { IsAllow = false, Count = itemsChangeCount });
                        };
                    })
            },
        };

        /// <summary>
        /// Returns the shared static dictionary itself, so any change made through it affects every
        /// instance.
        /// </summary>
        public Dictionary<Type, MutationLogicHeadRules> Entities => _entities;
    }

    /// <summary>
    /// Holds the delegates for one entity type. The constructor used decides whether
    /// AdditionalContextAction is set.
    /// </summary>
    public class MutationLogicHeadRules
    {
        /// <summary>
        /// Each function returns a collection of related entities for a given parent entity.
        /// </summary>
        internal List<Func<IKeyedEntity, IEnumerable<IKeyedEntity>>> ChildLists { get; set; }
        /// <summary>
        /// Each function returns one related entity, such as ArRcValue or RepeatRes.
        /// </summary>
        internal List<Func<IKeyedEntity, IKeyedEntity>> ChildEntities { get; set; }
        /// <summary>
        /// Maps an entity to its ordering number: a constant 1 for IDocRc, or the
        /// ParentResolution-based value for IResolution.
        /// </summary>
        internal Func<IKeyedEntity, long> GetOrder { get; set; }

        /// <summary>
        /// Stays null when the three-argument constructor is used.
        /// </summary>
        internal Func<EntityEntry, IDataContext, Action<MutationContext>>
            AdditionalContextAction { get; set; }

        /// <summary>
        /// Leaves AdditionalContextAction unset. This is the constructor used for IDocRc.
        /// </summary>
        public MutationLogicHeadRules(List<Func<IKeyedEntity, IEnumerable<IKeyedEntity>>> childLists,
            List<Func<IKeyedEntity, IKeyedEntity>> childEntities, Func<IKeyedEntity, long> getOrder)
        {
            ChildLists = childLists;
            ChildEntities = childEntities;
            GetOrder = getOrder;
        }

        /// <summary>
        /// Also sets the context action. This is the constructor used for IResolution.
        /// </summary>
        public MutationLogicHeadRules(List<Func<IKeyedEntity, IEnumerable<IKeyedEntity>>> childLists,
            List<Func<IKeyedEntity, IKeyedEntity>> childEntities, Func<IKeyedEntity, long> getOrder,
            Func<EntityEntry, IDataContext, Action<MutationContext>> additionalContextAction)
        {
            ChildLists = childLists;
            ChildEntities = childEntities;
            GetOrder = getOrder;
            AdditionalContextAction = additionalContextAction;
        }
    }
}
