/*
 * Enforces rights and business rules when a reply under a resolution is added, modified or
 * deleted. ApplyPreLogicAsync runs first: it stores the entity in Reply and loads the parent
 * through the "Resolution" reference, which the later steps read along with ResolutionEntry and
 * OriginalResolution. CheckRightsAsync runs the base resolution check, then an item-kind check,
 * then a resolution-kind check; each of the last two returns early unless the parent's kind
 * matches. ApplyPostLogicAsync gives new replies a sequence key, validates fields, rejects edits
 * blocked by system settings and calls SaveSstuForResolutionAsync.
 */
using System.Linq.Expressions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public class ReplyMutationLogic : BasePrjDocMutationLogic
{
	/// <summary>
	/// Set in ApplyPreLogicAsync, so the check and post-logic methods must run after it.
	/// </summary>
	protected IReply Reply;

	/// <summary>
	/// Executor-side fields; changing them needs the reply right, while changes to any other field
	/// need the controller or edit-in-registration right.
	/// </summary>
	private static readonly string[] _executorAttributes = new string[3] { "ReplyText", "ReplyDate", "IsnStatusReply" };

	/// <summary>
	/// For resolution kind, changing any of these fields on an existing reply requires the current
	/// user to be the resolution author.
	/// </summary>
	private static readonly string[] _authorReplyAttributes = new string[4] { "Due", "MainFlag", "OrderExec", "Note" };

	public ReplyMutationLogic(IServiceProvider provider, IMiddlewareContext context)
		: base(provider, context)
	{
	}

	protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
	{
		Reply = (IReply)entityEntry.Entity;
		await InitResolutionFromReferenceAsync("Resolution", Reply, cancellationToken);
	}

	/// <summary>
	/// With AcceptControl == 1 the controller right is needed; otherwise the right to edit in
	/// registration. Adding a reply under a resolution that is itself new skips the controller
	/// branch and needs the edit right.
	/// </summary>
	private async Task CheckItemReplyRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
	{
		if (ResolutionEntry.State == EntityState.Deleted)
		{
			return;
		}
		if (Resolution.KindResolution != ResolutionKind.Item)
		{
			return;
		}
		if (entityEntry.State == EntityState.Added)
		{
			if (ResolutionEntry.State != EntityState.Added && Resolution.AcceptControl == 1)
			{
				if (!(await ResolutionSecurityService.IsControllerAsync(cancellationToken)))
				{
					throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.ControlResolution);
				}
			}
			else if (!(await DocRcSecurityService.CanEditInRegAsync(cancellationToken)))
			{
				throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.EditRc);
			}
			// With the RepSelf setting on, a new reply that already has any executor field filled
			// also needs the reply right.
			if (SysParms.RepSelf() && _executorAttributes.Any((string p) => Reply[p] != null) && !(await ResolutionSecurityService.CanReplyAsync(Reply, cancellationToken)))
			{
				throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.ExecResolution);
			}
		}
		else if (entityEntry.State == EntityState.Deleted || (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChangedExceptOf(_executorAttributes)))
		{
			// Deleting a reply, or changing a field outside the executor set, goes through the
			// same controller-or-edit choice.
			if (Resolution.AcceptControl == 1)
			{
				if (!(await ResolutionSecurityService.IsControllerAsync(cancellationToken)))
				{
					throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.ControlResolution);
				}
			}
			else if (!(await DocRcSecurityService.CanEditInRegAsync(cancellationToken)))
			{
				throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.EditRc);
			}
		}
		// Executor field changes: with RepSelf on only the reply right counts; otherwise either
		// the controller or edit right, or the reply right, is enough, so the error names both.
		if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(_executorAttributes))
		{
			if (SysParms.RepSelf())
			{
				if (!(await ResolutionSecurityService.CanReplyAsync(Reply, cancellationToken)))
				{
					throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.ExecResolution);
				}
			}
			else if (Resolution.AcceptControl == 1)
			{
				if (!(await ResolutionSecurityService.IsControllerAsync(cancellationToken)) && !(await ResolutionSecurityService.CanReplyAsync(Reply, cancellationToken)))
				{
					throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT_DOUBLE", AbsoluteRightNames.ControlResolution, AbsoluteRightNames.ExecResolution);
				}
			}
			else if (!(await DocRcSecurityService.CanEditInRegAsync(cancellationToken)) && !(await ResolutionSecurityService.CanReplyAsync(Reply, cancellationToken)))
			{
				throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT_DOUBLE", CardRightNames.EditRc, AbsoluteRightNames.ExecResolution);
			}
		}
	}

	private async Task CheckResolReplyRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
	{
		// Only resolution-kind parents that have been sent (SendDate set) and are not being
		// deleted are checked here.
		if (ResolutionEntry.State == EntityState.Deleted || Resolution.KindResolution != ResolutionKind.Resolution || !Resolution.SendDate.HasValue)
		{
			return;
		}
		if (entityEntry.State == EntityState.Added)
		{
			// Adding a reply under an already stored resolution requires the author; a resolution
			// added in the same save is exempt.
			if (ResolutionEntry.State != EntityState.Added && !(await ResolutionSecurityService.IsResAuthorAsync(cancellationToken)))
			{
				throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.AddResolution);
			}
			if (SysParms.RepSelf() && _executorAttributes.Any((string p) => Reply[p] != null) && !(await ResolutionSecurityService.CanReplyAsync(Reply, cancellationToken)))
			{
				throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.ExecResolution);
			}
		}
		else if (entityEntry.State == EntityState.Deleted || (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(_authorReplyAttributes)))
		{
			// Deleting a reply or changing an author field requires the resolution author.
			if (!(await ResolutionSecurityService.IsResAuthorAsync(cancellationToken)))
			{
				throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.AddResolution);
			}
		}
		// Without RepSelf, any one of author, controller or reply right allows the executor fields
		// to change.
		if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(_executorAttributes))
		{
			if (SysParms.RepSelf())
			{
				if (!(await ResolutionSecurityService.CanReplyAsync(Reply, cancellationToken)))
				{
					throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.ExecResolution);
				}
			}
			else if (!(await ResolutionSecurityService.IsResAuthorAsync(cancellationToken)) && !(await ResolutionSecurityService.IsControllerAsync(cancellationToken)) && !(await ResolutionSecurityService.CanReplyAsync(Reply, cancellationToken)))
			{
				throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT_TRIPLE", AbsoluteRightNames.AddResolution, AbsoluteRightNames.ControlResolution, AbsoluteRightNames.ExecResolution);
			}
		}
	}

	/// <summary>
	/// All three checks run in order, and any of them can throw before the save continues.
	/// </summary>
	protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
	{
		await CheckBaseResolutionRightsAsync(cancellationToken);
		await CheckItemReplyRightsAsync(entityEntry, cancellationToken);
		await CheckResolReplyRightsAsync(entityEntry, cancellationToken);
	}

	protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
	{
		if (entityEntry.State == EntityState.Added)
		{
			IReply reply = Reply;
			// New replies get their key from the "seq_resolution" sequence.
			long? isnReply = (reply.IsnReply = await DataContextHelper.GetSeqAsync("seq_resolution", cancellationToken));
		}
		if (entityEntry.State.IsAddOrUpdate())
		{
			ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IReply, string>(Reply.Due, "Due");
		}
		// When the stored resolution was sent, the protection setting is on and the resolution is
		// neither added nor deleted, adding or deleting a reply, or changing its OrderExec or
		// MainFlag, fails if any previously stored reply already has a ReplyDate. Replies added in
		// this same save are not counted.
		if (OriginalResolution != null && OriginalResolution.SendDate.HasValue && SysParms.ResolutionReplyProtected() && !ResolutionEntry.State.IsAddOrDelete() && (entityEntry.State.IsAddOrDelete() || (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged("OrderExec", "MainFlag"))) && (await DataContextHelper.GetCollectionAsync(Resolution, (IResolution p) => p.Replies, cancellationToken)).Any((IReply p) => p.ReplyDate.HasValue && DataContext.Entry(p).State != EntityState.Added))
		{
			throw BusinessErrorLoc<BusinessLogicException>("RESOLUTION_NO_EDIT_REPLY");
		}
		// When the stored resolution's control state is Closed and the setting is on, executor
		// fields can no longer be changed.
		if (entityEntry.State == EntityState.Modified && SysParms.ReplyCtrlResolutionProtected() && OriginalResolution.ControlState == ControlState.Closed && entityEntry.AnyFieldsChanged(_executorAttributes))
		{
			throw BusinessErrorLoc<BusinessLogicException>("REPLY_NO_EDIT_CONTROL");
		}
		if (entityEntry.State == EntityState.Added)
		{
			// A new reply takes its plan date from the parent resolution.
			Reply.PlanDate = Resolution.PlanDate;
			// Rejects a new reply whose IsnResolution and Due pair matches another reply.
			if (await DataContextHelper.EntityHasDoubleValueAsync<IReply>(entityEntry, cancellationToken, "IsnResolution", "Due"))
			{
				throw BusinessErrorLoc<BusinessLogicException>("OTHER_63", Resources.Reply_name);
			}
		}
		await SaveSstuForResolutionAsync(cancellationToken);
	}

	/// <summary>
	/// Saves the resolution, then calls the reverse counterpart of the save done in
	/// ApplyPostLogicAsync.
	/// </summary>
	public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default(CancellationToken))
	{
		await ResolutionSaveAsync(cancellationToken);
		await SaveSstuForResolutionReverseAsync(cancellationToken);
	}
}
