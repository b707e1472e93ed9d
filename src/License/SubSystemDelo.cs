/*
 * Defines a fixed set of subsystems as static fields that Init fills in. Each one gets a right
 * number, a code, a localized name delegate and flags. They are exposed through static properties
 * typed as SubSystemBase, and every property returns null until Init runs. Ten subsystems are
 * personal and have their users counted, and ARMGubernatora alone has no trial.
 */
using Briraria.Delo.Platform.Storage.Model.Localization;

namespace Briraria.Delo.Platform.Storage.License;

public sealed class SubSystemDelo : SubSystemBase
{
    /// <summary>
    /// Only Init writes these fields, and the private constructor keeps instances from being
    /// created anywhere else.
    /// </summary>
    private static SubSystemDelo
        _deloWeb,
        _scan,
        _streamScan,
        _eds,
        _printBarCode,
        _notification,
        _findBarCode,
        _arm,
        _competitive,
        _deloWebSrv,
        _remoutEds,
        _MRCHART,
        _mtg,
        _depRepl,
        _deloEnterprise,
        _medo,
        _medoExt,
        _partialPost,
        _editOrmo,
        _armGubernatora,
        _digitalAssignments;

    /// <summary>
    /// Passes no override or exclude flags, so both keep their base default of false.
    /// </summary>
    private SubSystemDelo(int right, string code, Func<string> name, bool isPersonal = false, bool hasTrial = true)
        : base(right, code, name, isPersonal, hasTrial)
    {
    }

    /// <summary>
    /// Each call builds new instances and replaces the fields. Codes are literal strings that other
    /// code compares, for example "Competitive" decides the trial license type in the statistics.
    /// </summary>
    public static void Init()
    {
        // Names are passed as lambdas rather than strings, so DeloSubSystemNames is read each time
        // Name is accessed, not once here.
        _deloWeb = new(2, "DeloWeb", () => DeloSubSystemNames.DeloWeb, isPersonal: true);
        _scan = new(3, "Scan", () => DeloSubSystemNames.Scan, isPersonal: true);
        _streamScan = new(4, "StreamScan", () => DeloSubSystemNames.StreamScan, isPersonal: true);
        _eds = new(6, "Eds", () => DeloSubSystemNames.Eds, isPersonal: true);
        _printBarCode = new(16, "PrintBarCode", () => DeloSubSystemNames.PrintBarCode, isPersonal: true);
        _notification = new(17, "Notification", () => DeloSubSystemNames.Notification, isPersonal: true);
        _findBarCode = new(18, "FindBarCode", () => DeloSubSystemNames.FindBarCode, isPersonal: true);

        _arm = new(26, "ARM", () => DeloSubSystemNames.ARM, isPersonal: true);
        _competitive = new(28, "Competitive", () => DeloSubSystemNames.Competitive, isPersonal: true);
        // Entries without isPersonal default to non-personal, so their users are not counted and
        // trial statistics show no used count for them.
        _deloWebSrv = new(32, "DeloWebSrv", () => DeloSubSystemNames.DeloWebSrv);
        _remoutEds = new(33, "RemoutEds", () => DeloSubSystemNames.RemoutEds);
        _MRCHART = new(37, "MRCHART", () => DeloSubSystemNames.MRCHART);
        _mtg = new(38, "MTG", () => DeloSubSystemNames.MTG);
        _depRepl = new(39, "DepRepl", () => DeloSubSystemNames.DepRepl);
        _deloEnterprise = new(58, "DeloEnterprise", () => DeloSubSystemNames.DeloEnterprise);
        _medo = new(25, "MEDO", () => DeloSubSystemNames.MEDO);
        _medoExt = new(35, "MEDOEXT", () => DeloSubSystemNames.MEDOEXT);
        _partialPost = new(21, "PartialPost", () => DeloSubSystemNames.PartialPost);
        // EDITORMO is personal even though it sits among non-personal entries, so its user count
        // is reported.
        _editOrmo = new(42, "EDITORMO", () => DeloSubSystemNames.EDITORMO, isPersonal: true);
        // Only subsystem created with hasTrial false, so it never appears in trial statistics.
        _armGubernatora = new(59, "ARMGubernatora", () => DeloSubSystemNames.ARMGubernatora, hasTrial: false);
        _digitalAssignments = new(61, "DigitalAssignments", () => DeloSubSystemNames.DigitalAssignments);
    }

    /// <summary>
    /// Each property returns its field directly, so it is null before Init and points to the new
    /// instance after a later Init call.
    /// </summary>
    public static SubSystemBase DeloWeb => _deloWeb;
    public static SubSystemBase Scan => _scan;
    public static SubSystemBase StreamScan => _streamScan;
    public static SubSystemBase Eds => _eds;
    public static SubSystemBase PrintBarCode => _printBarCode;
    public static SubSystemBase Notification => _notification;
    public static SubSystemBase FindBarCode => _findBarCode;

    public static SubSystemBase ARM => _arm;
    public static SubSystemBase Competitive => _competitive;
    public static SubSystemBase DeloWebSrv => _deloWebSrv;
    public static SubSystemBase RemoutEds => _remoutEds;
    public static SubSystemBase MRCHART => _MRCHART;
    public static SubSystemBase MTG => _mtg;
    public static SubSystemBase DepRepl => _depRepl;
    public static SubSystemBase DeloEnterprise => _deloEnterprise;
    public static SubSystemBase MEDO => _medo;
    public static SubSystemBase MEDOEXT => _medoExt;
    public static SubSystemBase PartialPost => _partialPost;
    public static SubSystemBase EDITORMO => _editOrmo;
    public static SubSystemBase ARMGubernatora => _armGubernatora;
    public static SubSystemBase DigitalAssignments => _digitalAssignments;
}
