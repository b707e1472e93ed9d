/*
 * Creates BusinessLogicException instances. Their message is taken from one of two resource tables
 * by key and filled with positional arguments, and their code is set to that same key. Mutation
 * errors can instead carry a JSON body with a header, which is the localized text, and a free
 * message. They can also carry a list of items, each prefixed with "(*)" and joined by newlines.
 * Exception types are built by reflection, so E needs a constructor that takes one string.
 */
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Briraria.Delo.Platform.Storage.Helpers
{
	public static class ErrorHelper
	{
		public static BusinessLogicException CommonBusinessError<E>(string key, params object[] argsKeys)
			where E : BusinessLogicException
		{
			string localizedMessage = CommonBusinessErrorLocMessage(key, argsKeys);
			// Activator.CreateInstance looks for a constructor taking a single string and throws
			// MissingMethodException if E has none.
			E err = Activator.CreateInstance(typeof(E), localizedMessage) as E;
			err.SetCode(key);
			return err;
		}

		public static BusinessLogicException MutationLogicBusinessError<E>(string key, params object[] argsKeys)
			where E : BusinessLogicException
		{
			string localizedMessage = MutationLogicBusinessErrorLocMessage(key, argsKeys);
			E err = Activator.CreateInstance(typeof(E), localizedMessage) as E;
			err.SetCode(key);
			return err;
		}

		public static string MarkedListKey => "(*)";

		public static BusinessLogicException MutationLogicBusinessErrorComplex<E>(string key, string message, params object[] argsKeys)
			where E : BusinessLogicException
		{
			string localizedMessage = MutationLogicBusinessErrorLocMessage(key, argsKeys);
			// JsonEncodedText escapes quotes, backslashes and control characters so the hand-built
			// JSON stays valid. Relaxed escaping leaves non-ASCII text such as Cyrillic as is. A
			// null message becomes an empty string.
			string jsonError = $"{{ \"header\": \"{JsonEncodedText.Encode(localizedMessage, JavaScriptEncoder.UnsafeRelaxedJsonEscaping)}\", \"message\": \"{JsonEncodedText.Encode(message ?? string.Empty, JavaScriptEncoder.UnsafeRelaxedJsonEscaping)}\" }}";
			E err = Activator.CreateInstance(typeof(E), jsonError) as E;
			err.SetCode(key);
			return err;
		}

		public static BusinessLogicException MutationLogicBusinessErrorComplex<E>(string key, IEnumerable<string> markedMessages, params object[] argsKeys)
			where E : BusinessLogicException
		{
			// Items "a" and "b" become "(*) a", a newline, then "(*) b".
			string joinedMessage = string.Join(
								Environment.NewLine,
								markedMessages.Select(p => MarkedListKey + " " + p)) ?? string.Empty;
			return MutationLogicBusinessErrorComplex<E>(key, joinedMessage, argsKeys);
		}

		/// <summary>
		/// The resource text is the format string, so its {0}, {1} placeholders take argsKeys in
		/// order. A key missing from the table makes GetString return null, and string.Format then
		/// throws.
		/// </summary>
		public static string MutationLogicBusinessErrorLocMessage(string key, params object[] argsKeys)
			=> string.Format(MutationLogicErrors.ResourceManager.GetString(key, MutationLogicErrors.Culture), argsKeys);

        public static string CommonBusinessErrorLocMessage(string key, params object[] argsKeys)
            => string.Format(BusinessErrors.ResourceManager.GetString(key, BusinessErrors.Culture), argsKeys);

        /// <summary>
        /// Looks up the "NO_RIGHT" text with the right's name as its only format argument.
        /// </summary>
        public static BusinessLogicException NoRight(string right)
            => CommonBusinessError<BusinessLogicException>("NO_RIGHT", [right]);
    }
}
