/*
 * Formats and normalises DateTime values: the print helpers convert to a time zone (local when
 * none is given) and apply fixed day-month-year patterns, the nullable overloads pass null
 * through, and the truncation helpers cut seconds or sub-second parts so values can be compared to
 * the minute.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    public static class DateTimeExtensions
    {
        public static string ToPrintString(this DateTime? dateTime, string format, TimeZoneInfo? timeZone = null)
        {
            if (dateTime == null)
            {
                return null;
            }

            // Delegates to the non-nullable overload, so a null input returns null while
            // ToLocalString below returns an empty string.
            return ToPrintString(dateTime.GetValueOrDefault(), format, timeZone);
        }

        public static string ToPrintString(this DateTime dateTime, string format, TimeZoneInfo? timeZone = null)
        {
            // ConvertTime reads the value's Kind: Utc and Local values are converted from their
            // own zone, and an Unspecified value is treated as local time.
            timeZone ??= TimeZoneInfo.Local;
            return TimeZoneInfo.ConvertTime(dateTime, timeZone)
                .ToString(format);
        }

        public static DateTime TruncateToMin(this DateTime dt)
        {
            // No zone conversion is done, and the result is always tagged Utc whatever the input's
            // Kind; for example 14:37:52.500 becomes 14:37:00 Utc.
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, DateTimeKind.Utc);
        }

        public static DateTime TruncateToSec(this DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, DateTimeKind.Utc);
        }

        public static bool EqualToMinutes(this DateTime? dt1, DateTime? dt2)
        {
            // Two nulls are equal by the first test and one null against a value is not; otherwise
            // 10:05:59 and 10:05:01 compare equal because both truncate to 10:05:00.
            return dt1 == dt2 || dt1 != null && dt2 != null && dt1.Value.TruncateToMin() == dt2.Value.TruncateToMin();
        }

        public static string ToPrintDateTimeString(this DateTime? dateTime, TimeZoneInfo? timeZone = null)
        {
            return ToPrintString(dateTime, "dd.MM.yyyy HH:mm", timeZone);
        }

        public static string ToPrintDateTimeString(this DateTime dateTime, TimeZoneInfo? timeZone = null)
        {
            return ToPrintString(dateTime, "dd.MM.yyyy HH:mm", timeZone);
        }

        public static string ToPrintDateString(this DateTime? dateTime, TimeZoneInfo? timeZone = null)
        {
            return ToPrintString(dateTime, "dd.MM.yyyy", timeZone);
        }

        public static string ToPrintDateString(this DateTime dateTime, TimeZoneInfo? timeZone = null)
        {
            return ToPrintString(dateTime, "dd.MM.yyyy", timeZone);
        }

        public static DateTime ToEndOfDay(this DateTime dateTime)
        {
            // Gives 23:59:59 of the same date and keeps the input's Kind; the fraction of a second
            // after that point is not covered.
            return dateTime.Date
                .AddHours(23)
                .AddMinutes(59)
                .AddSeconds(59);
        }

        public static string ToLocalString(this DateTime? dateTime, [StringSyntax("DateTimeFormat")] string format)
        {
            if (!dateTime.HasValue)
            {
                return string.Empty;
            }

            // ToLocalTime treats an Unspecified value as UTC, unlike ToPrintString, which treats
            // it as local.
            return dateTime?.ToLocalTime().ToString(format);
        }
    }
}
