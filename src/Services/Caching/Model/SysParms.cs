using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  /// <summary>
  /// BaseParms with nothing added; its parameterless constructor leaves the parameter map unset.
  /// </summary>
  public class SysParms : BaseParms
  {
    public SysParms()
    {
    }

    public SysParms(IReadOnlyDictionary<string, IUserParms> paramsByName) : base(paramsByName)
    {
    }
  }
}
