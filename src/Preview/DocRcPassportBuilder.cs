/*
 * Builds the preview passport for a registration card by creating a TaskPassport, copying the
 * annotation and filling signers, addressees, executors, the linked-document reference and
 * approvers in that order. Each per-card step loads the related collection through the shared
 * DataContextHelper and hands it to the base builder's overload of the same name. The two
 * overrides give the base builder the card's reference links and its signers in signing order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Storage;
using Microsoft.Extensions.Logging;

namespace Briraria.Delo.Platform.Storage.Preview
{
	/// <summary> Построитель паспорта РК </summary>
	internal class DocRcPassportBuilder : BasePassportBuilder, IPassportBuilder<IDocRc>
	{
		/// <summary>
		/// Both dependencies go straight to the base builder, which exposes the helper as
		/// DataContextHelper for every loading step below.
		/// </summary>
		public DocRcPassportBuilder(IDataContext db, DataContextHelperService dataContextHelper)
			: base(db, dataContextHelper)
		{
		}
		
		/// <inheritdoc />
		public async Task<TaskPassport> GetNewTaskPassportAsync(IDocRc rc, CancellationToken cancellationToken = default)
		{
			TaskPassport passport = new TaskPassport();
			passport.ANNOTATION = rc.Annotat;
			// Empty lists are created before any fill step, so a card with no related rows still
			// yields empty collections rather than null ones.
			passport.CustomProperties = new List<CustomProperty>();
			passport.OTHERBOOKMARKLIST = new List<OtherBookmark>();
			passport.SIGNERLIST = new List<SignerInfo>();
			passport.SIGNERDATELIST = new List<SignerInfo>();
			passport.ADDRLIST = new List<AddrInfo>();
			
			// Заполняем данные motionToSign
			await FillSignAsync(passport, rc, cancellationToken);

			//// Заполняем ADDRLIST
			await FillAddrAsync(passport, rc, cancellationToken);

			// Заполняем EXERINFO
			await FillExecutorAsync(passport, rc, cancellationToken);

			// Заполняем LINKINFO
			await FillLinkInfoAsync(passport, rc, cancellationToken);

			// Заполняем ACCOST
			await FillAccostAsync(passport, rc, cancellationToken);
			
			return passport;
		}
		
		/// <summary> Заполнить Руководителей РК </summary>
		private async Task FillAddrAsync(TaskPassport passport, IDocRc rc, CancellationToken cancellationToken = default)
		{
			// Approvers are filled from the same RefSends navigation, so this collection is loaded
			// again in FillAccostAsync.
			IEnumerable<IRefSend> refSends = await DataContextHelper.GetCollectionAsync(rc, p => p.RefSends, cancellationToken);

			await FillAddrAsync(passport, refSends, cancellationToken);
		}

		/// <summary> Заполнить Исполнителей РК (фамилия и подразделение) </summary>
		private async Task FillExecutorAsync(TaskPassport passport, IDocRc rc, CancellationToken cancellationToken = default)
		{
			IEnumerable<IDocExe> docExes = await DataContextHelper.GetCollectionAsync(rc, p => p.DocExes, cancellationToken);			

			// With no executor rows the base overload is not called and the executor fields keep
			// their defaults.
			if (!docExes.Any())
			{
				return;
			}

			await FillExecutorAsync(passport, docExes, cancellationToken);
		}
		
		/// <inheritdoc />
		protected override async Task<IEnumerable<IRefLink>> GetRefLinkListAsync(IKeyedEntity entity, CancellationToken cancellationToken = default)
		{
			// The cast assumes the entity is a card; any other entity type throws
			// InvalidCastException here.
			IDocRc rc = (IDocRc)entity;
			return await DataContextHelper.GetRefLinkListAsync(rc, nameof(IDocRc.IsnDoc), rc.KindDoc, cancellationToken);
		}
		
		/// <summary> Заполнить Информацию по связанному документу </summary>
		private async Task FillLinkInfoAsync(TaskPassport passport, IDocRc rc, CancellationToken cancellationToken = default)
		{
			IDocRc linkRc = await GetLinkedDocForInfoAsync(rc, cancellationToken); 

			// When no linked card is found, REFNUMDATE stays unset.
			if (linkRc != null)
			{
				// The linked card's free-form number comes first, then its date as two-digit day,
				// two-digit month and four-digit year separated by dots.
				passport.REFNUMDATE = $"№ {linkRc.FreeNum} от {linkRc.DocDate: dd.MM.yyyy}";
			}
		}

		/// <summary> Заполнить Список визирующих </summary>
		private async Task FillAccostAsync(TaskPassport passport, IDocRc rc, CancellationToken cancellationToken = default)
		{
			IEnumerable<IRefSend> refSends = await DataContextHelper.GetCollectionAsync(rc, p => p.RefSends, cancellationToken);

			await FillAccostAsync(passport, refSends, cancellationToken);
		}

		/// <inheritdoc />
		protected override async Task<IEnumerable<IKeyedEntity>> GetSignListAsync(IKeyedEntity entity, CancellationToken cancellationToken = default)
		{
			IDocRc rc = (IDocRc)entity;
			IEnumerable<IDocSign> docSigns = await DataContextHelper.GetCollectionAsync(rc, p => p.DocSigns, cancellationToken);
			
			// OrderBy sorts ascending and is stable, so signers sharing an Ordernum keep their
			// load order; ToList fixes the result before it is returned.
			return docSigns
				.OrderBy(p => p.Ordernum)
				.ToList();
		}
	}
}
