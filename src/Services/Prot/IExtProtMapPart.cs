/*
 * Gives per-type ordering numbers and per-type IExtProtType entries.
 */
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Prot
{
    public interface IExtProtMapPart
    {
        Dictionary<Type, int> ExtProtOrderBy { get; }

        Dictionary<Type, IExtProtType> ExtProtTypes { get; }
    }
}
