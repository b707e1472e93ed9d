using Briraria.Delo.Platform.Storage.Model;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage
{
	/// <summary>
	/// Данные о результате проверки доспута к объекту с учётом его безопасности.
	/// </summary>
	public class SecurAccessResult
	{
		/// <summary>
		/// Имеет ли пользователь права на объект с учётом его безопасности.
		/// </summary>
		public bool HasRight { get; set; } = false;

		/// <summary>
		/// Уровень безопасности объекта.
		/// </summary>
		public long? Securlevel { get; set; } = null;

		/// <summary>
		/// Права доступа пользователя.
		/// </summary>
		public FileAccessMode? AccessMode { get; set; } = null;

		/// <summary>
		/// Права доступа пользователя.
		/// </summary>
		public List<string> AccessList { get; set; } = null;
	}
}
