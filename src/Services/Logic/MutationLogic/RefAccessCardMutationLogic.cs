/*
 * Handles mutations of a RefAccessCard entity tied to a registration card (DocRc). The pre step
 * stores the entity and resolves its DocRc, which every later step relies on. The rights check
 * needs read access to that DocRc unless the DocRc is being added or the context is in
 * registration save mode. The post step rejects a card whose department has a zero CardFlag and
 * checks KindDoc against the DocRc. The reverse step saves the DocRc.
 */
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Platform.Storage.Middleware;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage.Exceptions;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Логика для заявок на разовые пропуска
    /// </summary>
    /// <see cref="IRefAccessCard"/>
    public class RefAccessCardMutationLogic : BasePrjDocMutationLogic
    {
        /// <inheritdoc cref="IRefAccessCard"/>
        protected IRefAccessCard RefAccessCard;

        /// <inheritdoc cref="BasePrjDocMutationLogic(IServiceProvider, IMiddlewareContext)"/>
        public RefAccessCardMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            RefAccessCard = (IRefAccessCard)entityEntry.Entity;
            // инициализируем ссылку на исходящий регистрации
            await InitDocRcFromReferenceAsync(nameof(DocRc), RefAccessCard, cancellationToken);
        }

        /// <summary>
        /// Работа с разовым пропуском возможна, если доступно чтение РК
        /// </summary>
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // In both of these cases the method returns before the read check, so no read right is
            // required.
            if (DocRcState == EntityState.Added || Context.IsRcSaveModeRegistr())
                return;
            if (!(await DocRcSecurityService.CanReadAsync(cancellationToken)))
                throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_NO_READ_RIGHT");
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Looks up the department from the card's Due value, and the CardFlag on its Dep
            // decides the check below.
            var dep = await DataContextHelper.GetDepartmentAsync(RefAccessCard.Due, cancellationToken);

            // A flag of zero ends the mutation with an InvalidOperationException, whose message
            // puts the department and card resource names into the system error template.
            if (dep.Dep.CardFlag == 0)
                throw new InvalidOperationException(String.Format(SystemErrors.DEPARTMENT_NOT_FLAG, Resources.RefAccessCard_Department_name, Resources.RefAccessCard_name));

            // Compares the card's KindDoc property with the KindDoc of the DocRc set in the pre
            // step.
            ValidateChildKindDoc(entityEntry, nameof(RefAccessCard.KindDoc), DocRc.KindDoc);
        }

        /// <summary>
        /// Сохраняет РК при обратном применении логики
        /// </summary>
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            await RcSaveAsync(cancellationToken);
        }
    }
}
