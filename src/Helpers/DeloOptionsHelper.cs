/*
 * Checks whether a user's subsystem flag string has a personal option switched on. An option's
 * number is a 1-based position in the string, and the character '1' there means on. The obsolete
 * overload maps a DeloOption through SubSystemBase.GetInstance and defers to the SubSystemBase
 * overload.
 */
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.License;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;
using Briraria.Platform.Storage;
using System;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Helpers
{
    public class DeloOptionsHelper
    {
        /// <summary>
        /// Проверить наличие опции авизо/delo
        /// </summary>
        /// <param name="avSystems">Значение Users.Avsystems</param>
        /// <param name="option">Роль в авизо/delo</param>
        [Obsolete("Используйте SubSystemBase")]
        public static bool HasOption(string avSystems, DeloOption option)
        {
            return DeloOptionsHelper.HasOption(avSystems, SubSystemBase.GetInstance((int)option));
        }

        public static bool HasOption(string avSystems, SubSystemBase option)
        {
            // Options that are not personal throw instead of returning false.
            if(!option.IsPersonal)
            {
                throw new InvalidOperationException("Cannot check system option.");
            }
            // A null or empty string, or one shorter than the option's position, counts as off;
            // option 5 against "1101" returns false.
            if (string.IsNullOrEmpty(avSystems) || avSystems.Length < (int)option)
            {
                return false;
            }
            // Option 3 against "1101" reads index 2, which is '0', so the result is false.
            return avSystems[(int)option - 1] == '1';
        }
    }   
}
