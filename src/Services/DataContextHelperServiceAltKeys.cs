/*
 * Holds a per-type map of string lists, given once through the constructor and exposed by a
 * get-only property.
 */
namespace Briraria.Delo.Platform.Storage.Services;

using System;
using System.Collections.Generic;

public class DataContextHelperServiceAltKeys(Dictionary<Type, List<string>> keys)
{
    public Dictionary<Type, List<string>> Keys { get; } = keys;
}
