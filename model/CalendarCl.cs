/*
 * Defines a calendar entry keyed by the pair DateCalendar and DateType, with IsnCalendar stored as
 * an ordinary column.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICalendarCl : IKeyedEntity
{
    DateTime DateCalendar { get; set; }

    CalendarDateType? DateType { get; set; }

    long? IsnCalendar { get; set; }
}

/// <summary>
/// The key is composite, so a date may appear once per DateType. Two rows for the same day with
/// different DateType values can coexist, but a second row that repeats both values is rejected as
/// a duplicate key.
/// </summary>
[Display(Name = "CalendarCl_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(DateCalendar), nameof(DateType))]
internal class CalendarCl : KeyedEntity, ICalendarCl
{
    [Display(Name = "CalendarCl_DateCalendar_name", ResourceType = typeof(Resources))]
    public DateTime DateCalendar { get; set; }

    [Display(Name = "CalendarCl_DateType_name", ResourceType = typeof(Resources))]
    public CalendarDateType? DateType { get; set; }

    [Display(Name = "CalendarCl_IsnCalendar_name", ResourceType = typeof(Resources))]
    public long? IsnCalendar { get; set; }
}
