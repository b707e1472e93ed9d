using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

using Briraria.Delo.Platform.Storage.Model;

using StorageType = Briraria.Delo.Platform.Storage.Model.FileContentStorageType;

namespace Briraria.Delo.Platform.Storage.Extensions
{
	/// <summary>
	/// Представляет методы-расширения для <see cref="string"/>.
	/// </summary>
	public static class StringExtensions
	{
		private static readonly Regex EmailPattern = new Regex(
			@"^[a-zA-Z0-9а-яА-ЯёЁ._%+-]+@[a-zA-Z0-9а-яА-ЯёЁ.-]+\.[a-zA-Zа-яА-ЯёЁ]{2,}$",
			RegexOptions.Compiled
		);
		/// <summary>
		/// Если для данного свойства задан MapTo, преобразовывает его в название атрибута для вебсокетов (для GraphQL).
		/// Если нет &ndash; преобразовывает в camelCase с помощью метода AsPropertyName.
		/// </summary>
		/// <remarks>
		/// GraphQLPropertyAttribute хранится в BrirariaField.MapTo.
		/// </remarks>
		/// <param name="name">Имя свойства.</param>
		/// <param name="gqlApiName">Атрибут GraphQL.</param>
		public static string AsPropertyName(this string name, string gqlApiName)
		{
			// A non-empty GraphQL name is used as given and skips the conversion.
			if (!string.IsNullOrEmpty(gqlApiName))
			{
				return gqlApiName;
			}

			return AsPropertyName(name);
		}

		/// <summary>
		/// Преобразует указанную строку по правилам GraphQL для имен свойств.
		/// </summary>
		public static string AsPropertyName(this string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return string.Empty;
			}

			char p = '_';
			bool stripLeadingUnderscore = name[0] == '_';

			// Capacity and maximum are both the input length; the output is never longer than the
			// input.
			var result = new StringBuilder(name.Length, name.Length);
			for (int i = 0; i < name.Length; ++i)
			{
				// A lone underscore is dropped and makes the next character upper-case. A trailing
				// underscore, or one followed by another, is kept. E.g. "doc_kind" -> "DocKind".
				var needAppendChar = name[i] != '_' || i + 1 == name.Length || name[i + 1] == '_';
				// Leading underscores are kept until the first other character is reached.
				if (needAppendChar || stripLeadingUnderscore)
				{
					if (p == '_')
					{
						result.Append(char.ToUpper(name[i]));
					}
					else
					{
						result.Append(char.ToLower(name[i]));
					}
				}
				p = name[i];
				if (stripLeadingUnderscore && p != '_')
				{
					stripLeadingUnderscore = false;
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// Возвращает тип хранения файла по edmsparm.
		/// </summary>
		/// <param name="edmsparm">Код хранилища.</param>
		/// <returns>Тип хранения файла.</returns>
		public static StorageType? GetFileContentStorageType(this string edmsparm)
		{
			// Both STORAGE and GRStorage2 map to FileSystem, so the storage codes do not
			// round-trip. FileSystem converts back as STORAGE.
			return edmsparm switch
			{
				"DB" => StorageType.SqlServer,
				"DB2" => StorageType.Database2,
				"STORAGE" => StorageType.FileSystem,
				"GRStorage2" => StorageType.FileSystem,
				"GRStorage12" => StorageType.S3,
				_ => null,
			};
		}

		/// <summary>
		/// Удаляет первый символ пути-разделителя для путей на Linux.
		/// </summary>
		public static string TrimPath(this string path)
		{
			// Leading backslashes are always removed; on Linux the remaining backslashes also
			// become '/'.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				path = path.TrimStart('\\').Replace('\\', '/');
			}
			else
			{
				path = path.TrimStart('\\');
			}

			return path;
		}

		/// <summary>
		/// Возвращает запятую, если строка не пустая.
		/// </summary>
		public static string GetComma(this string comment)
		{
			if (string.IsNullOrEmpty(comment))
			{
				return string.Empty;
			}

			return ", ";
		}

		/// <summary>
		/// Проверяет формат email.
		/// </summary>
		public static bool CheckEmailFormat(string email)
		{
			// Letters may be Latin or Cyrillic, and the top-level domain has two or more letters.
			// A null input makes IsMatch throw.
			return EmailPattern.IsMatch(email);
		}

		/// <summary>
		/// Whether two strings are equal ignoring case (ordinal); two nulls are equal, a null and a
		/// string are not.
		/// </summary>
		public static bool EqualsInsensitive(this string value, string other)
		{
			return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
		}
	}
}
