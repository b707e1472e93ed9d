/*
 * Fills a TaskPassport from the rows around a document. Subclasses supply the link rows and
 * signing rows. The shared methods resolve each Due code through the department cache, and each
 * contact, citizen or linked card by primary key. The Fill methods add to passport lists or set
 * passport fields, so calling one of them twice adds its list entries twice, and the last call
 * decides ACCOST and EXERINFO.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Preview
{
    /// <summary>
    /// What the passport builders of cards and projects share: signers, addressees, executor,
    /// salutation and the linked document, each filled from the rows that the builder passes.
    /// </summary>
    internal abstract class BasePassportBuilder
    {
        /// <summary>
        /// Both arguments are stored as given. Every lookup in this class goes through
        /// DataContextHelper; DataContext is not read by the methods here and is exposed for
        /// subclasses.
        /// </summary>
        protected BasePassportBuilder(IDataContext db, DataContextHelperService dataContextHelper)
        {
            DataContext = db;
            DataContextHelper = dataContextHelper;
        }

        protected IDataContext DataContext { get; }

        protected DataContextHelperService DataContextHelper { get; }

        /// <summary>The links of the document (card or project) to other documents.</summary>
        protected abstract Task<IEnumerable<IRefLink>> GetRefLinkListAsync(IKeyedEntity entity, CancellationToken cancellationToken = default);

        /// <summary>The signing rows of the document (IDocSign or IPrjVisaSign), in signing order.</summary>
        protected abstract Task<IEnumerable<IKeyedEntity>> GetSignListAsync(IKeyedEntity entity, CancellationToken cancellationToken = default);

        /// <summary>
        /// Signers: one entry per signing row, with the signer's code, name and post; those who
        /// have signed also go to the list with dates.
        /// </summary>
        protected async Task FillSignAsync(TaskPassport passport, IKeyedEntity entity, CancellationToken cancellationToken = default)
        {
            // Rows are walked in the order GetSignListAsync returns them, so SIGNERLIST and
            // SIGNERDATELIST keep that order.
            foreach (var sign in await GetSignListAsync(entity, cancellationToken))
            {
                // Only IDocSign and IPrjVisaSign rows are read, and for a project row RepDate
                // serves as the date. Any other row type yields two nulls and is skipped by the
                // check below.
                var (due, date) = sign switch
                {
                    IDocSign docSign => (docSign.DuePerson, docSign.SignDate),
                    IPrjVisaSign visaSign => (visaSign.DuePerson, visaSign.RepDate),
                    _ => (null, null),
                };
                if (string.IsNullOrEmpty(due))
                    continue;

                // A Due that the cache cannot resolve still adds a signer, with SIGNERDUE set and
                // name and post left null.
                var person = (await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(due, cancellationToken))?.Dep;
                // The name takes Surname and falls back to ClassifName only when Surname is null;
                // an empty Surname is kept as it is.
                var signer = new SignerInfo { SIGNERDUE = due, SIGNERNAME = person?.Surname ?? person?.ClassifName, SIGNERPOST = person?.Duty };
                passport.SIGNERLIST.Add(signer);
                // A row with a Due but no date appears only in SIGNERLIST. A row with a date
                // appears in both lists with the same name and post.
                if (date.HasValue)
                {
                    passport.SIGNERDATELIST.Add(new SignerInfo { SIGNERDUE = due, SIGNERNAME = signer.SIGNERNAME, SIGNERPOST = signer.SIGNERPOST, SIGNDATE = date });
                }
            }
        }

        /// <summary>Addressees of a card: departments, contacts of organisations, citizens.</summary>
        protected async Task FillAddrAsync(TaskPassport passport, IEnumerable<IRefSend> refSends, CancellationToken cancellationToken = default)
        {
            // Rows are sorted by Ordernum first, so ADDRLIST follows that order whatever order the
            // caller passes. Each row adds exactly one entry, even when none of its sources
            // resolves.
            foreach (var send in refSends.OrderBy(p => p.Ordernum))
                passport.ADDRLIST.Add(await GetAddrAsync(send.DueDep, send.IsnContact, send.IsnCitizen, send.SendPerson, cancellationToken));
        }

        /// <summary>Addressees of a project: departments, contacts of organisations, citizens.</summary>
        protected async Task FillAddrAsync(TaskPassport passport, IEnumerable<IPrjRefSend> prjRefSends, CancellationToken cancellationToken = default)
        {
            // Works the same as the card overload, reading the project's send rows.
            foreach (var send in prjRefSends.OrderBy(p => p.Ordernum))
                passport.ADDRLIST.Add(await GetAddrAsync(send.DueDep, send.IsnContact, send.IsnCitizen, send.SendPerson, cancellationToken));
        }

        /// <summary>The salutation: to the first addressee by name.</summary>
        protected Task FillAccostAsync(TaskPassport passport, IEnumerable<IRefSend> refSends, CancellationToken cancellationToken = default)
            => FillAccostAsync(passport, refSends.OrderBy(p => p.Ordernum).Select(p => (p.DueDep, p.IsnContact, p.IsnCitizen, p.SendPerson)), cancellationToken);

        /// <summary>The salutation: to the first addressee by name.</summary>
        protected Task FillAccostAsync(TaskPassport passport, IEnumerable<IPrjRefSend> prjRefSends, CancellationToken cancellationToken = default)
            => FillAccostAsync(passport, prjRefSends.OrderBy(p => p.Ordernum).Select(p => (p.DueDep, p.IsnContact, p.IsnCitizen, p.SendPerson)), cancellationToken);

        /// <summary>
        /// Both public overloads sort by Ordernum and project the rows to the same four fields, so
        /// this one body picks the first addressee for cards and projects alike.
        /// </summary>
        private async Task FillAccostAsync(TaskPassport passport, IEnumerable<(string DueDep, long? IsnContact, long? IsnCitizen, string SendPerson)> sends, CancellationToken cancellationToken)
        {
            var first = sends.FirstOrDefault();
            // An empty sequence yields the default tuple. A first row whose four fields are all
            // null compares equal to it as well, and both cases leave ACCOST unchanged.
            if (first == default)
                return;

            var addr = await GetAddrAsync(first.DueDep, first.IsnContact, first.IsnCitizen, first.SendPerson, cancellationToken);
            // A null or empty name keeps whatever ACCOST held before.
            if (!string.IsNullOrEmpty(addr.ADDRNAME))
                passport.ACCOST = addr.ADDRNAME;
        }

        /// <summary>The executor of a card: the first one, name and department.</summary>
        protected Task FillExecutorAsync(TaskPassport passport, IEnumerable<IDocExe> docExes, CancellationToken cancellationToken = default)
            => FillExecutorAsync(passport, docExes.OrderBy(p => p.Ordernum).Select(p => p.DuePerson).FirstOrDefault(), cancellationToken);

        /// <summary>The executor of a project: its author first, else the first executor.</summary>
        protected Task FillExecutorAsync(TaskPassport passport, IEnumerable<IPrjExec> prjExecs, CancellationToken cancellationToken = default)
            => FillExecutorAsync(passport, prjExecs.OrderByDescending(p => p.IsAuthor == 1).ThenBy(p => p.Ordernum).Select(p => p.DuePerson).FirstOrDefault(), cancellationToken);

        /// <summary>
        /// Both executor overloads end here. The project overload puts rows with IsAuthor == 1
        /// first and then sorts by Ordernum, so when several authors exist, the one with the lowest
        /// Ordernum is chosen.
        /// </summary>
        private async Task FillExecutorAsync(TaskPassport passport, string due, CancellationToken cancellationToken)
        {
            // With no executor row, or one without a Due, EXERINFO is not touched.
            if (string.IsNullOrEmpty(due))
                return;

            var person = (await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(due, cancellationToken))?.Dep;
            if (person == null)
                return;

            // The parent comes from a loaded ParentNode when present, otherwise from the cache by
            // IsnHighNode. With neither, only the person's own name is written.
            var parent = person.ParentNode ?? (person.IsnHighNode.HasValue
                ? (await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(person.IsnHighNode, cancellationToken))?.Dep
                : null);
            // Empty parts are dropped before joining. For example, Surname "A" under a parent
            // named "B" gives "A, B", and with no parent the result is just "A".
            passport.EXERINFO = string.Join(", ", new[] { person.Surname ?? person.ClassifName, parent?.ClassifName }.Where(p => !string.IsNullOrEmpty(p)));
        }

        /// <summary>
        /// The card that the document's first link (by order) to a card names, null when none.
        /// </summary>
        protected async Task<IDocRc> GetLinkedDocForInfoAsync(IKeyedEntity entity, CancellationToken cancellationToken = default)
        {
            var links = await GetRefLinkListAsync(entity, cancellationToken);
            // Links without IsnLinkedDoc and links of the Task kind are skipped; the rest are
            // tried in Ordernum order.
            foreach (var link in links.Where(p => p.IsnLinkedDoc.HasValue && p.KindLinkedDoc != (long)LinkedDocType.Task).OrderBy(p => p.Ordernum))
            {
                // A link whose target is not found as an IDocRc is passed over, so the first link
                // that resolves wins, not merely the first link.
                var doc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IDocRc>(link.IsnLinkedDoc, cancellationToken);
                if (doc != null)
                    return doc;
            }

            return null;
        }

        private async Task<AddrInfo> GetAddrAsync(string dueDep, long? isnContact, long? isnCitizen, string sendPerson, CancellationToken cancellationToken)
        {
            // Sources are tried in a fixed order: department by Due, then contact, then citizen,
            // then SendPerson alone. The first one that resolves returns, so a row with both
            // DueDep and IsnContact shows the department.
            if (!string.IsNullOrEmpty(dueDep))
            {
                var department = (await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(dueDep, cancellationToken))?.Dep;
                if (department != null)
                    return new AddrInfo { ADDRNAME = department.Surname ?? department.ClassifName, ADDRPOST = department.Duty };
            }

            if (isnContact.HasValue)
            {
                var contact = await DataContextHelper.GetEntityByPrimaryKeyAsync<IContact>(isnContact, cancellationToken);
                // For a contact, SendPerson is used as the name only when Surname is null, and
                // ADDRORG takes the contact's Department.
                if (contact != null)
                    return new AddrInfo { ADDRNAME = contact.Surname ?? sendPerson, ADDRPOST = contact.Duty, ADDRORG = contact.Department };
            }

            if (isnCitizen.HasValue)
            {
                var citizen = await DataContextHelper.GetEntityByPrimaryKeyAsync<ICitizen>(isnCitizen, cancellationToken);
                // A citizen fills only ADDRNAME; post and organization stay unset.
                if (citizen != null)
                    return new AddrInfo { ADDRNAME = citizen.CitizenSurname };
            }

            // When nothing resolves, the entry still exists and carries SendPerson, which may
            // itself be null.
            return new AddrInfo { ADDRNAME = sendPerson };
        }
    }
}
