/*
 * Exposes read-only views of three caller-built dictionaries over IBrirariaObject entries. Nothing
 * here checks that the three maps hold the same entries, so keeping them consistent is up to
 * whoever builds them.
 */
using System;
using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  /// <summary>
  /// Lookup of the same IBrirariaObject entries by id, by object name and by CLR type.
  /// </summary>
  public class BrirariaObject
  {
    public IReadOnlyDictionary<long, IBrirariaObject> BrirariaObjectsById { get; private set; }

    public IReadOnlyDictionary<string, IBrirariaObject> BrirariaObjectsByObjectName { get; private set; }

    public IReadOnlyDictionary<Type, IBrirariaObject> BrirariaObjectsByType { get; private set; }

    public BrirariaObject(Dictionary<long, IBrirariaObject> brirariaObjectsById,
      Dictionary<string, IBrirariaObject> brirariaObjectsByObjectName,
      Dictionary<Type, IBrirariaObject> brirariaObjectsByType)
    {
      // Only references are stored, so later changes the caller makes through its Dictionary
      // objects show through these properties.
      BrirariaObjectsById = brirariaObjectsById;
      BrirariaObjectsByObjectName = brirariaObjectsByObjectName;
      BrirariaObjectsByType = brirariaObjectsByType;
    }
  }
}
