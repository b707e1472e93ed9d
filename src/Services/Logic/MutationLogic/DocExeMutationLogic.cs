/*
 * Guards the rows that tie a person to a document card. Pre-logic stores the row and resolves its
 * parent card through the DocRc reference. The rights check requires edit permission on the
 * original card, unless the card is new or the context is in registration save mode. On add or
 * update, the card's kind must be 3, and the person's Due is required, must not change and must
 * resolve to a department record. The reverse step saves the parent card.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
	public class DocExeMutationLogic : BaseDocRcMutationLogic
	{
		protected IDocExe DocExe;

		public DocExeMutationLogic(IServiceProvider provider, IMiddlewareContext context)
			: base(provider, context)
		{
		}

		protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
		{
			DocExe = (IDocExe)entityEntry.Entity;
			// The parent card is resolved here, before the rights check and post-logic that read
			// DocRc and DocRcState.
			await InitDocRcFromReferenceAsync("DocRc", DocExe, cancellationToken);
		}

		protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
		{
			await base.CheckRightsAsync(entityEntry, cancellationToken);
			// A card that is being added, or one saved in registration mode, skips the edit-right
			// check.
			if (DocRcState != EntityState.Added && !Context.IsRcSaveModeRegistr() && !(await OriginalDocRcSecurityService.CanEditAsync(cancellationToken)))
			{
				throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", (CardRightNames.EditRc));
			}
		}

		protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (entityEntry.State == EntityState.Added)
			{
				// A new row gets its key from the seq_doc_exe database sequence.
				DocExe.IsnDocExe = await DataContextHelper.GetSeqAsync("seq_doc_exe", cancellationToken);
			}
			if (entityEntry.State.IsAddOrUpdate())
			{
				ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(DocRc, DocRc.KindDoc, "KindDoc");
				// Any kind other than 3 fails with TABLE_FILLED_INVALID, so this table can be
				// filled only for cards of that kind.
				if (DocRc.KindDoc != 3)
				{
					throw new InvalidOperationException(string.Format(SystemErrors.TABLE_FILLED_INVALID, Resources.DocExe_name));
				}
				// The row's own KindDoc is also checked against the card's kind.
				BasePrjDocMutationLogic.ValidateChildKindDoc(entityEntry, "KindDoc", DocRc.KindDoc);
				ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(DocExe, DocExe.DuePerson, "DuePerson");
				ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, "DuePerson", false);
				IDepartment person = await DataContextHelper.GetEntityFromReferenceAsync(DocExe, (IDocExe x) => x.Person, cancellationToken);
				if (person == null)
				{
					throw new InvalidOperationException(string.Format(SystemErrors.CLASSIF_NOT_FOUND, Resources.DocExe_DuePerson_name, Resources.DocExe_name, Resources.Department_name));
				}
			}
			// The mandatory-rule check runs for every state, deletion included, and not only for
			// adds and updates.
			await ValidateDocMandatoryRulesAsync(entityEntry, "ISN_PERSON_EXE_M", cancellationToken);
		}

		public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			// Undoing the change saves the parent card again through RcSaveAsync.
			await RcSaveAsync(cancellationToken);
		}
	}
}
