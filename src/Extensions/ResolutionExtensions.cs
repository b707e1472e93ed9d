using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Extensions
{
	/// <summary>
	/// Содержит методы расширений для <see cref="IResolution"/>
	/// </summary>
	public static class ResolutionExtensions
	{
		/// <summary>
		/// Является ли поручение резолюцией.
		/// </summary>
		/// <param name="res">Поручение.</param>
		/// <returns><see langword="true"/>, если резолюция, иначе &ndash; <see langword="false"/>.</returns>
		public static bool IsResolution(this IResolution res)
		{
			// A resolution counts as sent only when SendDate is set; without it, IsResProject
			// treats it as a draft.
			return res.KindResolution == ResolutionKind.Resolution && res.SendDate.HasValue;
		}

		/// <summary>
		/// Является ли поручение элементом распоряжения.
		/// </summary>
		/// <param name="res">Поручение.</param>
		/// <returns><see langword="true"/>, если элемент распоряжения, иначе &ndash; <see langword="false"/>.</returns>
		public static bool IsItem(this IResolution res)
		{
			// For Item the send date is not checked.
			return res.KindResolution == ResolutionKind.Item;
		}

		/// <summary>
		/// Является ли поручение черновиком резолюции.
		/// </summary>
		/// <param name="res">Поручение.</param>
		/// <returns><see langword="true"/>, если черновик резолюции, иначе &ndash; <see langword="false"/>.</returns>
		public static bool IsResProject(this IResolution res)
		{
			return res.KindResolution == ResolutionKind.Resolution && !res.SendDate.HasValue;
		}
	}
}
