/*
 * Extension methods that answer permission questions for a User. Plain right, tech-mode, licence
 * and stream-scan checks forward to the user's UserCl object. Card, docgroup, department and
 * cabinet checks read the user's preloaded dictionaries and lists. Where several entries could
 * apply, they choose the entry whose Due is the longest prefix of the requested Due. CanTechAsync
 * is the only method that goes to the database. The Obsolete overloads turn the old enum into its
 * *Base instance through GetInstance (or call UserCl directly) and then reach the same logic.
 */
namespace Briraria.Delo.Platform.Storage.Extensions
{
    using Briraria.Delo.Platform.Storage.Helpers.Rights;
    using Briraria.Delo.Platform.Storage.License;
    using Briraria.Delo.Platform.Storage.Model;
    using Briraria.Delo.Platform.Storage.Services.Caching.Model;
    using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;
    using Briraria.Platform.Storage.Middleware;

    using Microsoft.Data.SqlClient;
    using Microsoft.EntityFrameworkCore;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public static class UserExtensions
    {
        #region Распорядительные права

        /// <summary>
        /// The old and new overloads give the same answer; both resolve the flag through UserCl.
        /// </summary>
        [Obsolete("Используйте метод с AbsoluteRightBase")]
        public static char GetDeloRightFlag(this User user, AbsoluteRight right)
            => user.UserCl.GetDeloRightFlag(right);
        public static char GetDeloRightFlag(this User user, AbsoluteRightBase right)
            => user.UserCl.GetDeloRightFlag(right);

        [Obsolete("Используйте метод с AbsoluteRightBase")]
        public static bool HasDeloRight(this User user, AbsoluteRight right)
          => user.UserCl.HasDeloRight(right);

        public static bool HasDeloRight(this User user, AbsoluteRightBase right)
            => user.UserCl.HasDeloRight(right);

        /// <param name="right">
        ///     'недоступно конфигурационно = 1,'
        ///     'просмотр всех документов = 2'
        ///     'изменение карточек документов из своего подразделения = 3'
        ///     'изменение карточек документов из всех подразделений = 4'
        ///     'управление потоками (работа) = 5'
        ///     'выдача документа на исполнение сотруднику = 6'
        ///     'изменение любой резолюции = 7 (из списка распорядительных прав)'
        ///     'осуществлять сквозную регистрацию писем = 8'
        ///     'печать учетных форм = 9'
        ///     'регистрация документов от имени любого подразделения = 10'
        ///     'резолюции на бланках = 11'
        /// </param>
        internal static bool HasDeloRight(this User user, int right)
            => user.UserCl.HasDeloRight(right);

        #endregion

        #region Техрежимы

        [Obsolete("Используйте TechRightBase")]
        public static char GetTechRightFlag(this User user, TechRight right)
            => user.UserCl.GetTechRightFlag(right);
        public static char GetTechRightFlag(this User user, TechRightBase right)
            => user.UserCl.GetTechRightFlag(right);

        [Obsolete("Используйте TechRightBase")]
        public static bool HasTechRight(this User user, TechRight right)
            => user.UserCl.HasTechRight(right);

        public static bool HasTechRight(this User user, TechRightBase right)
            => user.UserCl.HasTechRight(right);

        /// <summary>
        /// Попали ли все подразделения и группы документов в права
        /// </summary>
        [Obsolete("Используйте TechRightBase")]
        public static bool HasTechRightForAll(this User user, TechRight techRigh)
            => user.HasTechRightForAll(TechRightBase.GetInstance((int)techRigh));

        /// <summary>
        /// Returns true only when the user holds the tech right and, for the six scoped rights
        /// below, no stored restriction entry denies it. TechRightDelo.Users is rejected with
        /// InvalidOperationException instead of being answered.
        /// </summary>
        public static bool HasTechRightForAll(this User user, TechRightBase techRigh)
        {
            if (techRigh == TechRightDelo.Users)
                throw new InvalidOperationException("HasTechRightForAll cannot use for TechRight.Users");
            if (!user.HasTechRight(techRigh))
                return false;
            if (techRigh == TechRightDelo.Rubrics ||
                techRigh == TechRightDelo.Docgroups ||
                techRigh == TechRightDelo.Departments ||
                techRigh == TechRightDelo.DeloNomenkl ||
                techRigh == TechRightDelo.Cabinets ||
                techRigh == TechRightDelo.ProcPeredachiDocs)
            {
                // Having no entries for this function number means the right is not narrowed, so
                // it covers everything.
                if (!user.UserTechByFuncNum.TryGetValue((long)techRigh, out var userTechs))
                    return true;

                // Every entry must have Allowed == 1. For example, entries with Allowed 1, 1 and 0
                // give false.
                return !userTechs.Any(ut => ut.Allowed != 1);
            }
            else
            {
                // Other tech rights have no per-entry scope here, so holding the right is enough.
                return true;
            }
        }

        #endregion

        #region Права по карточкам и GroupCard

        [Obsolete("Используйте CardRightBase")]
        public static char GetCardRightFlag(this User user, CardRight right, string dueCard)
            => user.GetCardRightFlag(CardRightBase.GetInstance((int)right), dueCard);

        /// <summary>
        /// Funclist is a flag string indexed from 1 by the right's number. With right 3 and
        /// Funclist "1 2", index 2 gives '2'. A blank flag, a missing card, an empty list or a list
        /// shorter than the right number all give '0'.
        /// </summary>
        public static char GetCardRightFlag(this User user, CardRightBase right, string dueCard)
        {
            if (!user.UserCardsByDue.TryGetValue(dueCard, out var userCard))
                return '0';

            if (string.IsNullOrEmpty(userCard.Funclist))
                return '0';

            if (userCard.Funclist.Length < (int)right)
                return '0';

            var flag = userCard.Funclist[(int)right - 1];
            return flag == ' ' ? '0' : flag;
        }

        [Obsolete("Используйте CardRightBase")]
        public static char GetCardRightFlag(this User user, CardRight right, string dueCard, string dueDocgroup)
            => user.GetCardRightFlag(CardRightBase.GetInstance((int)right), dueCard, dueDocgroup);

        /// <summary>
        /// The plain card flag is kept only if the most specific docgroup entry for this function
        /// still allows it. For example, with entries "0.1." (Allowed 1) and "0.1.5." (Allowed 0),
        /// dueDocgroup "0.1.5.7." matches "0.1.5." and is denied.
        /// </summary>
        public static char GetCardRightFlag(this User user, CardRightBase right, string dueCard, string dueDocgroup)
        {
            var resultFlag = user.GetCardRightFlag(right, dueCard);
            if (resultFlag != '0')
            {
                // The card is looked up again because the flag method above returns only the
                // character, not the card's docgroup entries.
                if (!user.UserCardsByDue.TryGetValue(dueCard, out var userCard))
                    return '0';

                var ucdg = userCard.UserCardDocgroups.Where(ucdg => ucdg.FuncNum == (long)right && dueDocgroup.StartsWith(ucdg.Due))
                    .OrderByDescending(ucdg => ucdg.Due.Length)
                    .FirstOrDefault();
                // Having no matching docgroup entry denies the right, just as an explicit Allowed
                // of 0 does.
                if (ucdg is null || ucdg.Allowed == 0)
                    resultFlag = '0';
            }

            return resultFlag;
        }

        [Obsolete("Используйте CardRightBase")]
        public static bool HasCardRight(this User user, CardRight right, string dueCard)
            => user.GetCardRightFlag(right, dueCard) != '0';

        public static bool HasCardRight(this User user, CardRightBase right, string dueCard)
            => user.GetCardRightFlag(right, dueCard) != '0';

        /// <summary>
        /// The card right for a document group: the card flag narrowed by the card's docgroup
        /// entries, any non-zero flag granting it.
        /// </summary>
        public static bool HasCardRight(this User user, CardRightBase right, string dueCard, string dueDocgroup)
            => user.GetCardRightFlag(right, dueCard, dueDocgroup) != '0';

        [Obsolete("Используйте CardRightBase")]
        public static bool HasCardRight(this User user, CardRight right, string dueCard, string dueDocgroup, string dueCardReg)
            => user.HasCardRight(CardRightBase.GetInstance((int)right), dueCard, dueDocgroup, dueCardReg);

        /// <summary>
        /// Flag '2' grants the right only when the card is the registering card dueCardReg. Any
        /// other non-zero flag grants it whatever dueCardReg is.
        /// </summary>
        public static bool HasCardRight(this User user, CardRightBase right, string dueCard, string dueDocgroup, string dueCardReg)
        {
            var flag = user.GetCardRightFlag(right, dueCard, dueDocgroup);
            if (flag == '0')
                return false;

            if (flag == '2' && dueCard != dueCardReg)
                return false;

            return true;
        }

        #endregion

        #region Лицензии

        [Obsolete("Используйте SubSystemBase")]
        public static bool HasOption(this User user, DeloOption option)
          => user.UserCl.HasOption(option);
        public static bool HasOption(this User user, SubSystemBase option)
          => user.UserCl.HasOption(option);

        #endregion

        /// <summary>
        /// Проверяет, имеет ли пользователь право на чтение всех документов в списке. Выполняется через запрос к БД
        /// </summary>
        /// <param name="user">Пользователь</param>
        /// <param name="sources">Проверяемые документы</param>
        /// <param name="baseContext">Базовый контекст для проверки статуса</param>
        /// <returns>Возвращает результат проверки прав на чтение документов. Key - проверяемый документ, Value = результат проверки</returns>
        public static async Task<IDictionary<IWapiSession, IWapiSessionAcl>> CanTechAsync(this User user, IEnumerable<IWapiSession> sources, MiddlewareContextBase baseContext)
        {
            // All Uisn values go to SQL as one table-valued parameter @Data. DELO_DOCUM_CAN_TECH
            // is evaluated per row with the user's Due, sent as DBNull when Due is null.
            var db = baseContext.DataContext.GetObjectContext();

            var canTechList = await db.SqlQueryRaw<(long? id, int canTech)>(@"
        SELECT T.ID, [PUBLIC].[DELO_DOCUM_CAN_TECH](T.ID, @Due) AS CanTech FROM @Data AS T",
                new SqlParameter("@Due", (object)user.UserCl.Due ?? DBNull.Value),
                KeyRecord<long>.CreateParameter(
                    sources.Select(p => p), 
                    i => new KeyRecord<long>(i.Uisn))
                        ).ToListAsync();
            // Sources are made distinct first, since ToDictionary throws on a repeated key. Each
            // remaining source takes the canTech of the row with its Uisn. First throws
            // InvalidOperationException if the query returned no such row.
            System.Collections.Concurrent.ConcurrentDictionary<IWapiSession, IWapiSessionAcl> result = new(
                sources.Distinct().ToDictionary(p => p,
                    w => (IWapiSessionAcl)new WapiSessionAcl()
                    {
                        CanTech = canTechList.First(p => p.id == w.Uisn).canTech
                    }));

            return result;
        }

        /// <summary>
        /// Level 0 is open to everyone. Any other level must be a key in UserSecurs.
        /// </summary>
        public static bool HasSecurAccess(this User user, long securlevel)
          => securlevel == 0 || user.UserSecurs.ContainsKey(securlevel);

        /// <summary>
        /// Picks the access entry with the longest Due that prefixes dueDocgroup. With no matching
        /// entry the answer is false, and a match grants access only when Allowed is exactly 1.
        /// </summary>
        public static bool HasDocgroupAccess(this User user, string dueDocgroup)
        {
            var udg = user.UserDocgroupAccesses.Where(udg => dueDocgroup.StartsWith(udg.Due))
                .OrderByDescending(udg => udg.Due.Length)
                .FirstOrDefault();

            if (udg is not null)
            {
                return udg.Allowed == 1;
            }

            return false;
        }

        #region Права на потоковое сканирование

        [Obsolete("Используйте StreamScanRightBase")]
        public static char GetStreamScanRightFlag(this User user, StreamScanRight right)
            => user.UserCl.GetStreamScanRightFlag(right);

        /// <summary>
        /// Stream-scan flags and checks are resolved by UserCl like the other plain rights.
        /// </summary>
        public static char GetStreamScanRightFlag(this User user, StreamScanRightBase right)
            => user.UserCl.GetStreamScanRightFlag(right);

        [Obsolete("Используйте StreamScanRightBase")]
        public static bool HasStreamScanRight(this User user, StreamScanRight right)
          => user.UserCl.HasStreamScanRight(right);

        public static bool HasStreamScanRight(this User user, StreamScanRightBase right)
          => user.UserCl.HasStreamScanRight(right);

        #endregion

        #region Права на кабинеты

        [Obsolete("Используйте метод с AbsoluteRightBase")]
        public static bool HasDeloRightForDocgroup(this User user, AbsoluteRight right, string due)
            => user.HasDeloRightForDocgroup(AbsoluteRightBase.GetInstance((int)right), due);

        /// <summary>
        /// Requires the right itself, then a docgroup entry for that function number that covers
        /// due. Unlike HasTechRightForAll, having no entries means false here, not unrestricted.
        /// </summary>
        public static bool HasDeloRightForDocgroup(this User user, AbsoluteRightBase right, string due)
        {
            if (!user.HasDeloRight(right))
                return false;

            // Due is validated only after the right check, so a user without the right gets false
            // even for an empty due.
            if (string.IsNullOrWhiteSpace(due))
                throw new ArgumentNullException("Параметр due не задан.");

            if (!user.UserRightDocgroupsByFuncNum.TryGetValue((long)right, out var urd))
                return false;

            // The most specific prefix match wins. For example, with "0." allowed and "0.3."
            // denied, due "0.3.1." is refused.
            IUserRightDocgroup udg = urd.Where(p => due.StartsWith(p.Due))
                .OrderByDescending(p => p.Due.Length)
                .FirstOrDefault();
            if (udg is null || udg.Allowed == 0)
                return false;

            return true;
        }

        #endregion

        /// <summary>
        /// Unlimited sending needs the SendRegistry right plus either no department entries or only
        /// entries that are allowed and rooted at "0.".
        /// </summary>
        public static bool HasSendRegistryUnlimit(this User user)
        {
            if (!user.HasDeloRight(AbsoluteRightDelo.SendRegistry))
                return false;

            if (!user.UserDepsByFuncNum.TryGetValue((long)AbsoluteRightDelo.SendRegistry, out var uds))
                return true;

            // For example, a single entry "0." with Allowed 1 gives true, while any entry for
            // "0.2." gives false even if it is allowed.
            return !uds.Any(p => p.Allowed != 1 || p.Due != "0.");
        }
    }
}
