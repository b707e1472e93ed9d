/*
 * Returns a string for a template item string and an IPrjRc; no default.
 */
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    public interface IPrjRcFunctionsOverride
    {
        string NumcreationDefaultTemplateItem(string s, IPrjRc prjRc);
    }
}
