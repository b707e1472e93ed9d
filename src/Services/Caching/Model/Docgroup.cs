using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  /// <summary>
  /// Cached document group with its file constraints by category, project and document defaults,
  /// and two IArDocgroup lists.
  /// </summary>
  public class Docgroup
  {
    public IDocgroupCl DocgroupCl { get; private set; }

    public IReadOnlyDictionary<string, IDgFileConstraint> DgFileConstraintsByCategory { get; private set; }

    public PrjDefaultValues PrjDefaultValues { get; private set; }

    public DocDefaultValues DocDefaultValues { get; private set; }
    
    public IReadOnlyList<IArDocgroup> ArDocgroups { get; private set; }
    
    public IReadOnlyList<IArDocgroup> ArRubricDocgroups { get; private set; }

    /// <summary>
    /// The kind of card the group's documents are registered on.
    /// </summary>
    public CardKind CardKind { get; private set; }

    /// <summary>
    /// The module whose documents the group holds: "Prj" for a group with a template of project
    /// numbers (PrjShablon), "Doc" otherwise.
    /// </summary>
    public string Module => string.IsNullOrEmpty(DocgroupCl.PrjShablon) ? nameof(Storage.Model.Module.Doc) : nameof(Storage.Model.Module.Prj);

    /// <summary>
    /// The dictionaries and lists are stored as given, so the caller must not change them after
    /// construction.
    /// </summary>
    public Docgroup(IDocgroupCl docgroupCl,
      Dictionary<string, IDgFileConstraint> dgFileConstraintsByCategory,
      Dictionary<string, string> prjDefaultValuesById,
      Dictionary<string, string> docDefaultValuesById,
      List<IArDocgroup> arDocgroups,
      List<IArDocgroup> arRubricDocgroups)
    {
      DocgroupCl = docgroupCl;
      DgFileConstraintsByCategory = dgFileConstraintsByCategory;
      PrjDefaultValues = new PrjDefaultValues(prjDefaultValuesById);
      DocDefaultValues = new DocDefaultValues(docDefaultValuesById);
      ArDocgroups = arDocgroups;
      ArRubricDocgroups = arRubricDocgroups;
      CardKind = new CardKind(docgroupCl.RcType);
    }
  }
}
