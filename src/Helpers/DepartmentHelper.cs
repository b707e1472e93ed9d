/*
 * Builds a department's official classifier name as "Surname - Duty", cut to at most 254
 * characters.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using System;
using System.Text;

namespace Briraria.Delo.Platform.Storage.Helpers
{
    public static class DepartmentHelper
    {
        public static string OfficialClassifName(IDepartment department)
        {
            StringBuilder sb = new StringBuilder(department.Surname).Append(" - ").Append(department.Duty);
            // Math.Min keeps ToString in range when the text is shorter than 254.
            return sb.ToString(0, Math.Min(sb.Length, 254));
        }
    }
}
