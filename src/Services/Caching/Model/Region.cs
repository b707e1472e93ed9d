/*
 * Wraps one IRegionCl record, set once in the constructor.
 */
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  public class Region
  {
    public IRegionCl RegionCl { get; private set; }

    public Region(IRegionCl region)
    {
      RegionCl = region;
    }
  }
}
