using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using System.Threading.Tasks;

using static Briraria.Delo.Platform.Storage.Extensions.DocDefaultValuesExtensions;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// Поведение DocRcFunctions в делопроизводстве
    /// </summary>
    public class DocRcFunctionsOverrideDelo : IDocRcFunctionsOverride
    {
        private readonly DataContextHelperService _dataContextHelper;

        public DocRcFunctionsOverrideDelo(DataContextHelperService dataContextHelper)
        {
            _dataContextHelper = dataContextHelper;
        }
        public virtual async Task CheckAccessModeChangedAsync(IDocRc docRc, IMiddlewareContext context)
        {
            await Task.CompletedTask;
        }

        public virtual void SetSpecimenAndEDocumentBuilder(IDocRc docRc, IDocRc linkedDocRc, Docgroup docgroup)
        {
            // EDocument is copied from the document group class first, because the specimen
            // default below depends on it.
            docRc.EDocument = docgroup.DocgroupCl.EDocument;

            // +SRVSRBDEV-8293 Не присваивать значение по умолчанию в случае локального делопроизводства.
            if (docRc.EDocument != 1)
            {
                // When EDocument is 1 the specimen is left untouched; otherwise the group default
                // is used, or "1" if that default is empty.
                docRc.Specimen = string.IsNullOrEmpty(docgroup.DocDefaultValues.Specimen()) ? "1" : docgroup.DocDefaultValues.Specimen();
            }
            // -SRVSRBDEV-8293
        }

        /// <summary>
        /// Логика заполнения журнала корреспонденции
        /// </summary>
        public virtual async Task AppendJournalsBuilderAsync(IDocRc docRc, IDocRc linkedDocRc, BuildDocRcArgs regParams, IMiddlewareContext context)
        {
            // Copies journal entries from the linked card into this card as registration entries
            // for the same adresat department.
            var deloContext = context.GetDeloContext();
            var docRcHelperService = _dataContextHelper.DocRcHelper(docRc);
            
            //Для журналов в базе регистрации проставляем подразделение регистрации и в текущую карточку делаем журнал с последнего кода подразделения
            foreach (var linkedDocRcJournal in linkedDocRc.Journals)
            {
                // #SRVSRBDEV-28453 Нельзя экземпляры карточки на исполнение передавать из корзины в журнал рассылки
                if (linkedDocRcJournal.RecType != JournalRecType.SendJrn
                    && linkedDocRcJournal.RecType != JournalRecType.Temp
                    && linkedDocRcJournal.DueCorresp == deloContext.ViewContext.CurrentCardDue
                    && !(regParams.TakeDeleted == 0 && linkedDocRcJournal.AdresatDepartment.Deleted == 1))
                {
                    // Entries of send or temp type, entries for another current card, and deleted
                    // departments when TakeDeleted is 0 are not copied.
                    await docRcHelperService.AppendJournalAsync<IDepartment>(
                        recType: JournalRecType.Registration, linkedDocRcJournal.AdresatDepartment, null, null, false, context.CancellationToken);
                }
            }
        }

        /// <summary>
        /// Логика автоматического формирования номера на основе поставленного шаблона
        /// </summary>
        /// <param name="s">номер до формирования</param>
        /// <remarks>
        /// Применяется в операциях DocRcBeforeMethod и DocRcAfterMethod
        /// (при вызове DocRcBeforeMethod для поля Номер null!!!)
        /// </remarks>
        public virtual string NumcreationDefaultTemplateItem(string s, IDocRc docRc)
        {
            // Ничего не делаем. В делопроизводстве ставим номер вручную
            return s;
        }

        /// <inheritdoc />
        public virtual async Task<bool> CanMarkSendAsync(IDocRc docRc, IMiddlewareContext context)
        {
            var security = _dataContextHelper.DocRcSecurity(docRc);

            // Можно отметить документ об отправке вышестоящей организации в любом режиме
            return security.CanMarkSend();
        }
    }
}
