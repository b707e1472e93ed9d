/*
 * Handles system parameter rows, which are stored as user parameter entities. Pre-logic stores the
 * entity in SysParms and checks its owner value. The rights check uses that field: it requires the
 * admin right, sorts the parameter by name into one category and demands the extra right that
 * category needs. Post-logic forbids renaming, refuses read-only names, and allows a delete only
 * when the same save adds a replacement row with owner -99.
 */
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Threading;
using System;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Briraria.Platform.Storage.Exceptions;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class SysParmsMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// The entity of the current save, set in pre-logic; the rights check and post-logic read
        /// it without a null check.
        /// </summary>
        protected IUserParms SysParms;

        public SysParmsMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            SysParms = (IUserParms)entityEntry.Entity;

            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IUserParms, long?>(SysParms.IsnUserOwner, nameof(SysParms.IsnUserOwner));
            // можно не проверять на -2.10.20 Пользователь-владелец (автор или рассылка) - Задача #15552.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IUserParms, long?>(SysParms.IsnUserOwner, nameof(SysParms.IsnUserOwner), -99);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Names that cannot be saved through this logic in any state; post-logic refuses them
        /// after the rights check has passed.
        /// </summary>
        private static readonly string[] _readonlyParmNames = { "RC_CTRL", "EDMSNAME", "ELNPATH", "INDEXTIMEOUT", "PRJ_RC_SECURLEVEL_CONSIDER", "ALLOWED_EXTERNAL_AUTH" };
        /// <summary>
        /// Password and login parameters; a match sets authChanges, which is passed on to the
        /// shared classifier rights check.
        /// </summary>
        private static readonly string[] _authParmNames = new[]
        {
                "CHANGE_PASS", "PASS_MINLEN", "PASS_ALF", "PASS_CASE", "PASS_NUM", "PASS_SPEC", "PASS_LIST", "PASS_LIST_SUBSTR", "PASS_OLD", "PASS_DATE", "MAX_LOGIN_ATTEMPTS",
            };

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {

            if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
            }

            // для системных и авторизационных параметров права на запись
            // надо еще и техправо Все параметры системы
            bool authChanges = false;
            bool sysChanges = false;
            bool rubChanges = false;
            bool viewprotChanges = false;
            bool userEditAudit = false;
            bool saveformatChanges = false;
            // Exactly one flag is set: authorization names are tested first, then four single
            // names, and any other name counts as a general system change. Example: PASS_MINLEN
            // sets only authChanges, while RC_CTRL sets sysChanges and is later refused as
            // read-only.
            if (_authParmNames.Contains(SysParms.ParmName)) authChanges = true;
            else if (SysParms.ParmName == "UNIQ_RUBRIC_CL") rubChanges = true;
            else if (SysParms.ParmName == "VIEWPROT") viewprotChanges = true;
            else if (SysParms.ParmName == "USER_EDIT_AUDIT") userEditAudit = true;
            else if (SysParms.ParmName == "SAVEFORMAT") saveformatChanges = true;
            else sysChanges = true;

            await DataContextHelper.GetSysParmsAsync(cancellationToken);

            // The two flags tell the shared classifier function which extra rights to require;
            // rubric, protocol, audit and format names pass false for both.
            await DataContextHelper.ClassifFunctions.SysParmsCheckRightsAsync(SysParms, sysChanges, authChanges, Context);

            if (rubChanges)
            {
                if (!User.HasTechRight(TechRightDelo.Rubrics))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT",
                                                                                   TechRightNames.Rubrics);
                }


                // Holding the Rubrics right is not enough: if the user has rubric right entries,
                // each must have Allowed equal to 1, or the save is refused with the for-all
                // error.
                if (User.UserTechByFuncNum.TryGetValue((long)TechRightDelo.Rubrics, out var userTech))
                {
                    if (userTech.Any(p => p.Allowed != 1))
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT_FOR_ALL", TechRightNames.Rubrics);
                    }
                }
            }

            if (viewprotChanges && !User.HasTechRight(TechRightDelo.ViewProtSettings))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", TechRightNames.ViewProtSettings);
            }
            // Audit settings need the Users tech right, either held directly or as reported by the
            // rights helper service when it is called with a null target.
            if (userEditAudit && !User.HasTechRight(TechRightDelo.Users) && !await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Users, null, cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", TechRightNames.Users);
            }
            // Save format changes need the stream scanning admin right instead of a tech right.
            if (saveformatChanges && !User.HasStreamScanRight(StreamScanRightDelo.Adm))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", StreamScanRightNames.Adm);
            }
        }

        protected override Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IUserParms, string>(SysParms.ParmName, nameof(SysParms.ParmName));
            // The name decides the category in the rights check, so it must be present and cannot
            // be changed by an update.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(SysParms.ParmName), false);
            if (_readonlyParmNames.Contains(SysParms.ParmName))
            {
                throw BusinessErrorLoc<BusinessLogicException>("SYS_PARMS_NO_MODIFY");
            }

            if (entityEntry.State == EntityState.Deleted)
            {
                // Example: deleting a parameter alone throws SYS_PARMS_NO_DELETE. Deleting it
                // while the same save adds a row with that name and owner -99 passes.
                if (!DataContext.ChangeTracker.Get<IUserParms>(p => p.State == EntityState.Added).Any(p => p.IsnUserOwner == -99 && p.ParmName == SysParms.ParmName))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("SYS_PARMS_NO_DELETE");
                }
            }

            return Task.CompletedTask;
        }
    }
}
