/*
 * Document defaults, adding nothing to DefaultValues beyond passing the map to its base.
 */
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  public class DocDefaultValues : DefaultValues
  {
    public DocDefaultValues(Dictionary<string, string> docDefaultValuesById) : base(docDefaultValuesById)
    {
    }
  }
}
