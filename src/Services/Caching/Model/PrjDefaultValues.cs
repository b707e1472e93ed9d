/*
 * Project defaults, adding nothing to DefaultValues beyond passing the map to its base.
 */
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  public class PrjDefaultValues : DefaultValues
  {
    public PrjDefaultValues(Dictionary<string, string> prjDefaultValuesById) : base(prjDefaultValuesById)
    {
    }
  }
}
