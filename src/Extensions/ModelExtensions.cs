using Briraria.Delo.Platform.Storage.Model;

using StorageType = Briraria.Delo.Platform.Storage.Model.FileContentStorageType;

namespace Briraria.Delo.Platform.Storage.Extensions
{
	/// <summary>
	/// Представляет методы-расширения для моделей системы платформы.
	/// </summary>
	public static class ModelExtensions
	{
		/// <summary>
		/// Возвращает код хранения для файла
		/// </summary>
		/// <param name="storage">Хранение</param>
		/// <returns>Код хранения для файла</returns>
		public static string GetEdmsparm(this StorageType storage)
		{
			// Maps the storage type to its code; an unmapped type yields null.
			// GetFileContentStorageType in StringExtensions maps these codes back to the type.
			return storage switch
			{
				StorageType.SqlServer => "DB",
				StorageType.Database2 => "DB2",
				StorageType.FileSystem => "STORAGE",
				StorageType.S3 => "GRStorage12",
				_ => null,
			};
		}
	}
}
