/*
 * Builds a deferred query over protocol records (IProt) for one operation code and a set of owner
 * ids, without running it. A single switch on the code picks the shape of the query. Plain codes
 * filter by table id alone. Codes starting with "P" also join project read views keyed on the
 * current user. Many of them union child-table records with matching project-level records. After
 * a query is built, rights verification is switched off on the caller's middleware context, and
 * the query is returned.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Extensions;

public static partial class DataContextHelperServiceExtensions
{
    /// <summary>
    /// The result is an IQueryable, so nothing runs until the caller enumerates it; the caller then
    /// gets the rows that the chosen branch selects. An unknown oper code or an empty id list
    /// throws InvalidOperationException before SetVerifyRights is reached.
    /// </summary>
    public static IQueryable<IProt> GetProt(this DataContextHelperService dbHelper, string oper, IEnumerable<long> ownerRefIsns,
        MiddlewareContextBase baseContext)
    {
        // The user is read before validation because every "P"-prefixed branch filters read views
        // by currentUser.UserId.
        var currentUser = baseContext.GetDeloContext().User;

        // This check runs before any query is composed, so In is never handed an empty key set.
        if (ownerRefIsns.IsNullOrEmpty())
        {
            throw new InvalidOperationException("List of refIsns cannot be empty.");
        }

        var dataContext = dbHelper.DataContext;

        var prots = dataContext.Prots;

        // Matching is ordinal and case-sensitive, so "p" or "pexe" fall through to the default
        // branch and throw.
        switch (oper)
        {
            case "ADR":
            case "RPR":
            case "CST":
            case "RCT":
            case "SPT":
            case "DLV":
            case "DVD":
            case "FTP":
            case "SRP":
            case "LNK":
            case "OTY":
            case "REE":
            case "REG":
            case "RUB":
            case "SCH":
            case "SEC":
            case "SGN":
            case "SRL":
            case "VTS":
            case "A":
            case "B":
            case "C":
            case "G":
            case "I":
            case "M":
            case "Z":
                // The oper code itself is the TableId value, so these codes need no lookup. The
                // current user is not applied here: only table id and RefIsn membership restrict
                // the rows.
                prots = prots.Where(p => p.TableId == oper)
                    .In(ownerRefIsns, key => p => p.RefIsn == key);
                break;
            case "P":
                // Only the listed OperDescribe values are kept. FIL is kept only when SuboperId is
                // not "D", because PFIL returns the "D" FIL records. The join to PrjRcReadViews
                // keeps rows whose RefIsn is a project with a view row for the current user, and
                // it projects back to the prot.
                prots = prots.Where(p => p.TableId == "P" && (p.OperDescribe == "BAS" || p.OperDescribe == "STG" || p.OperDescribe == "SRG" || p.OperDescribe == "REG" || p.OperDescribe == "VSC" || p.OperDescribe == "OTZ" || p.OperDescribe == "PLN" || p.OperDescribe == "DOC" || p.OperDescribe == "FRN" || p.OperDescribe == "LOG" || p.OperDescribe == "RET" || p.OperDescribe == "DOS" || p.OperDescribe == "AUT" || (p.OperDescribe == "FIL" && p.SuboperId != "D")))
                    .In(ownerRefIsns, key => p => p.RefIsn == key)
                    .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), p => p.RefIsn, v => v.IsnPrj, (p, v) => p);
                break;
            case "PEXE":
                // First half: PEX records whose RefIsn is a PrjExecs row of an owner project the
                // user can read. Second half: project-level EXE records with SuboperId "D" on
                // those projects. Union merges both and drops duplicate rows.
                prots = prots.Where(p => p.TableId == "PEX")
                    .Join(dataContext.PrjExecs.In(ownerRefIsns, key => p => p.IsnPrj == key)
                            .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), e => e.IsnPrj, v => v.IsnPrj, (e, v) => e),
                        p => p.RefIsn, e => e.IsnPrjExec, (p, e) => p)
                    .Union(prots.Where(p => p.TableId == "P" && p.OperDescribe == "EXE" && p.SuboperId == "D")
                        .In(ownerRefIsns, key => p => p.RefIsn == key)
                        .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), p => p.RefIsn, v => v.IsnPrj, (p, v) => p));
                break;
            case "PSND":
                // Same two-part shape as PEXE, but the child table is PrjRefSends (linked through
                // IsnRefDoc), paired with project SND "D" records.
                prots = prots.Where(p => p.TableId == "PSN")
                    .Join(dataContext.PrjRefSends.In(ownerRefIsns, key => p => p.IsnRefDoc == key)
                            .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), e => e.IsnRefDoc, v => v.IsnPrj, (e, v) => e),
                        p => p.RefIsn, e => e.IsnPrjRefSend, (p, e) => p)
                    .Union(prots.Where(p => p.TableId == "P" && p.OperDescribe == "SND" && p.SuboperId == "D")
                        .In(ownerRefIsns, key => p => p.RefIsn == key)
                        .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), p => p.RefIsn, v => v.IsnPrj, (p, v) => p));
                break;
            case "PTEM":
                // Same shape with PrjRefRubrics keyed by IsnRefPrj, paired with project TEM "D"
                // records.
                prots = prots.Where(p => p.TableId == "PRB")
                    .Join(dataContext.PrjRefRubrics.In(ownerRefIsns, key => p => p.IsnRefPrj == key)
                            .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), e => e.IsnRefPrj, v => v.IsnPrj, (e, v) => e),
                        p => p.RefIsn, e => e.IsnPrjRefRubric, (p, e) => p)
                    .Union(prots.Where(p => p.TableId == "P" && p.OperDescribe == "TEM" && p.SuboperId == "D")
                        .In(ownerRefIsns, key => p => p.RefIsn == key)
                        .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), p => p.RefIsn, v => v.IsnPrj, (p, v) => p));
                break;
            case "PLNK":
                // Only RefLinks with KindDoc 7 are considered. Their IsnRefDoc must be an owner
                // id, and the user must be able to read that project.
                prots = prots.Where(p => p.TableId == "K")
                    .Join(dataContext.RefLinks.Where(p => p.KindDoc == 7).In(ownerRefIsns, key => p => p.IsnRefDoc == key)
                            .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), e => e.IsnRefDoc, v => v.IsnPrj, (e, v) => e),
                        p => p.RefIsn, e => e.IsnRefLink, (p, e) => p)
                    .Union(prots.Where(p => p.TableId == "P" && p.OperDescribe == "LNK" && p.SuboperId == "D")
                        .In(ownerRefIsns, key => p => p.RefIsn == key)
                        .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), p => p.RefIsn, v => v.IsnPrj, (p, v) => p));
                break;
            case "PARD":
                // This branch has no union, because ARD exists only as a project-level record.
                prots = prots.Where(p => p.TableId == "P" && p.OperDescribe == "ARD")
                    .In(ownerRefIsns, key => p => p.RefIsn == key)
                    .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), p => p.RefIsn, v => v.IsnPrj, (p, v) => p);
                break;
            case "PVIS":
                // PVIS and PSGN share TableId "V" and differ only in the PrjVisaSigns Kind filter:
                // 2 here, 1 in PSGN. Each pairs with project VIS or SGN records respectively.
                prots = prots.Where(p => p.TableId == "V")
                    .Join(dataContext.PrjVisaSigns.Where(p => (int)p.Kind == 2).In(ownerRefIsns, key => p => p.IsnPrj == key)
                            .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), e => e.IsnPrj, v => v.IsnPrj, (e, v) => e),
                        p => p.RefIsn, e => e.IsnPrjVisaSign, (p, e) => p)
                    .Union(prots.Where(p => p.TableId == "P" && p.OperDescribe == "VIS")
                        .In(ownerRefIsns, key => p => p.RefIsn == key)
                        .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), p => p.RefIsn, v => v.IsnPrj, (p, v) => p));
                break;
            case "PSGN":
                prots = prots.Where(p => p.TableId == "V")
                    .Join(dataContext.PrjVisaSigns.Where(p => (int)p.Kind == 1).In(ownerRefIsns, key => p => p.IsnPrj == key)
                            .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), e => e.IsnPrj, v => v.IsnPrj, (e, v) => e),
                        p => p.RefIsn, e => e.IsnPrjVisaSign, (p, e) => p)
                    .Union(prots.Where(p => p.TableId == "P" && p.OperDescribe == "SGN")
                        .In(ownerRefIsns, key => p => p.RefIsn == key)
                        .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), p => p.RefIsn, v => v.IsnPrj, (p, v) => p));
                break;
            case "PVS":
                // There is no Kind filter here, so every visa/sign child row counts. Both VIS and
                // SGN project records are unioned in, giving the combined result of PVIS and PSGN.
                prots = prots.Where(p => p.TableId == "V")
                    .Join(dataContext.PrjVisaSigns.In(ownerRefIsns, key => p => p.IsnPrj == key)
                            .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), e => e.IsnPrj, v => v.IsnPrj, (e, v) => e),
                        p => p.RefIsn, e => e.IsnPrjVisaSign, (p, e) => p)
                    .Union(prots.Where(p => p.TableId == "P" && p.OperDescribe == "VIS")
                        .In(ownerRefIsns, key => p => p.RefIsn == key)
                        .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), p => p.RefIsn, v => v.IsnPrj, (p, v) => p))
                    .Union(prots.Where(p => p.TableId == "P" && p.OperDescribe == "SGN")
                        .In(ownerRefIsns, key => p => p.RefIsn == key)
                        .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), p => p.RefIsn, v => v.IsnPrj, (p, v) => p));
                break;
            case "PFIL":
                // Unlike the other branches, read access for file records comes from
                // RefFilePrjReadViews matched per file (IsnRefFile), not per project. The unioned
                // project FIL "D" records still use PrjRcReadViews.
                prots = prots.Where(p => p.TableId == "F")
                    .Join(dataContext.RefFiles.Where(p => p.KindDoc == 7).In(ownerRefIsns, key => p => p.IsnRefDoc == key)
                            .Join(dataContext.RefFilePrjReadViews.Where(v => v.IsnLclassif == currentUser.UserId), e => e.IsnRefFile, v => v.IsnRefFile, (e, v) => e),
                        p => p.RefIsn, e => e.IsnRefFile, (p, e) => p)
                    .Union(prots.Where(p => p.TableId == "P" && p.OperDescribe == "FIL" && p.SuboperId == "D")
                        .In(ownerRefIsns, key => p => p.RefIsn == key)
                        .Join(dataContext.PrjRcReadViews.Where(v => v.IsnLclassif == currentUser.UserId), p => p.RefIsn, v => v.IsnPrj, (p, v) => p));
                break;
            default:
                // With an unrecognized code such as "X", the message reads "Code X is not
                // recognized as valid prot code.", and the context flag is left unchanged.
                throw new InvalidOperationException(string.Format("Code {0} is not recognized as valid prot code.", oper));
        }

        // This runs only after one of the branches built a query. It changes state on the shared
        // middleware context, so the effect outlasts this call even though the query has not
        // executed yet.
        baseContext.SetVerifyRights(false);

        return prots;
    }
}
