/*
 * Builds one deferred query of action-log rows for files, limited to records the current user can
 * read. The one recognised operation code splits the inputs by Kind into three id sets. It then
 * concatenates creation and edit rows derived from the file table with stored log rows for those
 * files. Log rows for project files, and for visas and signatures, are appended only when inputs
 * of the matching Kind exist. Every part is projected into the same ProtView shape so Concat can
 * combine them, and the context's rights-verification flag is cleared after the query is built.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using LinqKit;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    public static partial class DataContextHelperServiceExtensions
    {

        /// <summary>
        /// Returns an unexecuted query. oper selects the query family, inputs supply object ids
        /// with their kinds, and baseContext supplies the current user and receives the rights
        /// flag.
        /// </summary>
        public static IQueryable<IProtView> GetProtView(this DataContextHelperService dbHelper, string oper, IEnumerable<IProtViewInput> inputs, MiddlewareContextBase baseContext)
        {
            // This user id is captured in every read-view filter below, so each branch keeps only
            // rows joined to the current user's entries in those views.
            var currentUser = baseContext.GetDeloContext().User;

            // Empty input is rejected before any query is built.
            if (inputs.IsNullOrEmpty())
            {
                throw new InvalidOperationException("List of inputs cannot be empty.");
            }

            IQueryable<IProtView> source;
            var context = dbHelper.DataContext;

            // Only "PFIL" is handled. Any other code, including null, goes to the throw in the
            // else branch.
            if (oper == "PFIL")
            {
                // Kind 128 feeds fileIds, 7 feeds prjFileIds and 595 feeds prjViewFileIds. A null
                // Kind reads as 0 through GetValueOrDefault, so that input matches no set and is
                // ignored, like any other unlisted Kind. These are deferred enumerations over
                // inputs, evaluated again each time they are used.
                var fileIds = inputs.Where(p => p.Kind.GetValueOrDefault() == 128L).Select(p => p.IsnObj);
                var prjFileIds = inputs.Where(p => p.Kind.GetValueOrDefault() == 7L).Select(p => p.IsnObj);
                var prjViewFileIds = inputs.Where(p => p.Kind.GetValueOrDefault() == 595L).Select(p => p.IsnObj);

                // Three parts are concatenated for readable files whose KindDoc is 7 or 798. The
                // first is a creation row per file with a set InsDate. The second is an edit row
                // when UpdDate is set and differs from InsDate. The third is stored log rows with
                // TableId "F". For example, a file whose UpdDate equals its InsDate yields only
                // the creation row. Derived rows fill log-only members with null strings and zero
                // ids through Convert, matching the stored-row projection's types.
                source = context.RefFiles
                .Where(p => p.KindDoc == 7L
                     || p.KindDoc == 798L)
                .In(fileIds, key => (p => p.IsnRefFile == key && p.InsDate != null))
                .Join(context.RefFilePrjReadViews.Where(v => v.IsnLclassif == currentUser.UserId),
                    p => p.IsnRefFile,
                    v => v.IsnRefFile,
                    (p, v) => p)
                .Select(p => new ProtView
                {
                    TableId = Convert.ToString(null),
                    OperId = Convert.ToString(null),
                    SuboperId = Convert.ToString(null),
                    OperDescribe = Convert.ToString(null),
                    RefIsn = p.IsnRefFile,
                    TimeStamp = p.InsDate,
                    UserIsn = p.InsWho,
                    UserName = Convert.ToString(p.UserIns.SurnamePatron),
                    OperComment = Convert.ToString(null),
                    Description = Convert.ToString(ExtProtMessages.PROT_CREATE_FILE),
                    Note = Convert.ToString(null),
                    IsnProtInfo = Convert.ToInt64(0),
                    IsnChannel = Convert.ToInt64(0)
                })
                .Concat(context.RefFiles
                    .Where(p => (p.KindDoc == 7L
                               || p.KindDoc == 798L)
                                   && p.UpdDate != p.InsDate
                                   && p.UpdDate != null)
                    .In(fileIds, key => (p => p.IsnRefFile == key))
                    .Join(context.RefFilePrjReadViews.Where(v => v.IsnLclassif == currentUser.UserId),
                        p => p.IsnRefFile,
                        v => v.IsnRefFile,
                        (p, v) => p)
                    .Select(p => new ProtView
                    {
                        TableId = Convert.ToString(null),
                        OperId = Convert.ToString(null),
                        SuboperId = Convert.ToString(null),
                        OperDescribe = Convert.ToString(null),
                        RefIsn = p.IsnRefFile,
                        TimeStamp = p.UpdDate,
                        UserIsn = p.UpdWho,
                        UserName = Convert.ToString(p.UserUpd.SurnamePatron),
                        OperComment = Convert.ToString(null),
                        Description = Convert.ToString(ExtProtMessages.PROT_EDIT_FILE),
                        Note = Convert.ToString(null),
                        IsnProtInfo = Convert.ToInt64(0),
                        IsnChannel = Convert.ToInt64(0)
                    })
                )
                .Concat(context.Prots
                    .Where(p => p.TableId == "F")
                    .In(fileIds, key => (p => p.RefIsn == key))
                    .Join(context.RefFiles
                        .Where(p => p.KindDoc == 7L
                             || p.KindDoc == 798L)
                        .Join(context.RefFilePrjReadViews.Where(v => v.IsnLclassif == currentUser.UserId),
                            e => e.IsnRefFile,
                            v => v.IsnRefFile,
                            (e, v) => e),
                        p => p.RefIsn,
                        e => e.IsnRefFile,
                        (p, e) => p)
                    .Select(p => new ProtView
                    {
                        TableId = Convert.ToString(p.TableId),
                        OperId = Convert.ToString(p.OperId),
                        SuboperId = Convert.ToString(p.SuboperId),
                        OperDescribe = Convert.ToString(p.OperDescribe),
                        RefIsn = p.RefIsn,
                        TimeStamp = p.TimeStamp,
                        UserIsn = p.UserIsn,
                        UserName = Convert.ToString(p.UserCl.SurnamePatron),
                        OperComment = Convert.ToString(p.OperComment),
                        Description = Convert.ToString(p.ProtName.Describtion),
                        Note = Convert.ToString(p.ProtName.Note),
                        IsnProtInfo = Convert.ToInt64(p.IsnProtInfo ?? 0),
                        IsnChannel = Convert.ToInt64(p.ProtInfo.IsnChannel ?? 0)
                    })
                    );
                //// ПРОТОКОЛИРОВАНИЕ ДЕЙСТВИЙ С ПРОЕКТАМИ ДОКУМЕНТОВ
                if (prjFileIds.Any())
                {
                    // For Kind 7 ids, stored rows with TableId "P", OperDescribe "FIP" and
                    // SuboperId "D" are appended. RefIsn is matched to IsnPrj in the user's
                    // project read view. Without any Kind 7 input, this part is not added to the
                    // query.
                    source = source
                    .Concat(context.Prots
                        .Where(p => p.TableId == "P"
                            && p.OperDescribe == "FIP"
                            && p.SuboperId == "D")
                        .In(prjFileIds, key => (p => p.RefIsn == key))
                        .Join(context.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId),
                            p => p.RefIsn,
                            v => v.IsnPrj,
                            (p, v) => p)
                        .Select(p => new ProtView
                        {
                            TableId = Convert.ToString(p.TableId),
                            OperId = Convert.ToString(p.OperId),
                            SuboperId = Convert.ToString(p.SuboperId),
                            OperDescribe = Convert.ToString(p.OperDescribe),
                            RefIsn = p.RefIsn,
                            TimeStamp = p.TimeStamp,
                            UserIsn = p.UserIsn,
                            UserName = Convert.ToString(p.UserCl.SurnamePatron),
                            OperComment = Convert.ToString(p.OperComment),
                            Description = Convert.ToString(p.ProtName.Describtion),
                            Note = Convert.ToString(p.ProtName.Note),
                            IsnProtInfo = Convert.ToInt64(p.IsnProtInfo ?? 0),
                            IsnChannel = Convert.ToInt64(p.ProtInfo.IsnChannel ?? 0)
                        })
                    );

                }

                //// ПРОТОКОЛИРОВАНИЕ ДЕЙСТВИЙ ВИЗ И ПОДПИСАНИЙ ПРОЕКТА ФАЙЛА ДОКУМЕНТА 
                if (prjViewFileIds.Any())
                {
                    // For Kind 595 ids, stored rows with TableId "V", SuboperId "D" and
                    // OperDescribe "FIV" or "FIS" are appended. RefIsn is matched to a
                    // PrjVisaSigns id, and the row is kept only when that visa-sign record's
                    // project appears in the user's project read view. A null IsnProtInfo or
                    // IsnChannel becomes 0, as in the other stored-row projections.
                    source = source
                        .Concat(context.Prots
                            .Where(p => p.TableId == "V"
                                && p.SuboperId == "D"
                                && (p.OperDescribe == "FIV"
                                    || p.OperDescribe == "FIS"))
                            .In(prjViewFileIds, key => (p => p.RefIsn == key))
                            .Join(context.PrjVisaSigns
                                    .Join(context.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId),
                                        p => p.IsnPrj,
                                        v => v.IsnPrj,
                                        (p, v) => p),
                                pr => pr.RefIsn,
                                vs => vs.IsnPrjVisaSign,
                                (pr, vs) => pr)
                            .Select(p => new ProtView
                            {
                                TableId = Convert.ToString(p.TableId),
                                OperId = Convert.ToString(p.OperId),
                                SuboperId = Convert.ToString(p.SuboperId),
                                OperDescribe = Convert.ToString(p.OperDescribe),
                                RefIsn = p.RefIsn,
                                TimeStamp = p.TimeStamp,
                                UserIsn = p.UserIsn,
                                UserName = Convert.ToString(p.UserCl.SurnamePatron),
                                OperComment = Convert.ToString(p.OperComment),
                                Description = Convert.ToString(p.ProtName.Describtion),
                                Note = Convert.ToString(p.ProtName.Note),
                                IsnProtInfo = Convert.ToInt64(p.IsnProtInfo ?? 0),
                                IsnChannel = Convert.ToInt64(p.ProtInfo.IsnChannel ?? 0)
                            }
                    ));
                }
            }
            else
            {
                // Reached for every code except "PFIL". A null code shows as empty text in the
                // interpolated message.
                throw new InvalidOperationException($"Code {oper} is not recognized as valid prot code.");
            }

            // Only reached once a query is built, because the other path throws. The read-view
            // joins above already restrict rows to the current user before this flag is set to
            // false.
            baseContext.SetVerifyRights(verifyRights: false);
            // Nothing has run against the database yet. Enumerating the result executes the
            // composed expression, including every appended part.
            return source;
        }
    }
}
