using System;

using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Extensions;

namespace Briraria.Delo.Platform.Storage.Extensions
{
	/// <summary>
	/// Реализует extension методы для <see cref="IProtocolResultItem"/>.
	/// </summary>
	public static class ProtocolResultItemExtensions
	{
		/// <summary>
		/// Заполняет поля объекта по данным исключения.
		/// </summary>
		public static void FillFrom(this IProtocolResultItem item, Exception ex)
		{
			CopyInfoTo(ex, item);
		}

		/// <summary>
		/// Заполняет поля объекта по данным ошибки.
		/// </summary>
		public static void FillWithError(this IProtocolResultItem item, string message, string code)
		{
			item.StatusCategory = ResultStatusCategory.Error;
			item.Message = message;
			item.MessageCode = code;
		}

		/// <summary>
		/// Uses the "Code" entry in Exception.Data when there is one; a non-string value there
		/// makes the cast throw.
		/// </summary>
		private static string GetCode(Exception ex)
		{
			if (ex.Data.Contains("Code"))
			{
				return (string)ex.Data["Code"];
			}

			// With no code an empty string is returned rather than null.
			return string.Empty;
		}

		private static void CopyInfoTo(Exception ex, IProtocolResultItem resultItem)
		{
			resultItem.StatusCategory = ResultStatusCategory.Error;
			resultItem.Message = ex.Message;
			// SystemMessage holds the full message chain from GetAllMessages, while Message holds
			// only the outer text.
			resultItem.SystemMessage = ex.GetAllMessages(true, false);
			resultItem.MessageCode = GetCode(ex);
		}
	}
}
