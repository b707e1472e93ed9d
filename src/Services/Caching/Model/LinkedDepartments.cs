/*
 * Wraps a caller-supplied list of department records and exposes it read-only.
 */
using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  public class LinkedDepartments
  {
    public IReadOnlyList<IDepartment> Deps { get; private set; }

    public LinkedDepartments(
      List<IDepartment> deps)
    {
      Deps = deps;
    }
  }
}
