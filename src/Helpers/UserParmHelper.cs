using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage;
using System;
using Microsoft.EntityFrameworkCore;
using System.Runtime.CompilerServices;

namespace Briraria.Delo.Platform.Storage.Helpers
{
    /// <summary>
    /// Parses user parameter values stored as strings.
    /// </summary>
    public static class UserParmHelper
    {
		/// <summary>
		/// Конвертирует значение в bool. Строка может состоять из:
		/// Y, y – «Да»: значение соответствует «истинному»;
		/// N, n, или отсутствовать – «Нет»;
		/// '1' - True
		/// '0 - False
		/// Любая другая строка – «Нет».
		/// </summary>
		/// <param name="value">Строка со значением параметра</param>
		public static bool TryGetValueAsBool(string value)
			=> string.IsNullOrEmpty(value) ? false : 0 == value.IndexOfAny(new[] { 'Y', 'y', '1' });

        /// <summary>
        /// A null, empty or whitespace value gives null. Any other value must parse as a long,
        /// otherwise an exception is thrown with parmName in the message.
        /// </summary>
        public static long? GetValueAsNullableLong(string value, string parmName = "")
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            if (long.TryParse(value, out long result))
            {
                return result;
            }

            throw new InvalidOperationException($"{parmName} ({value}) is not valid long.");
        }

        /// <summary>
        /// Unlike the nullable version, an empty or null value also throws here.
        /// </summary>
        public static long GetValueAsLong(string value, string parmName = "")
        {
            if (long.TryParse(value, out long result))
            {
                return result;
            }

            throw new InvalidOperationException($"{parmName} ({value}) is not valid long.");
        }
    }
}
