/*
 * String helpers used by the preview code: URL encoding and decoding through WebUtility, UTF-8
 * Base64 round-tripping, and building an XPath string literal for arbitrary text.
 * EncodeToBase64ForURL and DecodeFromBase64ForURL only URL-encode and URL-decode; they have no
 * Base64 step.
 */
using System.Net;
using System.Text;

namespace Briraria.Delo.Platform.Storage.Preview.Util
{
    public static class StringEncoder
    {
        public static string EncodeToBase64ForURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public static string DecodeFromBase64ForURL(string s)
        {
            return WebUtility.UrlDecode(s);
        }

        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static string Base64Decode(string base64EncodedData)
        {
            // FromBase64String throws FormatException on malformed input; the decoded bytes are
            // read back as UTF-8.
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// XPath string literals have no escape for quotes, so text holding both kinds is split on
        /// double quotes and rebuilt with concat.
        /// </summary>
        public static string XPathLiteral(string value)
        {
            // if the value contains only single or double quotes, construct
            // an XPath literal
            if (!value.Contains('"'))
            {
                // With no double quote in the text, wrapping it in double quotes is always a valid
                // literal.
                return "\"" + value + "\"";
            }
			
            if (!value.Contains('\''))
            {
                return "'" + value + "'";
            }

            // if the value contains both single and double quotes, construct an
            // expression that concatenates all non-double-quote substrings with
            // the quotes, e.g.:
            //
            //    concat("foo", '"', "bar")
            var sb = new StringBuilder();
            sb.Append("concat(");
            // Example: a"b'c splits into a and b'c and becomes concat("a", '"', "b'c").
            string[] substrings = value.Split('\"');
            for (int i = 0; i < substrings.Length; i++)
            {
                // Empty parts, which come from leading, trailing or adjacent double quotes, emit
                // no string; needComma then tracks whether anything precedes the '"' item, so ""x'
                // gives concat('"', '"', "x'").
                bool needComma = (i > 0);
                if (substrings[i] != string.Empty)
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append('"');
                    sb.Append(substrings[i]);
                    sb.Append('"');
                    needComma = true;
                }
                if (i < substrings.Length - 1)
                {
                    if (needComma)
                    {
                        sb.Append(", ");
                    }
                    sb.Append("'\"'");
                }
            }
            sb.Append(')');
            return sb.ToString();
        }
    }
}
