using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICalendarCl : IKeyedEntity
{
}

internal class CalendarCl : KeyedEntity, ICalendarCl
{
}
