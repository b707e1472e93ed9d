/*
 * Decides whether a tracked entity entry that Entity Framework treats as unchanged must still go
 * through logic processing during a save. A delete-child-lists argument in the mutation context
 * turns every answer to false. Otherwise, an Unchanged entry whose main data-context interface is
 * one of the listed types is tested against a rule for its type, based on modified properties or
 * on custom arguments in the context. Separately, when a classifier-join argument is present,
 * Unchanged entries of the join classifier types qualify if their key property equals the
 * argument's value. Every result is returned as an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration
{
	class UnchangedEntitiesForLogicProcessorDelo : IUnchangedEntitiesForLogicProcessor
	{
		/// <summary>
		/// Matched with IsAssignableFrom, so an entity whose main interface derives from a listed
		/// one also qualifies. The if/else chain below then picks the first matching rule.
		/// </summary>
		private static readonly HashSet<Type> _typesOfUnchangedEntities = new HashSet<Type>
		{
			typeof(IRefFile),
			typeof(IOrganizCl),
			typeof(IDocTemplates),
			typeof(IDocRc),
			typeof(IPrjRc),
			typeof(IRefLink),
            typeof(ITempRc),
			typeof(IPrjVisaSign),
			typeof(IDossier),
			typeof(IDocFolderItem)
		};

        // Словарь для проверки справочников, используемых для логического объединения записей
        private static readonly Dictionary<Type, string> _classifForJoinTypes = new Dictionary<Type, string>
        {
            { typeof(ICitizen), "IsnCitizen" },
            { typeof(IContact), "IsnContact" },
            { typeof(IRegionCl), "IsnNode" },
            { typeof(IResprjPriorityCl), "IsnLclassif" },
            { typeof(IRubricCl), "IsnNode" },
            { typeof(IStatusExecCl), "IsnLclassif" },
            { typeof(IStatusReplyCl), "IsnLclassif" }
        };
		
		public Task<bool> NeedLogicProcessingAsync(EntityEntry entry, MutationContext context)
		{
	        if (context.ContainsKey<CustomArgumentDeleteChildLists>())
	        {
		        return Task.FromResult(false);
	        }
			
			// Only entries in the Unchanged state can qualify here; other entries fall through to
			// the classifier-join check, which also demands Unchanged, and so end up false.
			if (entry.State == Microsoft.EntityFrameworkCore.EntityState.Unchanged &&
			    _typesOfUnchangedEntities.Any(p => p.IsAssignableFrom(entry.Entity.GetDataContextMainInterface())))
			{
				var entity = entry.Entity;
				// Each branch returns true only when its own condition holds; a false condition
				// falls through to the classifier-join check rather than returning false.
				if (entity is IRefFile refFile)
				{
					// Only a change to Contents counts here, and file types 6 and 10 are excluded
					// even when Contents changed.
					if (refFile.Contents.IsModified()
					    && refFile.RefFileType != 6
					    && refFile.RefFileType != 10)
					{
						return Task.FromResult(true);
					}
				}
				else if (entity is IOrganizCl)
				{
					if (context.ContainsKey<CustomArgumentContactJoin>())
					{
						return Task.FromResult(true);
					}
				}
                else if (entity is IDocTemplates docTemplates)
                {
                    if (docTemplates.Filecontents.IsModified())
                    {
                        return Task.FromResult(true);
                    }
                }
				else if (entity is IDocRc)
				{
					if (context.ContainsKey<CustomArgumentRcSaveMode>()
					    || context.ContainsKey<CustomArgumentAppendJournalByForward>())
					{
						return Task.FromResult(true);
					}
				}
				else if (entity is IPrjRc)
				{
					if (context.ContainsKey<CustomArgumentSendRegisterIfAutoRegPrj>()
					    || context.ContainsKey<CustomArgumentRegisterDocFromPrj>()
					    || context.ContainsKey<CustomArgumentCopyRefFilesFromBuffer>())
					{
						return Task.FromResult(true);
					}
				}
				else if (entity is IRefLink refLink)
				{
					if (refLink.SetTransparentPare.HasValue)
					{
						return Task.FromResult(true);
					}
				}
				else if (entity is ITempRc)
				{
					if (context.ContainsKey<CustomArgumentCopyRefFilesFromBuffer>())
					{
						return Task.FromResult(true);
					}
				}
				else if (entity is IPrjVisaSign sign)
				{
					// Any of these three is enough: a buffer copy, a modified WaitFlag, or a
					// sign-files argument.
					if (context.ContainsKey<CustomArgumentCopyRefFilesFromBuffer>()
						||
						sign.IsModified(p => p.WaitFlag) ||
					    context.ContainsKey<CustomArgumentSignFiles>())
					{
						return Task.FromResult(true);
					}
				}
				else if (entity is IDossier)
				{
					if (context.ContainsKey<CustomArgumentDossierJoin>())
					{
						return Task.FromResult(true);
					}
				}
				else if (entity is IDocFolderItem docFolderItem)
				{
					// No context argument is needed here: AcceptForExec equal to 1 qualifies on
					// its own.
					if (docFolderItem.AcceptForExec == 1)
					{
						return Task.FromResult(true);
					}
				}				
			}
			if (context.TryGetValue(out CustomArgumentClassifJoin customArgumentDocJoin))
			{
                // Assumes every entity reaching this point implements IKeyedEntity; the direct
                // cast throws InvalidCastException otherwise.
                IKeyedEntity entity = (IKeyedEntity)entry.Entity;
                if (entry.State == Microsoft.EntityFrameworkCore.EntityState.Unchanged &&
                    _classifForJoinTypes.ContainsKey(entity.GetDataContextMainInterface()))
                {
                    // The dictionary gives the key property name, which is read through the
                    // indexer. For example, an IRubricCl entry reads "IsnNode", while an
                    // IStatusExecCl entry reads "IsnLclassif".
                    var isnLclassif = (long?)entity[_classifForJoinTypes[entity.GetDataContextMainInterface()]];
                    // Lifted comparison on long?: a null key matches only a null argument value.
                    if (isnLclassif == customArgumentDocJoin.isnLclassif)
                    {
                        return Task.FromResult(true);
                    }
                }
			}

			return Task.FromResult(false);
		}
	}
}
