/*
 * Holds cached descriptors indexed by id and by owner, and filters an owner's descriptors down to
 * those linked to a given document group. GetARDescriptByOwner turns the type argument into an
 * owner key through ArValueHelperService.Owners and then matches descriptor ids against the
 * group's rubric links.
 */
using System.Collections.Generic;
using System.Linq;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model;

public class ArDescript
{
    public IReadOnlyDictionary<long, IArDescript> ArDescriptsById { get; private set; }
    
    public IReadOnlyDictionary<string, IReadOnlyList<IArDescript>> ArDescriptsByOwner { get; private set; }

    public ArDescript(IReadOnlyDictionary<long, IArDescript> arDescriptsById, 
        Dictionary<string, IReadOnlyList<IArDescript>> arDescriptsByOwner)
    {
        ArDescriptsById = arDescriptsById;
        ArDescriptsByOwner = arDescriptsByOwner;
    }

    public IEnumerable<IArDescript> GetARDescriptByOwner<T>(Docgroup docgroup)
        where T : class, Briraria.Platform.Storage.IKeyedEntity
    {
        // An owner with no entry yields an empty sequence rather than null.
        if (!ArDescriptsByOwner.TryGetValue(ArValueHelperService.Owners[typeof(T)], out var arDescripts))
        {
            return Enumerable.Empty<IArDescript>();
        }

        // The filter is deferred and runs when the caller enumerates it; a descriptor is kept if
        // any ArRubricDocgroups entry carries its IsnArDescript.
        return arDescripts.Where(p => docgroup.ArRubricDocgroups.Any(ar => ar.IsnArDescript == p.IsnArDescript));
    }
}
