/*
 * Reads a user's permission flags out of per-user rights strings (DeloRights, Funclist,
 * TechRights, StreamScanRights), where each right owns one character at a 1-based position. Every
 * Get…Flag method returns that character, or '0' when the string is empty, too short or holds a
 * space there. Each Has… method treats any flag other than '0' as granted. The Obsolete overloads
 * take the older enum types and convert them to the …Base types or to plain ints before
 * delegating, so all overloads share one lookup rule.
 */
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.License;

namespace Briraria.Delo.Platform.Storage.Extensions;

public static class UserClAndLinkedExtensions
{
	#region Delo

	[Obsolete("Используйте метод с AbsoluteRightBase")]
	public static char GetDeloRightFlag(this IUserCl userCl, AbsoluteRight right)
	{
		return GetDeloRightFlag(userCl, AbsoluteRightBase.GetInstance((int) right));
	}

	public static char GetDeloRightFlag(this IUserCl userCl, AbsoluteRightBase right)
	{
		return GetDeloRightFlag(userCl, (int) right);
	}

	/// <summary>
	/// Core lookup for DeloRights that both public overloads funnel into; right is a 1-based
	/// position, not an index.
	/// </summary>
	internal static char GetDeloRightFlag(this IUserCl userCl, int right)
	{
		var rights = userCl.DeloRights;

		// A string shorter than the position counts as "not granted", e.g. rights "1 3" with right
		// 4 gives '0', while right 3 gives '3'.
		if (string.IsNullOrEmpty(rights) || rights.Length < right)
		{
			return '0';
		}

		var flag = rights[right - 1];

		if (flag == ' ')
		{
			// A blank slot, such as position 2 in "1 3", is normalised to '0' so callers only test
			// against one "absent" value.
			return '0';
		}

		return flag;
	}

	[Obsolete("Используйте метод с AbsoluteRightBase")]
	public static bool HasDeloRight(this IUserCl userCl, AbsoluteRight right)
	{
		return HasDeloRight(userCl, AbsoluteRightBase.GetInstance((int) right));
	}

	public static bool HasDeloRight(this IUserCl userCl, AbsoluteRightBase right)
	{
		// Any non-'0' character, such as '1' or '3', counts as having the right.
		return GetDeloRightFlag(userCl, right) != '0';
	}

	internal static bool HasDeloRight(this IUserCl userCl, int right)
	{
		return GetDeloRightFlag(userCl, right) != '0';
	}

	#endregion

	#region CardRight

	[Obsolete("Используйте CardRightBase")]
	public static char GetRight(this IUserCard userCard, CardRight right)
	{
		return GetRight(userCard, CardRightBase.GetInstance((int) right));
	}

	/// <summary>
	/// Applies the same 1-based, '0'-on-missing rule to the card's Funclist string.
	/// </summary>
	public static char GetRight(this IUserCard userCard, CardRightBase right)
	{
		var rights = userCard.Funclist;

		if (string.IsNullOrEmpty(rights))
		{
			return '0';
		}

		if (rights.Length < (int) right)
		{
			return '0';
		}

		var flag = rights[(int) right - 1];

		if (flag == ' ')
		{
			return '0';
		}

		return flag;
	}

	#endregion

	#region TechRight

	[Obsolete("Используйте TechRightBase")]
	public static bool HasTechRight(this IUserCl user, TechRight right)
	{
		return user.HasTechRight(TechRightBase.GetInstance((int) right));
	}

	public static bool HasTechRight(this IUserCl user, TechRightBase right)
	{
		// A tech right only counts when the user also holds the Admin Delo right; without Admin
		// this returns false whatever TechRights contains.
		return user.HasDeloRight(AbsoluteRightDelo.Admin) && user.GetTechRightFlag(right) != '0';
	}

	[Obsolete("Используйте TechRightBase")]
	public static char GetTechRightFlag(this IUserCl user, TechRight right)
	{
		return GetTechRightFlag(user, TechRightBase.GetInstance((int) right));
	}

	public static char GetTechRightFlag(this IUserCl user, TechRightBase right)
	{
		var rights = user.TechRights;

		if (string.IsNullOrEmpty(rights) || rights.Length < (int) right)
		{
			return '0';
		}

		var flag = rights[(int) right - 1];

		if (flag == ' ')
		{
			return '0';
		}

		return flag;
	}

	#endregion

	#region Options

	[Obsolete("Используйте SubSystemBase")]
	public static bool HasOption(this IUserCl user, DeloOption option)
	{
		// Option checks look at the user's AvSystems value and leave the decision to
		// DeloOptionsHelper.
		return Helpers.DeloOptionsHelper.HasOption(user.AvSystems, option);
	}

	public static bool HasOption(this IUserCl user, SubSystemBase option)
	{
		return Helpers.DeloOptionsHelper.HasOption(user.AvSystems, option);
	}

	#endregion

	#region StreamScanRight

	[Obsolete("Используйте StreamScanRightBase")]
	public static char GetStreamScanRightFlag(this IUserCl user, StreamScanRight right)
	{
		// The enum is cast straight to int here, unlike the other Obsolete overloads, which go
		// through GetInstance.
		return user.GetStreamScanRightFlag((int) right);
	}

	public static char GetStreamScanRightFlag(this IUserCl user, StreamScanRightBase right)
	{
		return user.GetStreamScanRightFlag((int) right);
	}

	private static char GetStreamScanRightFlag(this IUserCl user, int right)
	{
		var rights = user.StreamScanRights;

		if (string.IsNullOrEmpty(rights) || rights.Length < right)
		{
			return '0';
		}

		var flag = rights[right - 1];

		if (flag == ' ')
		{
			return '0';
		}

		return flag;
	}

	[Obsolete("Используйте StreamScanRightBase")]
	public static bool HasStreamScanRight(this IUserCl user, StreamScanRight right)
	{
		return user.GetStreamScanRightFlag(right) != '0';
	}

	public static bool HasStreamScanRight(this IUserCl user, StreamScanRightBase right)
	{
		return user.GetStreamScanRightFlag(right) != '0';
	}

	#endregion
}
