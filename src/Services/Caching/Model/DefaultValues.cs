/*
 * Base class for string defaults keyed by id. Long and bool readings are delegated to
 * UserParmHelper.
 */
using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Helpers;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  public abstract class DefaultValues
  {
    private readonly IReadOnlyDictionary<string, string> _defaultValuesById;

    public DefaultValues(Dictionary<string, string> defaultValuesById)
    {
      _defaultValuesById = defaultValuesById;
    }
    
    public string GetValue(string defaultId)
    {
      // An unknown id gives null, just as a present id with a null value does, and the typed
      // getters pass that null on unchanged.
      if (!_defaultValuesById.TryGetValue(defaultId, out var value))
        return null;

      return value;
    }
    
    public long? GetValueAsNullableLong(string defaultId)
    {
      return UserParmHelper.GetValueAsNullableLong(GetValue(defaultId), defaultId);
    }

    public bool GetValueAsBool(string defaultId)
    {
      return UserParmHelper.TryGetValueAsBool(GetValue(defaultId));
    }
  }
}
