/*
 * Base for licensable subsystems. It carries a code, a name resolved through a delegate, and
 * per-user and trial flags, while the right number and the override and exclude flags go to
 * RightBase.
 */
using Briraria.Delo.Platform.Storage.Helpers.Rights;

namespace Briraria.Delo.Platform.Storage.License;

public abstract class SubSystemBase : RightBase<SubSystemBase>
{
    private readonly Func<string> _name;

    public static SubSystemBase GetInstance(int right)
    {
        return GetInstance(typeof(SubSystemBase), right);
    }

    public string Code { get; }

    /// <summary>
    /// The delegate runs on every read, so the name is whatever it returns at that moment.
    /// </summary>
    public string Name => _name();

    public bool IsPersonal { get; }

    public bool HasTrial { get; }

    protected SubSystemBase(int right, string code, Func<string> name, bool isPersonal = false, bool hasTrial = true, bool isOverride = false, bool isExclude = false) 
        : base(right, isOverride, isExclude)
    {
        Code = code;
        IsPersonal = isPersonal;
        HasTrial = hasTrial;
        _name = name;
    }
}
