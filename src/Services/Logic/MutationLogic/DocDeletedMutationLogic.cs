/*
 * Handles removal of a logically deleted document record, and refuses any state other than
 * deletion. Pre-logic stores the entity in a field. Post-logic loads the matching card row by its
 * document key without tracking. The reverse step then deletes that card through a nested save,
 * deletes its row with direct SQL, and may return the card's order number for reuse. The reverse
 * step reads the fields that pre-logic and post-logic set, so those two must run before it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.EntityFrameworkCore;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
	public class DocDeletedMutationLogic : BaseMutationLogic
	{
		private IDocDeleted _docDeleted;

		private IDocRc _docRc;

		public DocDeletedMutationLogic(IServiceProvider provider, IMiddlewareContext context)
			: base(provider, context)
		{
		}

		protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
		{
			_docDeleted = (IDocDeleted)entityEntry.Entity;
			// Only deletion passes; adding or updating a logically deleted record throws.
			if (entityEntry.State != EntityState.Deleted)
			{
				throw new InvalidOperationException("Нельзя изменять логически удалённую РК.");
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// No rights check is made for this entity.
		/// </summary>
		protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.CompletedTask;
		}

		protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
		{
			// AsNoTracking keeps the loaded card out of the change tracker until the reverse step
			// marks it deleted. More than one row with this key makes SingleOrDefaultAsync throw.
			_docRc = await DataContext.FromSqlInterpolated<IDocRc>($"select * from DOC_RC_ where ISN_DOC = {_docDeleted.IsnDoc}").AsNoTracking().SingleOrDefaultAsync(cancellationToken);
			if (_docRc == null)
			{
				throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_NOT_FOUND", (object)Resources.DocRc_name);
			}
		}

		public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			// The document group is loaded before the card is deleted, because its classifier
			// supplies the template and code used for numbering below.
			Docgroup docgroup = await DataContextHelper.GetDocgroupAsync(_docDeleted.DueDocgroup, cancellationToken);
			DataContext.SetDeletedState(_docRc);
			// The nested save passes the deleted record in a custom argument. It also forwards the
			// delete reason when the outer context holds one.
			await SaveChangesAsync(delegate(IMiddlewareContext context)
			{
				context.AddArgument(new CustomArgumentDeleteDocRcFromDocDeletedInner
				{
					DocDeleted = _docDeleted
				});
				if (Context.TryGetValue<CustomArgumentDocDeleteReason>(out var reasonArg2))
				{
					context.AddArgument(new CustomArgumentDocDeleteReason
					{
						Reason = reasonArg2.Reason
					});
				}
			}, cancellationToken);
			await DataContextHelper.ExecuteAsync($"delete from DOC_RC_ where ISN_DOC = {_docDeleted.IsnDoc}", cancellationToken);
			// A number is returned only when the context asks for deleted numbers to be reused and
			// the card has a non-zero order number.
			if (Context.ContainsKey<CustomArgumentUseDeletedNumbers>() && _docRc.OrderNum.HasValue && _docRc.OrderNum != 0L)
			{
				// The base stays -1 unless the template numbers by organisation and the
				// registering department has a linked organisation department. In that case the
				// linked department's node key becomes the base.
				long isnNumBase = -1L;
				if (_docRc.IsnCardReg.HasValue && NumcreationBase.UseOrgNum(docgroup.DocgroupCl.Shablon!))
				{
					Department registerDep = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync((long)_docRc.IsnCardReg, cancellationToken);
					IDepartment buhDep = await DataContextHelper.GetLinkedOrganizDepForDepAsync(registerDep.Dep.Due, cancellationToken);
					if (buhDep != null)
					{
						isnNumBase = buhDep.IsnNode.Value;
					}
				}
				// The number is returned under the group classifier's Due and the year of the
				// deleted record's document date.
				await DataContextHelper.ReturnNumAsync(docgroup.DocgroupCl.Due!, _docDeleted.DocDate!.Value.Year, (long)_docRc.OrderNum, "R", "", isnNumBase, cancellationToken);
			}
		}
	}
}
