/*
 * Forwards a group of marked documents to a set of departments and reports how many were handled.
 * ForwardRcAsync takes a marked string, or loads it from session storage when it is "Shelved",
 * parses each semicolon-separated entry into a GroupOperationFolderItem, and resolves the target
 * departments from the ClassifIds parameter the same way. For each distinct document it checks
 * rights and appends one forward per department. It then saves inside a new transaction with
 * journal and optional register-mode arguments, and clears the change tracker so the next document
 * starts from an empty context. The count of saved documents feeds
 * GroupOperationResult.PrepareFinalMessage.
 */
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services
{
	/// <summary>
	/// Result of a group operation; ForwardRcAsync sets Success and Marked itself, and sets Message
	/// and Reload through PrepareFinalMessage.
	/// </summary>
	public class GroupOperationResult
	{
		public bool Success { get; set; }
		public bool Reload { get; set; }
		public string Marked { get; set; }
		public string Message { get; set; }
		public string URLtoOpen { get; set; }
		public string FunctiontoCall { get; set; }
		public object FunctionParms { get; set; }

		public string ConfirmMsg { get; set; }

		//задаем итоговое сообщение отчета об обработке. ready - сколько записей обработано
		//если все - то будет выдаваться только reload = true
		public void PrepareFinalMessage(int ready, int all = -1)
		{
			// When all is omitted, the total is the number of non-empty semicolon-separated
			// entries in Marked, so Marked must be set first; "5:1;6:1;" gives 2.
			if (all == -1)
				all = Marked.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Length;
			bool f_all = all == ready;
			// Message is set only when some records were not processed: ready 1 of all 3 reports 2
			// of 3. Reload is set in every case.
			if (!f_all)
			{
				Message = string.Format("Не обработано записей: {0} из {1}", all-ready, all);
			}
			Reload = true;
		}
	}

	/// <summary>
	/// Runs group operations on the injected data context, whose change tracker ForwardRcAsync
	/// clears after each document.
	/// </summary>
	public class GroupOperationService
    {
        private readonly DataContextHelperService _dataContextHelperService;
		private readonly IDataContext _dataContext;

		private readonly IServiceProvider _serviceProvider;

		private readonly ILogger _logger;

        public GroupOperationService(IServiceProvider serviceProvider, DataContextHelperService dataContextHelperService, IDataContext dataContext, ILogger<GroupOperationService> logger)
        {
            _serviceProvider = serviceProvider;
            _dataContextHelperService = dataContextHelperService;
			_dataContext = dataContext;
			_logger = logger;
        }

		/// <summary>
		/// sendCardOnly sets SendCardOnly = 1 on every appended forward. Errors for a single
		/// document are logged and that document is skipped, and Success stays true.
		/// </summary>
		public async Task<GroupOperationResult> ForwardRcAsync(GroupOperationArgs args, MiddlewareContextBase context, bool sendCardOnly = false)
		{
			var marked = args.Marked;
			// "Shelved" means the marks were stored earlier under the grpMarks session key. If
			// none are found, GetMarks returns "notfound", which parses into one item whose IsnDoc
			// is 0.
			if (marked == "Shelved") { marked = await GetMarks(context, "grpMarks"); }


			var list = ParseMarked(marked).ToArray();
			GroupOperationResult result = new() { Success = true, Marked=marked };

			DeloContext deloContext = context.GetDeloContext();
			bool inRegMode = false;
			try
			{
				// The dictionary indexer throws when inRegMode is absent; the catch only logs it
				// and leaves inRegMode false.
				if (args.AddedParms["inRegMode"] == "1") inRegMode = true;
			}
			catch (Exception ex)
			{
				_logger.LogInformation(ex, "Ошибка при вызове GroupOperationService.ForwardRcAsync", Array.Empty<object>());
			}

			// ClassifIds must be present, because this lookup is outside any try block.
			var s_classifIds = args.AddedParms["ClassifIds"];
			if (s_classifIds == "Shelved") { s_classifIds = await GetMarks(context, "fwdMarks"); }


			// GetClassif is lazy, so the departments are looked up again each time the inner loop
			// below enumerates classifIds, once per document.
			IEnumerable<IDepartment> classifIds = GetClassif<IDepartment>(s_classifIds, context.CancellationToken);

			int ready = 0;
			// Entries are reduced to distinct document keys, so a document marked with several
			// folder entries is forwarded once.
			var docIsnIds = list.Select(itm => itm.IsnDoc).Distinct();
			foreach (long isnDoc in docIsnIds)
			{
				try
				{
					IDocRc docRc = await _dataContextHelperService.GetEntityByPrimaryKeyAsync<IDocRc>(isnDoc, context.CancellationToken);
					// A document that is not found is skipped and is not counted as ready.
					if (docRc == null)
					{
						continue;
					}
					var securityService = _dataContextHelperService.DocRcSecurity(docRc);
					var helperService = _dataContextHelperService.DocRcHelper(docRc);

					var canEditReg = await securityService.CanEditRegisterAsync(context.CancellationToken);
					// In regtoday or register mode, a document is skipped unless its registering
					// card's Due equals the current card Due or the user can edit the register.
					if (! ((await _dataContextHelperService.DepartmentCachingService.GetDepartmentAsync(docRc.IsnCardReg, context.CancellationToken)).Dep.Due == deloContext.ViewContext.CurrentCardDue | canEditReg) && (args.VcMode.EqualsInsensitive("regtoday") || inRegMode)) 
						continue;



					// Outside those modes, the ForwardRc right for the current Vc mode is required
					// instead.
					if ( !(await securityService.CanEditVcModeAsync(CardRightDelo.ForwardRc, context.CancellationToken)) && !args.VcMode.EqualsInsensitive("regtoday") && !inRegMode) continue;

					_dataContext.EnsureTracked(docRc);
					foreach (var classifId in classifIds)
					{
						var appendedForward = await helperService.AppendForwardAsync(classifId.Due, context.CancellationToken);
						if (sendCardOnly) appendedForward.SendCardOnly = 1;
					}

					// Each document is saved in its own transaction. The mutation context carries
					// a register save mode only in register mode, and it always carries the
					// journal-by-forward argument.
					await _dataContext.RunNewTransactionAsync(async () =>
					{

						MutationContext mutationContext = MiddlewareHelper.CreateMutationContext(context);
						if (inRegMode)
						{ mutationContext.AddArgument(new CustomArgumentRcSaveMode { rcSaveMode = "registr" }); }

						mutationContext.AddArgument(new CustomArgumentAppendJournalByForward());
						await _dataContext.SaveChangesAsync(_serviceProvider, mutationContext);
					}, context.CancellationToken);

					// The tracker is cleared after a success and in the catch, so one document's
					// pending changes are never saved together with the next one's.
					_dataContext.ChangeTracker.Clear();
					ready++;

				}
				catch (Exception ex)
				{
					_logger.LogWarning(ex, "Ошибка при вызове GroupOperationService.ForwardRcAsync", Array.Empty<object>());
					_dataContext.ChangeTracker.Clear();
				}
			}
			// The total is not passed in, so PrepareFinalMessage counts the entries in
			// result.Marked.
			result.PrepareFinalMessage(ready);
				return result;
		}

		/// <summary>
		/// Reads a value stored in the session under key and returns the literal "notfound" when
		/// nothing is stored.
		/// </summary>
		private async Task<string> GetMarks(MiddlewareContextBase ctx, string key)
		{

			var wapisession = await _dataContextHelperService.GetWapiSessionStoreAsync(key,ctx);
			return wapisession != null ? wapisession.Value : "notfound";
		}

		/// <summary>
		/// Resolves each entry from Pairs by primary key and blocks on each lookup; with no kinds
		/// every entry is used.
		/// </summary>
		private IEnumerable<T> GetClassif<T>(string source, CancellationToken ct, params string[] kinds)
			where T : class, IKeyedEntity
		{
			foreach (string pair in Pairs(source, kinds))
				yield return _dataContextHelperService.GetEntityByPrimaryKeyAsync<T>(pair, ct).Result;
		}

		static IEnumerable<string> Pairs(string source, params string[] kinds)
		{
			// A null source yields nothing. Entries split on comma, semicolon or bar are kept when
			// their part after the colon is one of kinds, so "10:1|11:2" with kind "2" keeps
			// "11:2". The whole entry, kind included, is used as the key.
			string[] list = (source ?? "").Split(new char[3] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var item in list)
				if (kinds.Length == 0 || kinds.Contains(item.Split(':')[1]))
				{
					yield return item;
				}
		}

		private IEnumerable<GroupOperationFolderItem> ParseMarked(string marked)
		{
			// Empty entries from doubled or trailing semicolons are dropped, and each remaining
			// entry becomes one item.
			return marked.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(s => ParseItem(s));
		}
		//разделение строки отметок на отдельные составляющие
		//возвращает GroupOperationFolderItem-итем со всеми составляющими
		private GroupOperationFolderItem ParseItem(string desc)
        {
            GroupOperationFolderItem itm = new GroupOperationFolderItem();

            // An entry such as "100:1,200:525" sets IsnDoc 100 with KindDoc 1 and IsnFolderItem
            // 200 with KindFolderItem 525. A later part of the same kind overwrites an earlier
            // one.
            foreach (string s in desc.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                // Appending ":0:0" guarantees at least two parts, so a bare "42" reads as key 42
                // with kind 0 and matches no case. Values that fail to parse stay 0.
                string[] spl = (s + ":0:0").Split(':', StringSplitOptions.RemoveEmptyEntries);

                int kind = 0;
                long isn = 0;
                long.TryParse(spl[0], out isn);
                int.TryParse(spl[1], out kind);
                switch (kind)
                {
                    case 1: // ДОКУМЕНТ
                    case 2: // ДОКУМЕНТ
                    case 3: // ДОКУМЕНТ
                    case 7: // ДОКУМЕНТ
                        itm.IsnDoc = isn;
                        itm.KindDoc = kind;
                        break;
                    case 525: // ПАПКА
                    case 527: // АРХИВ
                        itm.IsnFolderItem = isn;
                        itm.KindFolderItem = kind;
                        break;
                    case 114: // РЕЗОЛЮЦИЯ
                        itm.IsnResolution = isn;
                        break;
                    case 117: // ОТВЕТ
                        itm.IsnReply = isn;
                        break;
                    case 595: // ВИЗИРОВАНИЕ/ПОДПИСАНИЕ
                        itm.IsnPrjVisaSign = isn;
                        break;
                    case 640: // ИСПОЛНЕНИЕ
                        itm.IsnPrjExec = isn;
                        break;
                }
            }

            return itm;
        }
    }

    public class GroupOperationArgs
    {
        /// <summary>
        /// Holds extra string options; ForwardRcAsync reads inRegMode and ClassifIds from it.
        /// </summary>
        public Dictionary<string, string> AddedParms = new();
        public string DueCard { get; set; }
        public long IsnCabinet { get; set; }
        public int? FolderKind { get; set; }
        public string Marked { get; set; }
        public string VcMode { get; set; }

    }

    /// <summary>
    /// Keys parsed from one marked entry; any key whose kind did not appear in the entry stays 0.
    /// </summary>
    public class GroupOperationFolderItem : IEquatable<GroupOperationFolderItem>
    {
        public long IsnDoc { get; set; }
        public int KindDoc { get; set; }
        public long IsnFolderItem { get; set; }
        public int KindFolderItem { get; set; }
        public long IsnResolution { get; set; }
        public long IsnReply { get; set; }
        public long IsnPrjVisaSign { get; set; }
        public long IsnPrjExec { get; set; }
        #region IEquatable
        public bool Equals(GroupOperationFolderItem other)
		{
			if (!IsnFolderItem.Equals(other.IsnFolderItem)) { return false; }
			if (!IsnDoc.Equals(other.IsnDoc)) { return false; }
			if (!IsnFolderItem.Equals(other.IsnFolderItem)) { return false; }
			if (!IsnFolderItem.Equals(other.IsnFolderItem)) { return false; }
			return true;
		}
		#endregion

		/// <summary>
		/// Writes the doc:kind pair, adding ",folder:kind" only when IsnFolderItem is positive, in
		/// the same form ParseItem reads, for example "100:1,200:525".
		/// </summary>
		internal string ToMarkedString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(IsnDoc).Append(":").Append(KindDoc);
            if (IsnFolderItem > 0)
            {
                stringBuilder.Append(",").Append(IsnFolderItem).Append(":").Append(KindFolderItem);
            }

            return stringBuilder.ToString();
        }
    }
}
