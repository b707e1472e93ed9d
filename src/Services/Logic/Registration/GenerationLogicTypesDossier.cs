using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration
{
    /// <summary>
    /// The keys of the dossiers and of their rows (access entries, documents, rubrics, journal
    /// entries, folder items): a new row gets its number from seq_dossier, also when the module's
    /// own logic adds it (the owner's access entry, a folder item).
    /// </summary>
    internal class GenerationLogicTypesDossier : IGenerationLogicTypes
    {
        private static readonly Dictionary<Type, string> _supportedTypes = new()
        {
            {typeof(IDossier), nameof(IDossier.IsnDossier)},
            {typeof(IDosAcl), nameof(IDosAcl.IsnDosAcl)},
            {typeof(IDosDoc), nameof(IDosDoc.IsnDosDoc)},
            {typeof(IDosRubric), nameof(IDosRubric.IsnDosRubric)},
            {typeof(IDosJournal), nameof(IDosJournal.IsnDosJournal)},
            {typeof(IDosFolderItem), nameof(IDosFolderItem.IsnFolderItem)},
            {typeof(IDosPrj), nameof(IDosPrj.IsnDosPrj)},
        };

        /// <inheritdoc/>
        public string SeqName { get; } = SeqConstants.SEQ_DOSSIER;

        /// <inheritdoc/>
        public Dictionary<Type, string> SupportedTypes => _supportedTypes;

        /// <inheritdoc/>
        public Dictionary<Type, Func<IKeyedEntity, DataContextHelperService, CancellationToken, Task>> AdditionalActions => null;
    }
}
