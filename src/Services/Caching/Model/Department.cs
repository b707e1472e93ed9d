/*
 * Pairs a department record with a DueOrganiz string; both are set once in the constructor.
 */
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  public class Department
  {
    public IDepartment Dep { get; private set; }

    public string DueOrganiz { get; private set; }

    public Department(
      IDepartment dep,
      string dueOrganiz)
    {
      Dep = dep;
      DueOrganiz = dueOrganiz;
    }
  }
}
