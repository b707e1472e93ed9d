using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// The copies that a new version of a project takes from the one it is made from: its rows,
    /// visas, dossier and files (through the files' copy of <see cref="BasePrjDocHelperService"/>).
    /// </summary>
    public partial class PrjRcHelperService : BasePrjDocHelperService
    {
        protected override long GetDefaultValue(Docgroup docgroup, string id)
            => docgroup.PrjDefaultValues.GetValueAsNullableLong(id) ?? 0;

        /// <summary>
        /// Adds a copy of a rubric row of another project, unless the project already has the
        /// rubric.
        /// </summary>
        public Task<IPrjRefRubric> AppendPrjRefRubricAsync(IPrjRefRubric source, CancellationToken cancellationToken = default)
        {
            var existing = _prjRc.PrjRefRubrics.FirstOrDefault(r => r.DueRubric == source.DueRubric);
            if (existing != null)
            {
                return Task.FromResult(existing);
            }

            var row = (IPrjRefRubric)_dataContext.Create(typeof(IPrjRefRubric));
            row.IsnRefPrj = _prjRc.IsnPrj;
            row.DueRubric = source.DueRubric;
            row.Ordernum = NextOrdernum(_prjRc.PrjRefRubrics.Select(r => r.Ordernum));
            AddRow(_prjRc.PrjRefRubrics, row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Adds a copy of an addressee row of another project: the same addressee, person,
        /// contents, delivery, address and note.
        /// </summary>
        public Task<IPrjRefSend> AppendPrjRefSendAsync(IPrjRefSend source, CancellationToken cancellationToken = default)
        {
            var row = NewPrjRefSend();
            row.DueDep = source.DueDep;
            row.IsnContact = source.IsnContact;
            row.IsnOrganiz = source.IsnOrganiz;
            row.IsnCitizen = source.IsnCitizen;
            row.SendPerson = source.SendPerson;
            row.Consists = source.Consists;
            row.IsnDelivery = source.IsnDelivery;
            row.SendingType = source.SendingType;
            row.Note = source.Note;
            row.EAddress = source.EAddress;
            row.IsnAddress = source.IsnAddress;
            AddRow(_prjRc.PrjRefSends, row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Adds a visa or signature row of the given kind for the person with the given due, of
        /// the given signing type and weight (the next one when none is given), filled further by
        /// fill; unless the project already has one of that kind for them, which is returned as it
        /// is.
        /// </summary>
        public async Task<IPrjVisaSign> AppendPrjVisaSignAsync(string due, VisaSignSignType? sign, VisaSignKind? kind, long? weight,
            Action<IPrjVisaSign> fill, CancellationToken cancellationToken = default)
        {
            var existing = _prjRc.PrjVisaSigns.FirstOrDefault(p => p.DuePerson == due && p.Kind == kind);
            if (existing != null)
            {
                return existing;
            }

            var row = _dataContext.CreatePrjVisaSign();
            row.IsnPrj = _prjRc.IsnPrj;
            row.DuePerson = due;
            row.PersonDepartment = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IDepartment>(due, cancellationToken);
            row.Kind = kind;
            row.SignType = sign;
            row.Weight = weight ?? (_prjRc.PrjVisaSigns.Max(p => p.Weight) ?? 0) + 1;
            fill?.Invoke(row);
            AddRow(_prjRc.PrjVisaSigns, row);
            return row;
        }

        /// <summary>
        /// Adds a copy of a visa or signature row of another project: the same person, kind, type,
        /// weight, term, parent and note; its reply is not copied.
        /// </summary>
        public Task<IPrjVisaSign> AppendPrjVisaSignAsync(IPrjVisaSign source, CancellationToken cancellationToken = default)
            => AppendPrjVisaSignAsync(source.DuePerson, source.SignType, source.Kind, source.Weight, row =>
            {
                row.IsnVisaType = source.IsnVisaType;
                row.WeightSnd = source.WeightSnd;
                row.Term = source.Term;
                row.TermFlag = source.TermFlag;
                row.TermDate = source.TermDate;
                row.WaitFlag = source.WaitFlag;
                row.Note = source.Note;
                row.DuePersonParent = source.DuePersonParent;
                row.AllowFileChange = source.AllowFileChange;
                row.ReserveFolderFlag = source.ReserveFolderFlag;
                row.SysNote = source.SysNote;
            }, cancellationToken);

        /// <summary>
        /// Puts the project into the dossier (no right is checked).
        /// </summary>
        public void AddDosPrj(IDossier dossier)
        {
            var row = _dataContext.CreateDosPrj();
            row.IsnPrj = _prjRc.IsnPrj;
            row.IsnDossier = dossier.IsnDossier;
            row.Dossier = dossier;
            _prjRc.DosPrj = row;
            _dataContext.SetAddedState(row);
        }

        /// <summary>
        /// Copies the files of another project (its own files, type 4) onto this project, in
        /// their order; with onlyAttachedEds, only the signatures attached to the files come along.
        /// </summary>
        public async Task CopyRefFilesFromPrjRcAsync(IPrjRc source, MiddlewareContextBase context, bool withoutTempRc, bool onlyAttachedEds)
        {
            var files = await _dataContextHelper.GetRefFileListAsync(source, nameof(IPrjRc.IsnPrj), Constants.RefFileType.RefFilePrj, context.CancellationToken);
            await CopyRefFiles(_prjRc, _prjRc.DueDocgroup, files.OrderBy(f => f.Ordernum).ToList(), context, withoutTempRc, onlyAttachedEds);
        }

        /// <summary>
        /// Copies the files of a visa or signature (type 5) onto another visa or signature of this
        /// project, in their order.
        /// </summary>
        public async Task CopyRefFilesFromPrjVisaSignAsync(IPrjVisaSign source, IPrjVisaSign target, MiddlewareContextBase context, bool withoutTempRc)
        {
            var files = await _dataContextHelper.GetRefFileListAsync(source, nameof(IPrjVisaSign.IsnPrjVisaSign), Constants.RefFileType.RefFileVisaSign, context.CancellationToken);
            await CopyRefFiles(target, _prjRc.DueDocgroup, files.OrderBy(f => f.Ordernum).ToList(), context, withoutTempRc);
        }
    }
}
