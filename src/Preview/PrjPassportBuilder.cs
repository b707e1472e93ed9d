/*
 * Builds a TaskPassport for a project record. It starts from the annotation and empty lists, then
 * fills signers, addressees and addresses, executors, linked-document references and the addressee
 * accost in that order, each step awaited before the next. Project collections are loaded through
 * DataContextHelper and passed to the BasePassportBuilder fill methods. The two overrides give the
 * base class the project's signing visas and reference links.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Preview
{
    /// <summary>
    /// Построение паспорта задачи для проекта
    /// </summary>
    internal class PrjPassportBuilder : BasePassportBuilder, IPassportBuilder<IPrjRc>
    {
        public PrjPassportBuilder(IDataContext db, DataContextHelperService dataContextHelper) : base(db,
            dataContextHelper)
        {
        }

        public async Task<TaskPassport> GetNewTaskPassportAsync(IPrjRc prj, CancellationToken cancellationToken = default)
        {
            // Each list starts empty and non-null before any fill step runs.
            var passport = new TaskPassport
            {
                ANNOTATION = prj.Annotat,
                CustomProperties = new List<CustomProperty>(),
                OTHERBOOKMARKLIST = new List<OtherBookmark>(),
                SIGNERLIST = new List<SignerInfo>(),
                SIGNERDATELIST = new List<SignerInfo>(),
                ADDRLIST = new List<AddrInfo>()
            };

            await FillSignAsync(passport, prj, cancellationToken);
            // FillAddrAsync and FillAccostAsync each call GetCollectionAsync for PrjRefSends on
            // their own.
            await FillAddrAsync(passport, prj, cancellationToken);
            await FillExecutorAsync(passport, prj, cancellationToken);
            await FillLinkInfoAsync(passport, prj, cancellationToken);
            await FillAccostAsync(passport, prj, cancellationToken);

            return passport;
        }

        /// <summary>
        /// Адресат и адрес
        /// </summary>
        private async Task FillAddrAsync(TaskPassport passport, IPrjRc prjRc, CancellationToken cancellationToken = default)
        {
            var prjRefSends = await DataContextHelper.GetCollectionAsync(prjRc, p => p.PrjRefSends, cancellationToken);
            await base.FillAddrAsync(passport, prjRefSends, cancellationToken);
        }

        /// <summary>
        /// Исполнитель
        /// </summary>
        private async Task FillExecutorAsync(TaskPassport passport, IPrjRc prjRc, CancellationToken cancellationToken = default)
        {
            var prjExecs = await DataContextHelper.GetCollectionAsync(prjRc, p => p.PrjExecs, cancellationToken);
            
            // With no executors the base fill is not called at all, leaving the passport's
            // executor data untouched.
            if (!prjExecs.Any())
            {
                return;
            }

            await base.FillExecutorAsync(passport, prjExecs, cancellationToken);
        }

        /// <summary>
        /// Получение список объектов <see cref="IRefLink"/> для документа <paramref name="entity"/>
        /// </summary>
        protected override async Task<IEnumerable<IRefLink>> GetRefLinkListAsync(IKeyedEntity entity, CancellationToken cancellationToken = default)
        {
            // The entity is cast to IPrjRc, so callers must pass a project; IsnPrj and 7 are
            // handed to the helper as given.
            return await DataContextHelper.GetRefLinkListAsync((IPrjRc)entity, "IsnPrj", 7, cancellationToken);
        }

        /// <summary>
        /// Заполнение информации о связанном объекте
        /// </summary>
        private async Task FillLinkInfoAsync(TaskPassport passport, IPrjRc prjRc, CancellationToken cancellationToken = default)
        {
            // GetLinkedDocForInfoAsync is inherited; when it returns null both reference fields
            // stay unset.
            var doc = await GetLinkedDocForInfoAsync(prjRc, cancellationToken);

            if (doc != null)
            {
                // The format item has a space after its colon, which the custom format copies
                // literally, so two spaces come before the dotted day.month.year date; for example
                // FreeNum 12 yields text starting "№ 12 от  ".
                passport.REFNUMDATE = string.Format("№ {0} от {1: dd.MM.yyyy}", doc.FreeNum, doc.DocDate);

                // Only the first correspondence row the query returns for the linked document is
                // used, read without tracking; when there is none REFCRPNUMDATE stays unset.
                var correspondence = await DataContext.RefCorresps
                    .Where(p => p.IsnDocInp == doc.IsnDoc)
                    .AsNoTracking()
                    .FirstOrDefaultAsync(cancellationToken);

                if (correspondence != null)
                {
                    passport.REFCRPNUMDATE = string.Format("№ {0} от {1: dd.MM.yyyy}",
                        correspondence.CorrespNum, correspondence.CorrespDate);
                }
            }
        }

        /// <summary>
        /// Заполнение обращения к адресату
        /// </summary>
        private async Task FillAccostAsync(TaskPassport passport, IPrjRc prjRc, CancellationToken cancellationToken = default)
        {
            var prjRefSends = await DataContextHelper.GetCollectionAsync(prjRc, p => p.PrjRefSends, cancellationToken);

            await base.FillAccostAsync(passport, prjRefSends, cancellationToken);
        }

        protected override async Task<IEnumerable<IKeyedEntity>> GetSignListAsync(IKeyedEntity entity, CancellationToken cancellationToken = default)
        {
            var prj = (IPrjRc) entity;

            // Keeps only visa-sign records of kind Signing, sorted by ascending Weight, and
            // materialises them into a list.
            return (await DataContextHelper.GetCollectionAsync(prj, p => p.PrjVisaSigns, cancellationToken))
                .Where(p => p.Kind == VisaSignKind.Signing)
                .OrderBy(p => p.Weight).ToList();
        }
    }
}
