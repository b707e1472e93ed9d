/*
 * Holds the file category records together with a map from a long key to lists of strings. Both
 * are taken as given from the caller and exposed read-only.
 */
using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  public class FileCategory
  {
    public IReadOnlyList<IFileCategoryCl> Categories { get; private set; }

    public IReadOnlyDictionary<long, IReadOnlyList<string>> DueDocgroupsByCategory { get; private set; }


    public FileCategory(IReadOnlyList<IFileCategoryCl> categories,
      IReadOnlyDictionary<long, IReadOnlyList<string>> dueDocgroupsByCategory)
    {
      Categories = categories;
      DueDocgroupsByCategory = dueDocgroupsByCategory;
    }
  }
}
