namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// Who may reach a file. Each personal mode directly follows its counterpart without the
/// personal part, and the modes after All restrict access.
/// </summary>
public enum FileAccessMode
{
    NotSet = 0,
    All = 1,
    Private = 2,
    Cabinet = 3,
    CabinetAndDocStr = 4,
    SetAccess = 5,
    WorkPersonal = 6,
    ViewDistributionsAndSetAccess = 7,
    ViewDistributionsAndWorkPersonal = 8,
    ReadWriteExecute = 9,
}

/// <summary>
/// Where a file's contents are kept.
/// </summary>
public enum FileContentStorageType
{
    SqlServer,
    Database2,
    FileSystem,
    S3,
    LibraryFile,
}

public enum ResolutionKind
{
    Resolution,
    Item,
    Project,
    Registration,
    Task,
    TempResolution,
}

/// <summary>
/// How an organization's execution term is counted.
/// </summary>
public enum TermExecType
{
    WorkingTerm,
    EndDayBefore,
    EndHoliday,
}

public enum MarkKind
{
    Specimen,
}

public enum ControlState
{
    Undefined,
    Closed,
}

public enum CalendarDateType
{
    NoData,
    WorkingDay,
    Weekend,
}

/// <summary>
/// The unit of a term.
/// </summary>
public enum PeriodType
{
    WorkingDay,
    Day,
    Hour,
}

/// <summary>
/// Where a term starts counting.
/// </summary>
public enum StartTermOn
{
    BeginCurDay,
    BeginNextDay,
    BeginNextWorkingDay,
}

/// <summary>
/// Where a term that ends on a day off is moved.
/// </summary>
public enum FinishTermOn
{
    FinishTermAtCurDay,
    FinishTermAtNextWorkingDay,
    FinishTermAtPrevWorkingDay,
}

/// <summary>
/// The values of a yes/no flag stored as a number.
/// </summary>
public static class NullableBool
{
    public const long False = 0;
    public const long True = 1;
}

/// <summary>
/// How a card is sent.
/// </summary>
public enum SendingType
{
    Unknown = 0,
    ByPost = 1,
    DepToOut = 2,
    DepToDepOut = 3,
    CitToOut = 4,
    NotChosen = 5,
}

/// <summary>
/// The standard folders of a cabinet, kinds 1 to 10; every cabinet holds one of each.
/// </summary>
public enum CabinetFolderKind
{
    Initial = 1,
    Exec = 2,
    OnControl = 3,
    ControlProj = 4,
    PrjControl = 5,
    CabinetFolderEdsSign = 6,
    ViewingByTask = 7,
    Unfoldered = 8,
    MyFolder = 10,
}

/// <summary>
/// Where a record is moved in the order of its classifier.
/// </summary>
public enum WeightChangeDirection
{
    ToBegin,
    ToMiddle,
}

/// <summary>
/// How a registration card's copy enumerator marks the rows it numbers (besides the
/// <see cref="MarkKind"/> modes of the docgroup rules): for forwarding, or for departments copied
/// from a project's or another card's send list, counted per original.
/// </summary>
public enum MarkMode
{
    Forward = 1,
    PrjExecWithNameCounter = 2,
}

/// <summary>
/// The kind of a registration card (DocRc.KindDoc): letters, citizens' appeals, the card's own
/// (signed and executed here) documents.
/// </summary>
public enum DocRcKind
{
    Incoming = 1,
    Outgoing = 2,
    Internal = 3,
}

/// <summary>
/// The kind of the object a link points at (RefLink.KindLinkedDoc): the three card kinds, and
/// projects (7, as the code compares KindLinkedDoc with 7 for projects).
/// </summary>
public enum LinkedDocType
{
    Incoming = 1,
    Outgoing = 2,
    Internal = 3,
    Task = 7,
}

/// <summary>
/// The values of RefCorresp.CorrespKind, a number: the correspondent that sent the letter with its
/// outgoing number (1, as the code looks up a letter's correspondent with kind 1), a covering
/// letter, an addressee.
/// </summary>
public static class CorrespKind
{
    public const long Output = 1;
    public const long Cover = 2;
    public const long To = 3;
}

/// <summary>
/// The codes of LinkCl.LinkType, a text.
/// </summary>
public static class LinkType
{
    /// <summary>
    /// The link between a project and the card registered from it.
    /// </summary>
    public const string Project = "PRJ";

    /// <summary>
    /// The link from a card to the projects associated with it (the code reads a card's links of
    /// this type with LinkDir 1 and KindLinkedDoc 7 as its associated projects).
    /// </summary>
    public const string LT_KIND_LINKS = "KIND_LINKS";
}

/// <summary>
/// The RefFileType codes of project files: 4 for a project's file, 5 for a file of a visa/sign
/// entry, 6 and 10 for their versions (the codes of the relation map in RefFileLogicDescriptorDelo).
/// </summary>
public static class FileKind
{
    public const long File = 4;
    public const long FileShared = 5;
    public const long Version = 6;
    public const long VersionShared = 10;

