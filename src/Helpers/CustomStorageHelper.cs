/*
 * Reads and writes rows in CustomStorages keyed by a value id and an order number, with per-user
 * ids built as a profile key. The async update loads the row untracked and hands it to
 * AddOrUpdate, which either creates and marks a new entity or attaches the existing one before
 * overwriting its fields.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Helpers;

public static class CustomStorageHelper
{
  public const string LAST_PRJ_EXEC = "PreviousPrj.FirstPrjExec";

  public static string GetValueId(string key, long userId)
  {
    // Key LAST_PRJ_EXEC with user 5 gives "UserProfile.DeloWeb.PreviousPrj.FirstPrjExec#5".
    return $"UserProfile.DeloWeb.{key}#{userId}";
  }

  public static async Task<string> GetLastPrjExecDueAsync(IDataContext db, long userId, CancellationToken cancellationToken = default)
  {
    // Returns null when no row matches, and SingleOrDefaultAsync throws if more than one row
    // shares the id and order 1.
    return await db.CustomStorages
      .Where(p => p.ValueId == GetValueId(LAST_PRJ_EXEC, userId) && p.Ordernum == 1)
      .Select(p => p.Value)
      .SingleOrDefaultAsync(cancellationToken);
  }

  public static async Task<string> GetValueAsync(IDataContext db, string valueId, long ordernum, CancellationToken cancellationToken = default)
  {
    return await db.CustomStorages
    .Where(p => p.ValueId == valueId && p.Ordernum == ordernum)
    .Select(p => p.Value)
    .SingleOrDefaultAsync(cancellationToken);
  }

  public static async Task AddOrUpdateAsync(IDataContext db, string valueId, long ordernum, string value, long? ownerKind, string ownerId, CancellationToken cancellationToken = default)
  {
    // The row is loaded untracked, which is why AddOrUpdate calls EnsureTracked before changing
    // it.
    var customStorage = await db.CustomStorages
      .AsNoTracking()
      .Where(p => p.ValueId == valueId && p.Ordernum == ordernum)
      .SingleOrDefaultAsync(cancellationToken);

    AddOrUpdate(db, customStorage, valueId, ordernum, value, ownerKind, ownerId);
  }

  public static void AddOrUpdate(IDataContext db, ICustomStorage customStorage, string valueId, long ordernum, string value, long? ownerKind, string ownerId)
  {
    bool isAdd = false;

    // Only a new row gets the id and order number; in both cases the value and owner fields are
    // overwritten, null included.
    if (customStorage == null)
    {
      customStorage = db.CreateCustomStorage();
      customStorage.ValueId = valueId;
      customStorage.Ordernum = ordernum;
      isAdd = true;
    }
    else
    {
      db.EnsureTracked(customStorage);
    }

    customStorage.Value = value;
    customStorage.OwnerKind = ownerKind;
    customStorage.OwnerId = ownerId;

    // The new entity is marked added only after all its fields are set.
    if (isAdd)
    {
      db.SetAddedState(customStorage);
    }
  }
}
