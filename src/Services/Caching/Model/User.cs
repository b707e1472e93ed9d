/*
 * Gathers one user's cached records: the user record, security and file-security entries, cards by
 * DUE, docgroup access entries, and lists keyed by function number. It also holds the user's
 * parameters and home card and cabinet. All of these are set once from the caller's collections
 * and exposed read-only. TryGetUserDepsHelper looks up the department list for a right in
 * UserDepsByFuncNum and wraps it in UserDepsHelper. The obsolete overload first converts the enum
 * value through AbsoluteRightBase.GetInstance and then takes the same path.
 */
using System;
using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  public class User
  {
    public IUserCl UserCl { get; private set; }

    /// <summary>
    /// Ключ - UserNum
    /// Может быть пустым если УЗ не участвует в Брокере
    /// </summary>
    public IReadOnlyDictionary<long, IUserSecur> UserSecurs { get; private set; }

    /// <summary>
    /// Ключ - idUser
    /// </summary>
    public IReadOnlyDictionary<long, IUserFilesecur> UserFileSecurs { get; private set; }

    /// <summary>
    /// Ключ - DUE карточки
    /// </summary>
    public IReadOnlyDictionary<string, IUserCard> UserCardsByDue { get; private set; }

    /// <summary>
    /// Ключ - DUE карточки
    /// </summary>
    [Obsolete("Не используется")]
    public IReadOnlyDictionary<string, IReadOnlyList<IUserCabinet>> UserCabinetsByUserCardDue { get; private set; }

    /// <summary>
    /// A plain list rather than a keyed map, so finding an entry means scanning it.
    /// </summary>
    public IReadOnlyList<IUserDocgroupAccess> UserDocgroupAccesses { get; private set; }

    /// <summary>
    /// Ключ - FuncNum
    /// </summary>
    public IReadOnlyDictionary<long, IReadOnlyList<IUserDep>> UserDepsByFuncNum { get; private set; }

    /// <summary>
    /// Ключ - FuncNum
    /// </summary>
    public IReadOnlyDictionary<long, IReadOnlyList<IUserTech>> UserTechByFuncNum { get; private set; }

    /// <summary>
    /// Ключ - FuncNum
    /// </summary>
    public IReadOnlyDictionary<long, IReadOnlyList<IUserOrganiz>> UserOrganizsByFuncNum { get; private set; }

    /// <summary>
    /// Ключ - FuncNum
    /// </summary>
    public IReadOnlyDictionary<long, IReadOnlyList<IUserRightDocgroup>> UserRightDocgroupsByFuncNum { get; private set; }

    public UserParms UserParms { get; private set; }

    public IUserCard HomeCard { get; private set; }
    
    public IUserCabinet HomeCabinet { get; private set; }

    public long UserId => UserCl.IsnLclassif.Value;

    public User(IUserCl userCl,
      Dictionary<long, IUserSecur> userSecurs,
      Dictionary<long, IUserFilesecur> userFileSecurs,
      Dictionary<string, IUserCard> userCardsByDue,
      List<IUserDocgroupAccess> userDocgroupAccesses,
      Dictionary<long, IReadOnlyList<IUserDep>> userDepsByFuncNum,
      Dictionary<long, IReadOnlyList<IUserTech>> userTechByFuncNum,
      Dictionary<long, IReadOnlyList<IUserOrganiz>> userOrganizsByFuncNum,
      Dictionary<long, IReadOnlyList<IUserRightDocgroup>> userRightDocgroupsByFuncNum,
      UserParms userParms,
      IUserCard homeCard,
      IUserCabinet homeCabinet)
    {
      UserCl = userCl;
      UserSecurs = userSecurs;
      UserFileSecurs = userFileSecurs;
      UserCardsByDue = userCardsByDue;
      UserDocgroupAccesses = userDocgroupAccesses;
      UserDepsByFuncNum = userDepsByFuncNum;
      UserTechByFuncNum = userTechByFuncNum;
      UserOrganizsByFuncNum = userOrganizsByFuncNum;
      UserRightDocgroupsByFuncNum = userRightDocgroupsByFuncNum;
      UserParms = userParms;
      HomeCard = homeCard;
      HomeCabinet = homeCabinet;
    }

    [Obsolete("Используйте метод с AbsoluteRightBase")]
    public bool TryGetUserDepsHelper(AbsoluteRight right, out UserDepsHelper helper)
    {
      // The enum is cast to int before conversion; for example, a right whose underlying value is
      // 5 becomes GetInstance(5).
      return TryGetUserDepsHelper(AbsoluteRightBase.GetInstance((int)right), out helper);
    }

    public bool TryGetUserDepsHelper(AbsoluteRightBase right, out UserDepsHelper helper)
    {
      // The right is converted to long to serve as the FuncNum key. A right with no entry yields
      // false and a null helper.
      if (!UserDepsByFuncNum.TryGetValue((long)right, out var userDeps))
      {
        helper = null;
        return false;
      }

      // A new helper is built over the cached list on every successful call, and nothing is kept
      // between calls.
      helper = new UserDepsHelper(userDeps);
      return true;
    }
  }
}