    /// <summary>
    /// A project's text kept in the text storage (Tolk.FileKind) as RTF.
    /// </summary>
    public const long RTF = 101;

    /// <summary>
    /// A project's text kept in the text storage (Tolk.FileKind) as converted content.
    /// </summary>
    public const long PlainText = 100;
}

/// <summary>
/// The KindDoc codes of the documents a user opens: the registration cards (kinds 1, 2 and 3) and
/// the project (kind 7).
/// </summary>
public static class DocumentKind
{
    public const long RegisteredDocument = 1;
    public const long DrawingDocument = 2;
    public const long VisaDocument = 3;
    public const long ProjectDocument = 7;
}

/// <summary>
/// The kind of a project's visa/sign entry: 1 a signature, 2 a visa. The other names are the same
/// two kinds as the code calls them.
/// </summary>
public enum VisaSignKind
{
    Sign = 1,
    Visa = 2,
    On = Sign,
    Main = Sign,
    Signing = Sign,
    EssentialSign = Sign,
    VisaKindSign = Sign,
    FinalInclude = Sign,
    Off = Visa,
    Viser = Visa,
    ToSign = Visa,
    Pass = Visa,
    FinalPost = Visa,
}

/// <summary>
/// How a signature entry was signed. None is what a visa holds; SignType (SignTypeUnknown) is the
/// value a new signature starts with until it is signed. Simple is Signed as the registration's
/// check of the signatures names it (BasePrjDocMutationLogic.CheckPrjSignsAsync).
/// </summary>
public enum VisaSignSignType
{
    None = 0,
    SignTypeUnknown = 1,
    SignType = SignTypeUnknown,
    Signed = 2,
    Simple = Signed,
    Personal = 4,
}

/// <summary>
/// The codes of BufFolder.KindFolder, a number: the two kinds of buffer folder whose messages a
/// user may read (BufFolderSecurityService).
/// </summary>
public static class BufFolderKind
{
    public const long Bkfi = 1;
    public const long BkfiP = 2;
}

/// <summary>
/// The format of a citizen's postal address; a new citizen without one gets MKRF.
/// </summary>
public enum PassportType
{
    MKRF,
}

/// <summary>
/// How the card of a project is registered: by hand, automatically (Manual is the same: the projects
/// that BasePrjMutationLogic.PrjAutoReg registers after their signing), or by the series of the
/// nomenclature.
/// </summary>
public enum AutoRegType
{
    Hand = 1,
    Manual = Auto,
    Auto = 2,
    NomenklSeries = 3,
}

/// <summary>
/// The kind of a journal row (Journal.RecType). The order matters: the code compares kinds with
/// "&lt;", the dispatch kinds coming before the notifications and the added rows.
/// </summary>
public enum JournalRecType
{
    SendJrn = 1,
    Interior = 2,
    Registration = 3,
    DocumentDestruction = 4,
    CorrespNotify = 5,
    Added = 6,
    /// <summary>
    /// A row put aside in the basket (not yet a dispatch): it does not count as the department's
    /// journal row.
    /// </summary>
    Temp = 7,
}

/// <summary>
/// The kind of classifier that owns a tag (ClassifItemTag.KindOwner): the numbers are the
/// classifier ids of the tag classifier (ClassifTagCl.ClassifId), each checked against its own
/// technical right there: 104 departments, 106 organizations, 107 rubrics, 109 citizens.
/// </summary>
public enum ClassifKindsEnum
{
    Org = 104,
    OrgCorresp = 106,
    Rubricator = 107,
    Citizens = 109,
}

/// <summary>
/// The kind of a shared user list (UserLists.ListKind): a simple one is read by all from the one
/// list; one with copies is handed out as a copy of its own to each user (child lists whose
/// RefIsnList names it). Null reads as simple.
/// </summary>
public enum UserListKind
{
    Simple = 0,
    WithCopies = 1,
}

/// <summary>
/// The kind of a user audit event (UserAudit.EventKind), which its logic validates as an enum.
/// Nothing in the tree names the kinds: this one, an event about the user record, and its number
/// are the project's own.
/// </summary>
public enum UserAuditEventKind
{
    UserRecord = 1,
}

/// <summary>
/// The kind of the objects a user folder (Ufolder.FolderKind) holds: registration cards, projects
/// or resolutions; a link put into a folder must be of its kind.
/// </summary>
public enum UserFolderKind
{
    DocRcKind = 1,
    PrjRcKind = 2,
    ResolutionKind = 3,
}

/// <summary>
/// The kind of a notification operation (NtfyOperation.Kind), which decides the checks of its
/// subscriptions: one subscription per operation for incoming consideration, one per operation,
/// periodicity, role and control state for outbox control.
/// </summary>
public enum NtfyOperationKind
{
    IncomingConsideration = 1,
    OutboxControl = 2,
}

/// <summary>
/// The kind of a user record (USER_CL.USERTYPE): a plain user has no database login of its own
/// (OracleId stays empty); a user of any other kind signs in under its OracleId.
/// </summary>
public enum UserType
{
    User = 0,
    Login = 1,
}

