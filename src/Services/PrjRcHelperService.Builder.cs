using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// The rows that the project builder (<see cref="PrjRcBuilder"/>) adds to a new project.
    /// </summary>
    public partial class PrjRcHelperService
    {
        /// <summary>
        /// Adds a link of the given link class from the project to the linked card or project. The
        /// transparency is the given one, or the link class's when none is given. Null when
        /// isnCllink names no link class.
        /// </summary>
        public async Task<IRefLink> AppendRefLinkAsync(long? isnCllink, IKeyedEntity? linked, long? transparent, long? transparentPare,
            CancellationToken cancellationToken = default)
        {
            var link = (await _cache.GetOrCreateTableAsync<ILinkCl>(cancellationToken)).FirstOrDefault(x => x.IsnLclassif == isnCllink);
            if (link == null)
            {
                return null;
            }

            var row = _dataContext.CreateRefLink();
            row.LinkCl = link;
            row.IsnCllink = link.IsnLclassif;
            row.KindDoc = (long)LinkedDocType.Task;
            row.IsnRefDoc = _prjRc.IsnPrj;
            row.Ordernum = NextOrdernum(_prjRc.RefLinks.Select(r => r.Ordernum));
            row.Owner = _prjRc;
            switch (linked)
            {
                case IDocRc doc:
                    row.IsnLinkedDoc = doc.IsnDoc;
                    row.KindLinkedDoc = doc.KindDoc;
                    break;
                case IPrjRc prj:
                    row.IsnLinkedDoc = prj.IsnPrj;
                    row.KindLinkedDoc = (long)LinkedDocType.Task;
                    break;
            }

            row.Transparent = linked == null ? 0L : transparent ?? link.Transparent;
            row.TransparentPare = linked == null ? 0L : transparentPare ?? row.Transparent;
            AddRow(_prjRc.RefLinks, row);
            return row;
        }

        /// <summary>
        /// Adds an executor row for the person with the given due, unless the project already has
        /// one for them; isExec marks the responsible (main) executor.
        /// </summary>
        public async Task<IPrjExec> AppendPrjExecAsync(string due, bool isExec = false, CancellationToken cancellationToken = default)
        {
            var existing = _prjRc.PrjExecs.FirstOrDefault(p => p.DuePerson == due);
            if (existing != null)
            {
                return existing;
            }

            var person = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IDepartment>(due, cancellationToken);
            var row = (IPrjExec)_dataContext.Create(typeof(IPrjExec));
            row.IsnPrj = _prjRc.IsnPrj;
            row.DuePerson = due;
            row.Person = person;
            row.IsExec = isExec ? 1L : 0L;
            row.Ordernum = NextOrdernum(_prjRc.PrjExecs.Select(r => r.Ordernum));
            AddRow(_prjRc.PrjExecs, row);
            return row;
        }

        /// <summary>
        /// Puts the project into the dossier, when the user may add documents to it; otherwise
        /// throws the given business error. Nothing is done without a dossier.
        /// </summary>
        public async Task AddDosPrjWithRightCheckAsync(IDossier? dossier, string error, CancellationToken cancellationToken = default)
        {
            if (dossier == null)
            {
                return;
            }

            if (!await _dataContextHelper.DossierSecurity(dossier).CanEditDocsAsync(cancellationToken))
            {
                throw new BusinessLogicException(error);
            }

            var row = _dataContext.CreateDosPrj();
            row.IsnPrj = _prjRc.IsnPrj;
            row.IsnDossier = dossier.IsnDossier;
            row.Dossier = dossier;
            _prjRc.DosPrj = row;
            _dataContext.SetAddedState(row);
        }

        /// <summary>
        /// Adds a rubric row, unless the project already has the rubric.
        /// </summary>
        public Task<IPrjRefRubric> AppendPrjRefRubricAsync(IRubricCl rubric, CancellationToken cancellationToken = default)
        {
            var existing = _prjRc.PrjRefRubrics.FirstOrDefault(r => r.DueRubric == rubric.Due);
            if (existing != null)
            {
                return Task.FromResult(existing);
            }

            var row = (IPrjRefRubric)_dataContext.Create(typeof(IPrjRefRubric));
            row.IsnRefPrj = _prjRc.IsnPrj;
            row.DueRubric = rubric.Due;
            row.RubricCl = rubric;
            row.Ordernum = NextOrdernum(_prjRc.PrjRefRubrics.Select(r => r.Ordernum));
            AddRow(_prjRc.PrjRefRubrics, row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Adds an addressee row to an organization's contact.
        /// </summary>
        public Task<IPrjRefSend> AppendPrjRefSendAsync(IContact contact, CancellationToken cancellationToken = default)
        {
            var row = NewPrjRefSend();
            row.IsnContact = contact.IsnContact;
            row.Contact = contact;
            row.IsnOrganiz = contact.IsnOrganiz;
            AddRow(_prjRc.PrjRefSends, row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Adds an addressee row to a citizen.
        /// </summary>
        public Task<IPrjRefSend> AppendPrjRefSendAsync(ICitizen citizen, CancellationToken cancellationToken = default)
        {
            var row = NewPrjRefSend();
            row.IsnCitizen = citizen.IsnCitizen;
            row.Citizen = citizen;
            AddRow(_prjRc.PrjRefSends, row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Adds an addressee row to an inner addressee (a department).
        /// </summary>
        public Task<IPrjRefSend> AppendPrjRefSendAsync(IDepartment department, CancellationToken cancellationToken = default)
        {
            var row = NewPrjRefSend();
            row.DueDep = department.Due;
            row.Department = department;
            AddRow(_prjRc.PrjRefSends, row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Adds a visa or signature row of the given kind for the person with the given due, unless
        /// the project already has one of that kind for them.
        /// </summary>
        public async Task<IPrjVisaSign> AppendPrjVisaSignAsync(string due, VisaSignKind signKind, CancellationToken cancellationToken = default)
        {
            var existing = _prjRc.PrjVisaSigns.FirstOrDefault(p => p.DuePerson == due && p.Kind == signKind);
            if (existing != null)
            {
                return existing;
            }

            var person = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IDepartment>(due, cancellationToken);
            var row = _dataContext.CreatePrjVisaSign();
            row.IsnPrj = _prjRc.IsnPrj;
            row.DuePerson = due;
            row.PersonDepartment = person;
            row.Kind = signKind;
            row.Weight = (_prjRc.PrjVisaSigns.Max(p => p.Weight) ?? 0) + 1;
            AddRow(_prjRc.PrjVisaSigns, row);
            return row;
        }

        /// <summary>
        /// Copies the extra attribute values of a card or project into a new attribute row of the
        /// project: only the attributes of the project's docgroup that are not marked no-copy, only
        /// where the column exists in both tables and the source value is set.
        /// </summary>
        public async Task AppendArValuesAsync<T>(T? arValues, CancellationToken cancellationToken = default) where T : class, IKeyedEntity
        {
            if (arValues == null)
            {
                return;
            }

            var docgroup = await _docgroupCachingService.GetDocgroupAsync(_prjRc.DueDocgroup, cancellationToken);
            if (!docgroup.ArDocgroups.Any())
            {
                return;
            }

            var target = EnsureArPrjValueCreated();
            var arDescript = await _dataContextHelper.ArDescriptCachingService.GetOrAddAsync(cancellationToken);
            var dbModel = await _dataContextHelper.GetDbModelAsync(cancellationToken);
            var sourceColumns = dbModel.GetTableColumns(typeof(T));
            var targetColumns = dbModel.GetTableColumns(typeof(IArPrjValue));

            foreach (var arDocgroup in docgroup.ArDocgroups)
            {
                if (!arDescript.ArDescriptsById.TryGetValue(arDocgroup.IsnArDescript!.Value, out var eArDescript))
                {
                    throw new InvalidOperationException($"ArDescript not found (IsnArDescript = {arDocgroup.IsnArDescript!.Value})");
                }

                if (eArDescript.NoCopy == 0)
                {
                    var name = eArDescript.ApiName.AsPropertyName(eArDescript.GqlApiName);
                    if (sourceColumns.Contains(name) && targetColumns.Contains(name) && arValues[name] != null)
                    {
                        target[name] = arValues[name];
                    }
                }
            }
        }

        /// <summary>
        /// The project's extra attribute row, created (as a new row) when it has none.
        /// </summary>
        public IArPrjValue EnsureArPrjValueCreated()
        {
            if (_prjRc.ArPrjValue != null)
            {
                return _prjRc.ArPrjValue;
            }

            var target = (IArPrjValue)_dataContext.Create(typeof(IArPrjValue));
            target.IsnPrj = _prjRc.IsnPrj;
            _prjRc.ArPrjValue = target;
            _dataContext.SetAddedState(target);
            return target;
        }

        /// <summary>
        /// The first resolution of the chain that the resolution belongs to: the one reached by
        /// following the parent resolutions up to the one that has none.
        /// </summary>
        public async Task<IResolution?> FindFirstResolutionAsync(IResolution resolution, CancellationToken cancellationToken = default)
        {
            var current = resolution;
            var seen = new HashSet<long?>();
            while (current?.IsnParentResolution != null && seen.Add(current.IsnResolution))
            {
                var isnParent = current.IsnParentResolution;
                var parent = await _dataContext.Resolutions.AsNoTracking()
                    .SingleOrDefaultAsync(p => p.IsnResolution == isnParent, cancellationToken);
                if (parent == null)
                {
                    break;
                }
                current = parent;
            }

            return current;
        }

        /// <summary>
        /// Copies the file rows of the card onto the project: a new row per file, in their order,
        /// with the same name, description, contents reference, type, access and security level.
        /// Files of the card that are hidden are not copied.
        /// </summary>
        public async Task CopyRefFilesFromDocRcAsync(IDocRc docRc, MiddlewareContextBase context, bool withoutTempRc)
        {
            var files = await _dataContext.RefFiles
                .Where(f => f.IsnRefDoc == docRc.IsnDoc && f.KindDoc == docRc.KindDoc && (f.IsHidden == null || f.IsHidden == 0))
                .OrderBy(f => f.Ordernum)
                .AsNoTracking()
                .ToListAsync(context.CancellationToken);

            long ordernum = 0;
            foreach (var file in files)
            {
                var row = _dataContext.CreateRefFile();
                row.IsnRefDoc = _prjRc.IsnPrj;
                row.KindDoc = (long)LinkedDocType.Task;
                row.Owner = _prjRc;
                row.Name = file.Name;
                row.Description = file.Description;
                row.Contents = file.Contents;
                row.RefFileType = file.RefFileType;
                row.IsnFileType = file.IsnFileType;
                row.AccessMode = file.AccessMode;
                row.Securlevel = file.Securlevel;
                row.SendEnabled = file.SendEnabled;
                row.Ordernum = ++ordernum;
                _dataContext.SetAddedState(row);
            }
        }

        private IPrjRefSend NewPrjRefSend()
        {
            var row = (IPrjRefSend)_dataContext.Create(typeof(IPrjRefSend));
            row.IsnRefDoc = _prjRc.IsnPrj;
            row.Ordernum = NextOrdernum(_prjRc.PrjRefSends.Select(r => r.Ordernum));
            return row;
        }

        /// <summary>
        /// The order number after the largest one of the rows, 1 for the first row.
        /// </summary>
        private static long NextOrdernum(IEnumerable<long?> ordernums)
            => (ordernums.Max() ?? 0) + 1;

        private void AddRow<TRow>(ICollection<TRow> rows, TRow row) where TRow : class, IKeyedEntity
        {
            rows.Add(row);
            _dataContext.SetAddedState(row);
        }
    }
}
