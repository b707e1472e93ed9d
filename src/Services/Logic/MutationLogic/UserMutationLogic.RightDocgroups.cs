using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public partial class UserMutationLogic
{
  /// <summary>
  /// Keeps the docgroup rows of the AddProject right in step with DeloRights: a user who holds the
  /// right keeps a root ("0.") row, which grants all docgroups when no narrower rows exist and
  /// none otherwise; a user who does not hold it keeps no rows. Runs once per user through the
  /// logic-state flag.
  /// </summary>
  private async Task AddUserRightDocgroupsReverseAsync(CancellationToken cancellationToken = default)
  {
    if (DeloContext.GetLogicState(nameof(IUserDep.UserCl) + '_' + nameof(AddUserRightDocgroupsReverseAsync), ModifiedUser) != LogicState.WaitPass)
    {
      return;
    }

    var funcNum = (long)AbsoluteRightDelo.AddProject;
    var list = await DataContext.UserRightDocgroups
      .Where(p => p.IsnLclassif == ModifiedUser.IsnLclassif && p.FuncNum == funcNum)
      .ToListAsync(cancellationToken);

    if (ModifiedUser.HasDeloRight(AbsoluteRightDelo.AddProject))
    {
      if (!list.Any(p => p.Due == "0."))
      {
        var item = (IUserRightDocgroup)DataContext.Create(typeof(IUserRightDocgroup));
        item.IsnLclassif = ModifiedUser.IsnLclassif;
        item.FuncNum = funcNum;
        item.Due = "0.";
        item.Allowed = list.Any() ? NullableBool.False : NullableBool.True;

        DataContext.SetAddedState(item);
      }
    }
    else
    {
      foreach (var item in list)
      {
        DataContext.SetDeletedState(item);
      }
    }

    DeloContext.SetLogicState(nameof(IUserDep.UserCl) + '_' + nameof(AddUserRightDocgroupsReverseAsync), ModifiedUser, LogicState.ReversePassed);
  }
}
