/*
 * Prepares and authorizes a save of a document template record. The pre-logic step records the
 * entity, the state the context reports for it and, for rows that are not new, their original
 * values. For new rows it fills default values, and it takes a missing template name from the
 * category. The rights check picks classifier rights from both the new and the original template
 * kind, so it depends on the fields set in the pre-logic step. The post-logic step gives new rows
 * a key from seq_classif.
 */
using System;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Platform.Storage.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Threading;
using Briraria.Platform.Storage.Middleware;
using Briraria.Delo.Platform.Storage.Model.Localization;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Templates of kind 1 are bound to a department and checked against department rights;
    /// templates of any other kind need the template classifier right.
    /// </summary>
    public class DocTemplatesMutationLogic: BaseMutationLogic
    {
        #region Новое состояние объекта

        /// <summary>
        /// Новое состояние объекта
        /// </summary>
        protected IDocTemplates DocTemplates;

        /// <summary>
        /// Исходное состояние
        /// </summary>
        protected IDocTemplates OriginalDocTemplates;

        /// <summary>
        /// Состояние объекта
        /// </summary>
        protected EntityState DocTemplatesState;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        public DocTemplatesMutationLogic(IServiceProvider provider, IMiddlewareContext context)
           : base(provider, context)
        {}
        #endregion

        #region Методы

        /// <summary>
        /// Событие перед операцией
        /// </summary>
        protected override Task ApplyPreLogicAsync(
            EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            DocTemplates = (IDocTemplates)entityEntry.Entity;
            // The state is read from the middleware context, and every later branch uses this
            // value.
            DocTemplatesState = Context.GetEntityState(DocTemplates);
            // Added rows have no stored version, so OriginalDocTemplates is only fetched for other
            // states.
            if (DocTemplatesState != EntityState.Added)
            {
                OriginalDocTemplates =
                     DataContextHelper.GetOriginalEntity<IDocTemplates>(DocTemplates);
            }
            if (DocTemplatesState.IsAddOrUpdate())
            {
                if (DocTemplatesState == EntityState.Added)
                {
                    // A new row with no kind becomes kind 0; for example, an added row with
                    // KindTemplate null and DepartmentDue empty leaves this block with kind 0 and
                    // DepartmentDue "0.".
                    DocTemplates.KindTemplate ??= 0;
                    if (DocTemplates.KindTemplate == 0 
                        && string.IsNullOrEmpty(DocTemplates.DepartmentDue))
                    {
                        DocTemplates.DepartmentDue = "0.";
                    }
                }

                // An empty name is only tolerated for kind 1. It is taken from the new Category,
                // or else from the original Category, or else the save fails with
                // EMPTY_NAMETEMPLATE. For example, an update of a kind-1 row with an empty name
                // and empty new category but original category "A" gets the name "A". Any other
                // kind fails with EMPTY_FILENAMETEMPLATE.
                if (string.IsNullOrEmpty(DocTemplates.NameTemplate))
                {
                    if (DocTemplates.KindTemplate != 1)
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("EMPTY_FILENAMETEMPLATE");
                    }
                    if (!string.IsNullOrEmpty(DocTemplates.Category))
                    {
                        DocTemplates.NameTemplate = DocTemplates.Category;
                    }
                    else if (OriginalDocTemplates != null
                        && !string.IsNullOrEmpty(OriginalDocTemplates.Category))
                    {
                        DocTemplates.NameTemplate = OriginalDocTemplates.Category;
                    }
                    else
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("EMPTY_NAMETEMPLATE");
                    }
                }
            }

            // These required checks run for every state; for an added kind-0 row the defaults
            // above already satisfy both.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDocTemplates, long?>(DocTemplates.KindTemplate, nameof(DocTemplates.KindTemplate));
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDocTemplates, string>(DocTemplates.DepartmentDue, nameof(DocTemplates.DepartmentDue));

            // The base pre-logic runs last, after the defaults and the derived name are in place.
            return base.ApplyPreLogicAsync(entityEntry, cancellationToken);
        }

        /// <summary>
        /// Проверка прав
        /// </summary>
        protected override async Task CheckRightsAsync(
            EntityEntry entry,
            CancellationToken cancellationToken = default)
        {
            // The && binds tighter than ||, so the template right is required when the new kind is
            // not 1, or when a stored version exists with a kind other than 1. Adding a kind-1
            // template skips it, while changing kind 0 to kind 1 requires it as well as the
            // department checks below.
            if (DocTemplates.KindTemplate != 1
                || OriginalDocTemplates != null
                && OriginalDocTemplates.KindTemplate != 1)
            {
                ClassifHelper.ClassifCheckRights(Context, TechRightDelo.Templates);
            }

            if (DocTemplates.KindTemplate == 1)
            {
                ClassifHelper.ClassifCheckRights(Context, TechRightDelo.Departments);

                // Besides the general Departments right, the user needs that right for the
                // specific DepartmentDue; otherwise CLASSIF_NO_RIGHT_FOR is raised.
                if (!await UserRightsHelperService.HasTechRightForAsync(
                        TechRightDelo.Departments,
                        DocTemplates.DepartmentDue,
                        cancellationToken))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
                        "CLASSIF_NO_RIGHT_FOR",
                        TechRightNames.Departments);
                }
            }

            // The original department is checked too, so moving a kind-1 template between
            // departments needs rights on both.
            if (OriginalDocTemplates != null
                && OriginalDocTemplates.KindTemplate == 1)
            {
                ClassifHelper.ClassifCheckRights(Context, TechRightDelo.Departments);

                if (!await UserRightsHelperService.HasTechRightForAsync(
                        TechRightDelo.Departments,
                        OriginalDocTemplates.DepartmentDue,
                        cancellationToken))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
                        "CLASSIF_NO_RIGHT_FOR",
                        TechRightNames.Departments);
                }
            }
        }

        /// <summary>
        /// Событие после операции
        /// </summary>
        protected override async Task ApplyPostLogicAsync(EntityEntry entry, CancellationToken cancellationToken = default)
        {
            //Определяем IsnTemplate
            if (entry.State == EntityState.Added)
            {
                // Only added rows receive a key, drawn from seq_classif.
                DocTemplates.IsnTemplate = await DataContextHelper.GetSeqAsync("seq_classif", cancellationToken);
            }
        }
        #endregion
    }
}
