using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICalendarCl : IKeyedEntity
{
    DateTime DateCalendar { get; set; }

    CalendarDateType? DateType { get; set; }

    long? IsnCalendar { get; set; }
}

[PrimaryKey(nameof(DateCalendar), nameof(DateType))]
internal class CalendarCl : KeyedEntity, ICalendarCl
{
    public DateTime DateCalendar { get; set; }

    public CalendarDateType? DateType { get; set; }

    public long? IsnCalendar { get; set; }
}
