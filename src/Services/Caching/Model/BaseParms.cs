/*
 * Holds a read-only map of named user parameters and offers typed reads and writes over it. Reads
 * pass through the virtual GetUserParm, and the typed getters hand the resulting string to
 * UserParmHelper; Get looks in the map directly, so an override of GetUserParm does not change it.
 * Writes all end in the virtual SetValue, which fetches the entry by name, hands it to the data
 * context and then assigns ParmValue. The parameterless constructor leaves ParmsByName unset, so
 * it must be assigned before any read or write.
 */
using System;
using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  public abstract class BaseParms
  {
    protected IReadOnlyDictionary<string, IUserParms> ParmsByName { get; set; }

    public BaseParms()
    {
    }

    public BaseParms(IReadOnlyDictionary<string, IUserParms> parmsByName)
    {
      ParmsByName = parmsByName;
    }

    public IUserParms Get(string parmName)
    {
      // Returns null for an unknown name instead of throwing.
      return ParmsByName.TryGetValue(parmName, out var result) ? result : null;
    }

    public string GetValue(string parmName)
    {
      // Null both when the parameter is missing and when its stored value is null.
      return GetUserParm(parmName)?.ParmValue;
    }

    /// <summary>
    /// Получить пользовательский параметр
    /// </summary>
    /// <param name="parmName">имя параметра</param>
    /// <returns>пользовательский параметр</returns>
    public virtual IUserParms GetUserParm(string parmName)
    {
      return ParmsByName.TryGetValue(parmName, out var result) ? result : null;
    }

    public bool GetValueAsBool(string parmName)
    {
      return UserParmHelper.TryGetValueAsBool(GetValue(parmName));
    }

    public long? GetValueAsNullableLong(string parmName)
    {
      return UserParmHelper.GetValueAsNullableLong(GetValue(parmName), parmName);
    }

    public long GetValueAsLong(string parmName)
    {
      return UserParmHelper.GetValueAsLong(GetValue(parmName), parmName);
    }

    protected virtual void SetValue(IDataContext db, string parmName, string value)
    {
      // The indexer throws KeyNotFoundException for an unknown name, unlike the getters, which
      // return null.
      var parm = ParmsByName[parmName];
      db.EnsureTracked(parm);
      parm.ParmValue = value;
    }

    protected void SetLongValue(IDataContext db, string parmName, long? value)
    {
      // A null value stores null rather than an empty string; 42 is stored as "42".
      string stringValue = null;
      if (value.HasValue)
        stringValue = value.Value.ToString();

      SetValue(db, parmName, stringValue);
    }

    protected void SetStringValue(IDataContext db, string parmName, string value)
    {
      SetValue(db, parmName, value);
    }

    protected void SetBoolValue(IDataContext db, string parmName, bool value)
    {
      // The new value keeps the spelling already stored: old "1" with true gives "1", and old "N"
      // with true gives "Y". A missing or empty old value gives "YES" or "NO", and any other
      // spelling such as "true" throws. A name absent from the map passes the lookup but then
      // fails in SetValue's indexer.
      string oldValue = null;

      if (ParmsByName.TryGetValue(parmName, out var parm))
        oldValue = parm.ParmValue;

      string newValue;

      if (string.IsNullOrEmpty(oldValue))
        newValue = value
          ? "YES"
          : "NO";

      else if (oldValue == "1"
               || oldValue == "0")
        newValue = value
          ? "1"
          : "0";
      else if (oldValue == "YES"
               || oldValue == "NO")
        newValue = value
          ? "YES"
          : "NO";

      else if (oldValue == "Y"
               || oldValue == "N")
        newValue = value
          ? "Y"
          : "N";

      else if (oldValue == "Yes"
               || oldValue == "No")
        newValue = value
          ? "Yes"
          : "No";

      else
        throw new InvalidOperationException($"Приведение строки '{oldValue} ' к типу bool не предусмотрено.");
      SetValue(db, parmName, newValue);
    }

    /// <summary>
    /// Always writes "YES" or "NO", whatever spelling the parameter held before.
    /// </summary>
    protected void SetYesNoValue(IDataContext db, string parmName, bool value)
    {
      var newValue = value
        ? "YES"
        : "NO";
      SetValue(db, parmName, newValue);
    }
  }
}
