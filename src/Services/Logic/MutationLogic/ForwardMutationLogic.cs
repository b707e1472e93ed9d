/*
 * Checks and completes forward records that belong to a registration card (DocRc).
 * ApplyPreLogicAsync keeps the entity in a field and loads its DocRc through
 * InitDocRcFromReferenceAsync; the rights check and post-logic both depend on that loaded state.
 * Rights depend on the entry state: adding needs either the card ForwardRc right or the card's
 * forward permission, and deleting needs admin or authorship. Post-logic assigns a sequence key,
 * defaults and checks the correspondent department, and requires an addressee. The reverse pass
 * passes control to RcSaveAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
public class ForwardMutationLogic : BaseDocRcMutationLogic
{
    /// <summary>
    /// Set in ApplyPreLogicAsync and read in the rights check and post-logic.
    /// </summary>
    protected IForward Forward;

    public ForwardMutationLogic(IServiceProvider provider, IMiddlewareContext context)
        : base(provider, context)
    { }

    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new())
    {
        // cast to reference type for driving properties
        Forward = (IForward)entityEntry.Entity;

        await InitDocRcFromReferenceAsync(nameof(DocRc), Forward, cancellationToken);
    }

    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new())
    {
        switch (entityEntry.State)
        {
            case EntityState.Unchanged:
                // просмотр - нет специальных прав
                break;

            case EntityState.Added:
                {
                    // Registration-level rules apply when the card itself is new or the context is
                    // in registration save mode. Otherwise the security service decides whether
                    // the existing card may be edited at registration level.
                    var canRegistry = DocRcState == EntityState.Added || this.Context.IsRcSaveModeRegistr();

                    if (!canRegistry)
                    {
                        canRegistry = await OriginalDocRcSecurityService.CanEditRegisterAsync(cancellationToken);
                    }

                    if (canRegistry)
                    {
                        // The right is checked against the current card DUE from the view context,
                        // not against the forward's own department.
                        if (!User.HasCardRight(CardRightDelo.ForwardRc, DeloContext.ViewContext.CurrentCardDue))
                        {
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.ForwardRc);
                        }
                    }
                    else
                    {
                        // резолюция добавляется
                        if (!await OriginalDocRcSecurityService.CanForwardAsync(cancellationToken))
                        {
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.ForwardRc);
                        }
                    }
                }

                break;
            // Modifications pass with no extra right check here.
            case EntityState.Modified:
                break;

            case EntityState.Deleted:
                // Only an admin or the forward's own author (IsnUser equal to the current UserId)
                // may delete it.
                if (!User.HasDeloRight(AbsoluteRightDelo.Admin) && Forward.IsnUser != UserId)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("FORWARD_NO_DELETE_RIGHT");
                }

                break;
        }
    }

    protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new())
    {
        if (entityEntry.State.IsAddOrUpdate())
        {
            // Uses DocRc.KindDoc, so DocRc must already be loaded by ApplyPreLogicAsync.
            BasePrjDocMutationLogic.ValidateChildKindDoc(entityEntry, nameof(DocRc.KindDoc), DocRc.KindDoc);
            //проверка заполнения обязательных полей, шаблон
            if (entityEntry.State == EntityState.Added)
            {
                // ключи
                Forward.IsnForward = await DataContextHelper.GetSeqAsync("seq_forward", cancellationToken);

                if (string.IsNullOrWhiteSpace(Forward.DueCorresp))
                {
                    // Defaults to the current card DUE, so the required check below fails only
                    // when both values are blank.
                    Forward.DueCorresp = DeloContext.ViewContext.CurrentCardDue;
                }
            }

            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IForward, string>(Forward.DueCorresp, nameof(Forward.DueCorresp));

            // направляемое подразделение должно быть флаговым
            var forwardDep = await DataContextHelper.GetDepartmentAsync(Forward.DueCorresp, cancellationToken);
            // A department with CardFlag 0 is rejected with an InvalidOperationException rather
            // than a business error.
            if (forwardDep.Dep.CardFlag == 0L)
            {
                throw new InvalidOperationException(string.Format(SystemErrors.DEPARTMENT_NOT_FLAG, Resources.Forward_DueCorresp_name, Resources.Forward_name));
            }

            // DueAdresat has no default and must be supplied by the caller.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IForward, string>(Forward.DueAdresat, nameof(Forward.DueAdresat));
        }
    }

    public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = new())
    {
        // Card-level saving is delegated to RcSaveAsync.
        await RcSaveAsync(cancellationToken);
    }
}