/// <summary>
/// The state of a user's password (USER_CL.IS_PASSWORD): none set, set, or expired (to be changed
/// by the user at the next sign-in).
/// </summary>
public enum PasswordType
{
    Null = 0,
    WithPassword = 1,
    ExpiredPassword = 2,
}

/// <summary>
/// The step of a repeated resolution's calendar (RepeatRes.IntervalType): the resolution is
/// issued again every day, week, month or year.
/// </summary>
public enum RepeatResIntervalType
{
    Day,
    Week,
    Month,
    Year,
}

/// <summary>
/// A yes/no flag stored as a number (IsNode, Deleted... of the classifiers): 0 no, 1 yes.
/// </summary>
public enum BoolType
{
    False = 0,
    True = 1,
}

/// <summary>
/// The values of Journal.OrigFlag, a number: what instance of the card a journal row gives. As
/// with a send row's FlagOriginal, 1 is a numbered exemplar (its number among the card's originals
/// in OriginalNum when the card lists its specimens) and 0 a copy of an original (the original's
/// number in OriginalNum).
/// </summary>
public enum OrigFlagType : long
{
    AnnotatedCopy = 0,
    ExemplarCopy = 1,
}

/// <summary>
/// A yes/no flag of a project's visa or signature stored as a number (WaitFlag: the row waits for
/// the approval of the whole project): 0 off, 1 on.
/// </summary>
public static class OnOffEnum
{
    public const long Off = 0;
    public const long On = 1;
}

/// <summary>
/// Whether a visa or signature row puts the project into the person's reserve folder
/// (ReserveFolderFlag): 0 off, 1 on.
/// </summary>
public static class MsRvFolderFlagEnum
{
    public const long Off = 0;
    public const long On = 1;
}

/// <summary>
/// Whether files may be added or changed (a visa's AllowFileChange, a project's ApplyExecEds):
/// 0 not active, 1 active.
/// </summary>
public static class AllowToAddFileEnum
{
    public const long ZNotactive = 0;
    public const long ZActive = 1;
}

/// <summary>
/// The status of one item of an operation's result protocol.
/// </summary>
public enum ResultStatusCategory
{
    Success = 0,
    Warning = 1,
    Error = 2,
}

/// <summary>
/// How often a report claim (ReportClaim.Frequency) runs: once, or again and again on a schedule
/// (a recurring claim waits for its next run).
/// </summary>
public enum ReportClaimFrequency
{
    Once = 0,
    Daily = 1,
    Weekly = 2,
    Monthly = 3,
}

/// <summary>
/// Where the report worker stands with a claim (ReportClaim.ReportStatus): waiting for its run,
/// being built, done, or failed.
/// </summary>
public enum ReportClaimWorkStatus
{
    Waiting = 0,
    InProgress = 1,
    Done = 2,
    Failed = 3,
}

/// <summary>
/// The status of a process task (IsnTaskStatus): 1 in work (a competitive task not taken yet),
/// 2 taken by its executor, 3 completed, 4 completed automatically when the parent task closes,
/// 5 cancelled.
/// </summary>
public enum TaskStatusCode : long
{
    InWork = 1,
    Take = 2,
    Complete = 3,
    AutoCompletion = 4,
    Cancel = 5,
}

/// <summary>
/// The kind of object that a process task belongs to (KindObj): 7 a project.
/// </summary>
public enum ProcessKind : long
{
    PrjTask = 7,
}

/// <summary>
/// How a prepare task grants one right of the project's executor row: not at all, or granted.
/// The values are ordered: a child task may not grant more than its parent.
/// </summary>
public enum PrepTaskRightAssignType : long
{
    None = 0,
    Assign = 1,
}

/// <summary>
/// The kind of change a project draft's save makes (PrjRc.BusinessVersion): None until it is
/// worked out, New for a new current draft of the batch, Version for a version that only keeps a
/// text, Cls for a draft worked in the classic way, Bp for one driven by a business process.
/// </summary>
public enum PrjRcBusinessVersion
{
    None = 0,
    New = 1,
    Version = 2,
    Cls = 3,
    Bp = 4,
}

/// <summary>
/// PrjRc.CurrentFlag: whether the draft is the current version of its batch.
/// </summary>
public enum CurrentFlag
{
    No = 0,
    Yes = 1,
}

/// <summary>
/// PrjExec.IsMain: whether the executor is a main one.
/// </summary>
public enum IsMain
{
    No = 0,
    Yes = 1,
}

/// <summary>
/// The module a document group belongs to: registration cards or projects.
/// </summary>
public enum Module
{
    Doc,
    Prj,
}

/// <summary>
/// The values of DocgroupCl.RcType, the kind of card a group registers (DocRcKind as a number).
/// Outgoing, the group of projects, registers the organization's own documents (kind 3, Internal):
/// the only kind whose cards take the signers and executors that a registration copies from the
/// project.
/// </summary>
public static class DocgroupRcType
{
    public const long Outgoing = (long)DocRcKind.Internal;
}
