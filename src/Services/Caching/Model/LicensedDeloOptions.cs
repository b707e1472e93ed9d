using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.License;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model;

///<summary>Пользователи под лицензированными опциями СЭД</summary>
public class LicensedDeloOptions
{
  /// <summary>
  /// Работа со списком пользователей под лицензиями
  /// </summary>
  public IReadOnlyDictionary<SubSystemBase, int> UsersByOption { get; }

  /// <summary>
  /// Count per licensed subsystem, stored as given.
  /// </summary>
  public LicensedDeloOptions(Dictionary<SubSystemBase, int> usersByOption)
  {
    UsersByOption = usersByOption;
  }
}
