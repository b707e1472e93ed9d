/*
 * Handles saves of classifier tag rows (IClassifTagCl). It checks the tech right that goes with
 * the tag's ClassifId, turns the deletion of a tag still in use into a logical deletion, and
 * writes protocol records for each kind of change. ApplyPostLogicAsync sets _logicalDeletion,
 * which WriteProtAsync reads. The protocol therefore has to be written after post logic for such a
 * deletion to be logged as one.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Prot;
using Briraria.Delo.Platform.Storage.Services.Rights;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class ClassifITagClMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// Becomes true once a deletion is turned into a logical one because item tags still refer
        /// to the tag; WriteProtAsync then logs an update with DEL instead of a delete.
        /// </summary>
        private bool _logicalDeletion;

        public ClassifITagClMutationLogic(IServiceProvider serviceProvider, IMiddlewareContext context) : base(
            serviceProvider,
            context)
        {
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            var tag = (IClassifTagCl)entityEntry.Entity;
            if (entityEntry.State == EntityState.Deleted)
            {
                // Loads the item-tag links that point at this tag; any link at all keeps the row.
                var tagUse = await DataContextHelper.GetCollectionAsync(tag, p => p.ClassifItemTags, cancellationToken);
                if (tagUse.Any())
                {
                    _logicalDeletion = true;
                    // The entry stops being a delete so that the row stays, and only its Deleted
                    // flag is set to 1.
                    entityEntry.State = EntityState.Unchanged;

                    tag.Deleted = 1;
                }
            }
        }

        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var classifTag = (IClassifTagCl)entityEntry.Entity;
            // && binds tighter than ||, so each line pairs one ClassifId with its right. ClassifId
            // 106 without OrganizList fails, while a ClassifId not listed here passes without any
            // check.
            if (classifTag.ClassifId == 104 && !User.HasTechRight(TechRightDelo.Departments) ||
                classifTag.ClassifId == 106 && !User.HasTechRight(TechRightDelo.OrganizList) ||
                classifTag.ClassifId == 109 && !User.HasTechRight(TechRightDelo.Citizens) ||
                classifTag.ClassifId == 107 && !User.HasTechRight(TechRightDelo.Rubrics))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_TAGCL_NORIGHT");
            }

            return Task.CompletedTask;
        }

        protected override Task WriteProtAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var classifTag = (IClassifTagCl)entityEntry.Entity;
            if (entityEntry.State == EntityState.Added)
            {
                // The key is passed as a delegate, unlike in the other branches, so its value is
                // read when ProtWrite calls it rather than now.
                ProtWrite.Write(classifTag, "TAG", "I", "I",
                    "BAS", null, () => classifTag.IsnClassifTag, classifTag.Name);
            }
            else
            {
                // Tested first, so a kept tag is logged as a deletion under an update, whatever
                // state the entry shows now.
                if (_logicalDeletion)
                {
                    ProtWrite.Write(classifTag, "TAG", "U", "U",
                        "DEL", classifTag.IsnClassifTag, null, "");
                }
                else if (entityEntry.State == EntityState.Deleted)
                {
                    ProtWrite.Write(classifTag, "TAG", "D", "D",
                        "DEL", classifTag.IsnClassifTag, null, classifTag.Name);
                }
                else if (entityEntry.State == EntityState.Modified)
                {
                    // Clearing Deleted back to 0 is logged as a restore. It can be logged together
                    // with the name and color records below, so one save may write up to three
                    // records.
                    if (entityEntry.AnyFieldsChanged(nameof(classifTag.Deleted)) && classifTag.Deleted == 0)
                    {
                        ProtWrite.Write(classifTag, "TAG", "U", "U",
                            "RST", classifTag.IsnClassifTag, null, "");
                    }

                    // Original values are read before the checks so that the old and new values
                    // can be written side by side.
                    var origName = entityEntry.OriginalValues[nameof(classifTag.Name)];
                    var origColor = entityEntry.OriginalValues[nameof(classifTag.Color)];

                    if (entityEntry.AnyFieldsChanged(nameof(classifTag.Name)))
                    {
                        // Old and new values are each formatted by a ProtMessages template and
                        // joined with "; " into one record.
                        string oldValue = string.Format(ProtMessages.OldValue, origName);
                        string newValue = string.Format(ProtMessages.NewValue, classifTag.Name);
                        ProtWrite.Write(classifTag, "TAG", "U", "U",
                            "NAM", classifTag.IsnClassifTag, null, oldValue + "; " + newValue);
                    }

                    if (entityEntry.AnyFieldsChanged(nameof(classifTag.Color)))
                    {
                        string oldValue = string.Format(ProtMessages.OldValue, origColor);
                        string newValue = string.Format(ProtMessages.NewValue, classifTag.Color);
                        ProtWrite.Write(classifTag, "TAG", "U", "U",
                            "CLR", classifTag.IsnClassifTag, null, oldValue + "; " + newValue);
                    }
                }
            }


            return Task.CompletedTask;
        }
    }
}
