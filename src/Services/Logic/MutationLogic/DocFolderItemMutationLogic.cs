/*
 * Controls the accept-for-execution flag on a document's folder entry. The flag may be set only on
 * an updated or unchanged entry whose folder kind is Initial or OnControl. Pre-logic moves the
 * request into the _acceptForExec field and clears the flag on the entity. Post-logic then stamps
 * the current user and the database UTC time, and the protocol step writes an entry that names the
 * folder's cabinet. The rights check needs read access to the parent card, unless the card is new
 * or the save runs in registration mode.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
	public class DocFolderItemMutationLogic : BasePrjDocMutationLogic
	{
		private bool _acceptForExec;

		public DocFolderItemMutationLogic(IServiceProvider provider, IMiddlewareContext context)
			: base(provider, context)
		{
		}

		protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
		{
			IDocFolderItem newValue = (IDocFolderItem)entityEntry.Entity;
			// On add or delete, a flag value of 1 is an error.
			if (!entityEntry.State.IsUpdateOrUnchanged() && newValue.AcceptForExec == 1)
			{
				throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_INVALID, Resources.DocFolderItem_AcceptForExec_name, Resources.DocFolderItem_name));
			}
			// Only an updated or unchanged entry with the flag set to 1 goes on to the checks
			// below.
			if (!entityEntry.State.IsUpdateOrUnchanged() || newValue.AcceptForExec != 1)
			{
				return;
			}
			// The caller may not supply who accepted or when, because post-logic fills in both.
			if (newValue.AcceptForExecWho != null || newValue.AcceptForExecDate.HasValue)
			{
				throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_INVALID, Resources.DocFolderItem_AcceptForExec_name, Resources.DocFolderItem_name));
			}
			IFolder newValueFolder = await DataContextHelper.GetEntityFromReferenceAsync(newValue, (IDocFolderItem x) => x.Folder, cancellationToken);
			if (newValueFolder.FolderKind != CabinetFolderKind.Initial && newValueFolder.FolderKind != CabinetFolderKind.OnControl)
			{
				throw ErrorHelper.CommonBusinessError<BusinessLogicException>("COLUMN_INVALID_COMPLEX_TYPE_REVERSE", (Resources.DocFolderItem_AcceptForExec_name), (Resources.DocFolderItem_name), (Resources.Folder_FolderKind_name), (Resources.Folder_name), $"{CabinetFolderKind.Initial}, {CabinetFolderKind.OnControl}");
			}
			_acceptForExec = true;
			// The entity keeps null in the flag, and the request lives on only in _acceptForExec.
			// Acceptance is recorded through AcceptForExecWho and AcceptForExecDate.
			newValue.AcceptForExec = null;
		}

		protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
		{
			IDocFolderItem newValue = (IDocFolderItem)entityEntry.Entity;
			// This check is the step that resolves the parent card, not pre-logic.
			await InitDocRcFromReferenceAsync("DocRc", newValue, cancellationToken);
			if (DocRcState != EntityState.Added && !Context.IsRcSaveModeRegistr() && !(await DocRcSecurityService.CanReadAsync(cancellationToken)))
			{
				throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_NO_READ_RIGHT");
			}
		}

		protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
		{
			IDocFolderItem newValue = (IDocFolderItem)entityEntry.Entity;
			if (entityEntry.State.IsUpdateOrUnchanged() && _acceptForExec)
			{
				newValue.AcceptForExecWho = UserId;
				// The timestamp comes from the database clock, not the local machine.
				newValue.AcceptForExecDate = await DbDateTime.UtcNowAsync(cancellationToken);
			}
		}

		protected override async Task WriteProtAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
		{
			IDocFolderItem newValue = (IDocFolderItem)entityEntry.Entity;
			// A protocol entry is written only when this save accepted the entry for execution.
			if (!_acceptForExec)
			{
				return;
			}
			IFolder newValueFolder = await DataContextHelper.GetEntityFromReferenceAsync(newValue, (IDocFolderItem x) => x.Folder, cancellationToken);
			ICabinet cabinet = await DataContextHelper.GetEntityFromReferenceAsync(newValueFolder, (IFolder x) => x.Cabinet, cancellationToken);
			// The entry is keyed by the document and carries the cabinet name of the entry's
			// folder.
			ProtWrite.Write(newValue, "D", "U", "U", "AIS", newValue.IsnDoc, null, cabinet.CabinetName);
		}
	}
}
