/*
 * Builds and walks hierarchical due codes. A non-negative id becomes its base-36 digits (0–9, then
 * A–Z) followed by a dot. A parent code is found by cutting the string just after the dot that
 * precedes the last segment.
 */
using System;

namespace Briraria.Delo.Platform.Storage.Helpers
{
    public static class IdentityHelper
    {
        public static string CreateDue(long isn)
        {
            // Negative ids keep their decimal form with a dot, so -5 gives "-5.".
            if (isn < 0)
            {
                return "" + isn + '.';
            }

            string result = "";
            long tmp = isn;
            // The do-while emits at least one digit, so 0 gives "0.". 1295 gives 35 twice, which
            // yields "ZZ.", and 36 gives "10.".
            do
            {
                long mod = tmp % 36;
                if (mod < 10)
                {
                    // Adding 48 maps 0–9 to the characters '0'–'9'; adding 55 maps 10–35 to
                    // 'A'–'Z'.
                    char ch = (char)(mod + 48);
                    result = ch + result;
                }
                else
                {
                    char ch = (char)(mod + 55);
                    result = ch + result;
                }
                tmp = (int)Math.Floor(decimal.Divide(tmp, 36m));
            } while (tmp != 0);

            return result + '.';
        }

        public static string GetParentDue(string due)
        {
            if (string.IsNullOrEmpty(due))
            {
                return null;
            }
            // Searching from Length-2 skips the trailing dot. "0.1A.ZZ." gives "0.1A.", while a
            // one-level code such as "ZZ." finds no dot and returns null.
            int index = due.LastIndexOf('.', due.Length - 2);
            if (index < 0)
            {
                return null;
            }
            return due.Remove(index + 1);
        }
    }
}
