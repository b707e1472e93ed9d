/*
 * An immutable pair of a long Order value and a sequence of types, both set once in the
 * constructor.
 */
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Logic;

public class MutationLogicAspectMapItem
{
    public MutationLogicAspectMapItem(long order, IEnumerable<Type> types)
    {
        Order = order;
        Types = types;
    }

    public long Order { get; }
    
    public IEnumerable<Type> Types { get; }
}
