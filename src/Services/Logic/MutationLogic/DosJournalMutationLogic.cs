/*
 * Applies change logic for dossier journal entries. It resolves the owning dossier first,
 * validates required and enumerated fields after an add or update, and writes protocol records for
 * inserts, edits and deletions. In the reverse pass it keeps the dossier's folder items in line
 * with the status of its newest journal entry. ApplyPreLogicAsync stores the entity in a field and
 * sets the base Dossier property. The validation, comment and protocol steps read that state, so
 * they rely on the pre-logic having run for the same entry.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Prot;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
	/// <summary>
	/// Мутационная логика DosJournal
	/// </summary>
	public class DosJournalMutationLogic : BaseDossierReqsMutationLogic
	{
		/// <summary>
		/// Journal entry of the current change, set in ApplyPreLogicAsync and read by the
		/// validation, comment and protocol steps.
		/// </summary>
		private IDosJournal _dosJournal;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="provider">Поставщик сервисов</param>
		/// <param name="context">Контекст <see cref="IMiddlewareContext"/></param>
		public DosJournalMutationLogic(IServiceProvider provider, IMiddlewareContext context)
			: base(provider, context)
		{
		}

		/// <summary>
		/// Loads the dossier the entry refers to and hands it to the base class through Dossier,
		/// which the protocol and folder-item steps use as the owner.
		/// </summary>
		protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
		{
			_dosJournal = (IDosJournal)entityEntry.Entity;
			IDossier dossier = await DataContextHelper.GetEntityFromReferenceAsync(_dosJournal, p => p.Dossier, cancellationToken);
			Dossier = dossier;
		}

		protected override Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
		{
			if (entityEntry.State.IsAddOrUpdate())
			{
				ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosJournal, long?, IDossier>(_dosJournal.IsnDossier, _dosJournal.Dossier, nameof(_dosJournal.IsnDossier));

				// При добавлении незаданный признак Deleted принимается равным 0
				if (entityEntry.State == Microsoft.EntityFrameworkCore.EntityState.Added)
				{
					_dosJournal.Deleted ??= 0;
				}

				// After the Added default, a null Deleted can only come from an update and fails
				// here; the value must also be 0 or 1, so 2 fails the enum check.
				ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosJournal, long?>(_dosJournal.Deleted, nameof(_dosJournal.Deleted));
				ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IDosJournal, long?>(_dosJournal.Deleted, nameof(_dosJournal.Deleted), 0, 1);
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Builds the text for insert and delete protocol records: the status name, then at most
		/// one party, chosen in the order controller, department holder, organization holder. If
		/// both DueController and DueDep are set, only the controller is named.
		/// </summary>
		private async Task<string> GetCommentAsync(CancellationToken cancellationToken = default)
		{
			IDosStatusCl dosStatus = await DataContextHelper.GetEntityFromReferenceAsync(_dosJournal, p => p.DosStatusCl, cancellationToken);
			string comment = $"{ProtMessages.Status}: '{dosStatus.ClassifName}'";

			if (!string.IsNullOrEmpty(_dosJournal.DueController))
			{
				Department controller = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(_dosJournal.DueController, cancellationToken);
				comment += $", {ProtMessages.Controller}: '{controller.Dep.ClassifName}'";
			}
			else if (!string.IsNullOrEmpty(_dosJournal.DueDep))
			{
				Department department = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(_dosJournal.DueDep, cancellationToken);
				comment += $", {ProtMessages.Holder}: '{department.Dep.ClassifName}'";
			}
			else if (!string.IsNullOrEmpty(_dosJournal.DueOrganiz))
			{
				IOrganizCl organiz = await DataContextHelper.OrganizContactCachingService.GetOrganizAsync(_dosJournal.DueOrganiz, cancellationToken);
				comment += $", {ProtMessages.Holder}: '{organiz.ClassifName}'";
			}

			return comment;
		}

		/// <summary>
		/// Writes one protocol record per change kind; a modification is recorded only when status,
		/// control date, note or send date changed, and other edits write nothing.
		/// </summary>
		protected override async Task WriteProtAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
		{
			// Если досье только добавляется, то писать протокол не надо
			if (DataContext.Entry(Dossier).State == Microsoft.EntityFrameworkCore.EntityState.Added)
			{
				return;
			}

			if (entityEntry.State == Microsoft.EntityFrameworkCore.EntityState.Added)
			{
				string comment = await GetCommentAsync(cancellationToken);

				ProtWrite.Write(_dosJournal, "DOS", "U", "I", "JOU", null, () => Dossier.IsnDossier, comment, null, null);
			}
			else if (entityEntry.State == Microsoft.EntityFrameworkCore.EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(_dosJournal.IsnDosStatus),
				         nameof(_dosJournal.ControlDate), nameof(_dosJournal.Note), nameof(_dosJournal.SendDate)))
			{
				// The original values are read back so the record can show the state both before
				// and after the edit.
				IDosJournal original = DataContextHelper.GetOriginalEntity(_dosJournal);
				IDosStatusCl origStatus = await DataContextHelper.GetEntityFromReferenceAsync(original, p => p.DosStatusCl, cancellationToken);
				IDosStatusCl actStatus = await DataContextHelper.GetEntityFromReferenceAsync(_dosJournal, p => p.DosStatusCl, cancellationToken);

				// The control date is included only when the status's IsnLclassif equals 2,
				// checked separately for the old and new status, so a status change can add or
				// drop that part between the two halves.
				string was = $"{ProtMessages.Was} {Resources.DosJournal_IsnDosStatus_name} '{origStatus.ClassifName}', " +
				             $"{(origStatus.IsnLclassif == 2 ? "" + $"{Resources.DosJournal_ControlDate_name} '{original.ControlDate.ToLocalString("d")}', " : "")}" +
				             $"{Resources.DosJournal_SendDate_name} '{original.SendDate.ToLocalString("g")}', " +
				             $"{Resources.DosJournal_Note_name} '{original.Note}'";

				string became = $"{ProtMessages.Became} {Resources.DosJournal_IsnDosStatus_name} '{actStatus.ClassifName}', " +
				                $"{(actStatus.IsnLclassif == 2 ? "" + $"{Resources.DosJournal_ControlDate_name} '{_dosJournal.ControlDate.ToLocalString("d")}', " : "")}" +
				                $"{Resources.DosJournal_SendDate_name} '{_dosJournal.SendDate.ToLocalString("g")}', " +
				                $"{Resources.DosJournal_Note_name} '{_dosJournal.Note}'";

				// The old and new descriptions are joined with a semicolon into one comment.
				ProtWrite.Write(_dosJournal, "DOS", "U", "U", "JOU", Dossier.IsnDossier, null, $"{was}; {became}", null, null);
			}
			else if (entityEntry.State == Microsoft.EntityFrameworkCore.EntityState.Deleted)
			{
				string comment = await GetCommentAsync(cancellationToken);

				ProtWrite.Write(_dosJournal, "DOS", "U", "D", "JOU", Dossier.IsnDossier, null, comment, null, null);
			}
		}

		/// <summary>
		/// Syncs the dossier's folder items with the status of the journal entry that has the
		/// latest InsDate; a dossier with no journal entries is left unchanged.
		/// </summary>
		async Task CreateOrDeleteDosFolderItemAsync(CancellationToken cancellationToken = default) // Добавление/удаление DosFolderItem
		{
			// Находим журнальную запись с самой поздней датой создания
			IDosJournal lastDosJournal = (await DataContextHelper.GetCollectionAsync(Dossier, p=>p.DosJournals, cancellationToken)).OrderByDescending(p=>p.InsDate).FirstOrDefault();

			if (lastDosJournal != null)
			{
				// Получаем статус по этой журнальный записи
				IDosStatusCl status = await DataContextHelper.GetEntityFromReferenceAsync(lastDosJournal, p => p.DosStatusCl, cancellationToken);

				// если 1 - записи DosFolderItem по этому досье удаляются
				// иначе - для всех объединенных папок по этому досье в таблице DosFolderItem созд. записи

				if (status.ClearCabinet == 1)
				{
					// Удаляем записи из DosFolderItem у этого досье
					var query = DataContext.DosFolderItems
						.Where(p => p.DosAcl.IsnDossier == Dossier.IsnDossier);

					// All folder items reached through the dossier's ACL rows are loaded
					// untracked, each is marked deleted, and a single save commits them.
					var dosFolderItems = await query.AsNoTracking().ToListAsync(cancellationToken);
					foreach (var item in dosFolderItems)
					{
						DataContext.SetDeletedState(item);
					}

					await SaveChangesAsync(cancellationToken: cancellationToken);
				}
				else
				{
					// Создаём списки ACL и просматриваем, для кого можно сделать запись в DosFolderItem
					var dosAclQuery = DataContext.DosAcls
						.Where(p => p.IsnDossier == Dossier.IsnDossier && p.FolderFlag == 1);

					// Only ACL rows with FolderFlag 1 are considered, matched by their DueDep to
					// departments that have a cabinet.
					var departmentQuery = DataContext.Departments
						.Where(p => p.IsnCabinet != null);

					var joined = dosAclQuery
						.Join(
							departmentQuery,
							acl => acl.DueDep,
							d => d.Due,
							(acl, d) => new { acl, d.IsnCabinet });

					// Folders of those cabinets qualify only with FolderKind 10 and a positive
					// UserCount.
					var folderQuery = DataContext.Folders.Where(f => f.UserCount > 0 && (int)f.FolderKind == 10);

					var joinFolders = joined.Join(folderQuery, p => p.IsnCabinet, f => f.IsnCabinet,
						(p, f) => new { p.acl, FIsnFolder = f.IsnFolder });

					// Pairs already present in DosFolderItems are dropped, so repeated runs do not
					// create duplicate items.
					var complete = joinFolders.Where(p => !DataContext.DosFolderItems.Any(dfi =>
						dfi.IsnFolder == p.FIsnFolder && dfi.IsnDosAcl == p.acl.IsnDosAcl));

					var nullPairs = await complete.Select(p=> new { IsnDosAcl = p.acl.IsnDosAcl, p.FIsnFolder}).ToListAsync(cancellationToken);

					// The save runs only when at least one new item was staged; each new item gets
					// GreenFlag 1.
					if (nullPairs.Count > 0)
					{
						foreach (var pair in nullPairs)
						{
							IDosFolderItem item = DataContext.CreateDosFolderItem();
							item.IsnDosAcl = pair.IsnDosAcl;
							item.IsnFolder = pair.FIsnFolder;
							item.GreenFlag = 1;
							DataContext.SetAddedState(item);
						}

						await SaveChangesAsync(cancellationToken: cancellationToken);
					}
				}
			}
		}

		/// <summary>
		/// The reverse pass only performs the folder-item sync, which depends on Dossier having
		/// been set by ApplyPreLogicAsync.
		/// </summary>
		public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
		{
			await CreateOrDeleteDosFolderItemAsync(cancellationToken);
		}
	}
}
