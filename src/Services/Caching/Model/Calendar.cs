using System;
using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  /// <summary>
  /// Working-day calendar: dates listed in the content override the rule that Saturday and Sunday
  /// are weekends and every other day is a working day.
  /// </summary>
  public class Calendar
  {
    private IReadOnlyDictionary<DateTime, CalendarDateType> _content { get; set; }

    /// <summary>
    /// The calendar's default term in hours, counted straight on from a start date without regard
    /// to working days; 0 when the calendar sets none.
    /// </summary>
    public long DueDuration { get; private set; }

    public Calendar(Dictionary<DateTime, CalendarDateType> content, long dueDuration = 0)
    {
      _content = content;
      DueDuration = dueDuration;
    }

    /// <summary>
    /// Добавить дни к Дате (времени не будет)
    /// </summary>
    /// <param name="sourceDate"></param>
    /// <param name="days"></param>
    /// <returns></returns>
    public DateTime AddWorkingDaysForDate(DateTime sourceDate, long days)
    {
      return AddWorkingDays(sourceDate, days, true);
    }

    /// <summary>
    /// Добавить дни ко времени (время будет отличаться в зависимости от типа)
    /// </summary>
    /// <param name="sourceDate"></param>
    /// <param name="days"></param>
    /// <returns></returns>
    public DateTime AddWorkingDays(DateTime sourceDate, long days)
    {
      return AddWorkingDays(sourceDate, days, false);
    }

    /// <summary>
    /// Moves by whole working days while keeping the time of day, e.g. Friday 10:00 plus 1 with a
    /// free weekend gives Monday 10:00. A UTC input is shifted in local time and converted back so
    /// the local date decides the day type.
    /// </summary>
    private DateTime AddWorkingDays(DateTime sourceDate, long days, bool isDate)
    {
      if (isDate && sourceDate.Date != sourceDate)
        throw new InvalidOperationException("Cannot use DateTime for Date.");

      var sourceDateIsLocal = false;
      if (sourceDate.Kind == DateTimeKind.Utc && !isDate)
      {
        sourceDate = sourceDate.ToLocalTime();
        sourceDateIsLocal = true;
      }

      if (days == 0)
        return sourceDateIsLocal ? sourceDate.ToUniversalTime() : sourceDate;

      NearDirection direction = days > 0 ? NearDirection.Next : NearDirection.Previous;

      var resultDate = sourceDate;
      // A non-working start is first moved to midnight of the nearest working day in the direction
      // of travel, then each step lands on the next working day.
      if (GetDayTypeForDate(sourceDate.Date) != CalendarDateType.WorkingDay)
        resultDate = NearestWorkingDay(sourceDate, direction).Date;

      for (int i = 0; i < Math.Abs(days); i++)
      {
        resultDate = NearestWorkingDay(resultDate, direction);
      }

      if (sourceDateIsLocal)
        resultDate = resultDate.ToUniversalTime();

      return resultDate;
    }

    /// <summary>
    /// Вычислить срок (выразить его в часах/днях/рабочих днях) (время будет отличаться в зависимости от типа)
    /// </summary>
    public DateTime CalculateTermForDate(DateTime sourceDate,
      long dateTimeAmount,
      PeriodType dateTimeType = PeriodType.WorkingDay,
      StartTermOn startTerm = StartTermOn.BeginCurDay,
      FinishTermOn finishTerm = FinishTermOn.FinishTermAtCurDay)
    {
      return CalculateTerm(sourceDate, dateTimeAmount, true, dateTimeType, startTerm, finishTerm);
    }

    /// <summary>
    /// Вычислить срок (выразить его в часах/днях/рабочих днях) (время будет отличаться в зависимости от типа)
    /// </summary>
    public DateTime CalculateTerm(DateTime sourceDate,
      long dateTimeAmount,
      PeriodType dateTimeType = PeriodType.WorkingDay,
      StartTermOn startTerm = StartTermOn.BeginCurDay,
      FinishTermOn finishTerm = FinishTermOn.FinishTermAtCurDay)
    {
      return CalculateTerm(sourceDate, dateTimeAmount, false, dateTimeType, startTerm, finishTerm);
    }

    /// <summary>
    /// The amount must be at least 1. For date-only input, hours and any start other than the
    /// current day are rejected.
    /// </summary>
    private DateTime CalculateTerm(DateTime sourceDate,
      long dateTimeAmount,
      bool isDate,
      PeriodType dateTimeType = PeriodType.WorkingDay,
      StartTermOn startTerm = StartTermOn.BeginCurDay,
      FinishTermOn finishTerm = FinishTermOn.FinishTermAtCurDay)
    {
      if (isDate && sourceDate.Date != sourceDate)
        throw new InvalidOperationException("Cannot use DateTime for Date.");
      if (isDate && dateTimeType is PeriodType.Hour)
        throw new InvalidOperationException("Cannot use Hours for Date.");
      if (isDate && startTerm is not StartTermOn.BeginCurDay)
        throw new InvalidOperationException($"Cannot use {startTerm} for Date.");

      // Минимальный срок с типом "час" для 9 - 18 в пятницу 28 июня будет равен: с пт 10:00 по пт 11:00 (1 час)
      // Минимальный срок с типом "день" будет иметь значение: с пт 10:00 по сб 0:00 (1 день)
      // Минимальный срок с типом "рабочий день" будет иметь значение: с пт 10:00 по пн 10:00 (1 день)

      if (dateTimeAmount < 1)
        throw new InvalidOperationException(
          string.Format(SystemErrors.InvalidTermValue, dateTimeAmount.ToString(), dateTimeType.ToString()));

      var result = sourceDate;

      DateTime CalcStartTermOn()
      {
        return startTerm switch
        {
          StartTermOn.BeginCurDay => result,
          StartTermOn.BeginNextWorkingDay => NextWorkingDay(result),
          StartTermOn.BeginNextDay => result.AddDays(1).Date,
          _ => throw new NotSupportedException(string.Format(SystemErrors.NotSupported, startTerm.ToString(),
            nameof(StartTermOn)))
        };
      }

      // For date-time input the start moves to end of day and one day is taken off the amount,
      // since that day is treated as already spent. The day-based "next day" start with a
      // next-working-day finish keeps the full amount.
      void ConfigureFullDayOffset()
      {
        if (!isDate)
        {
          result = ToEndOfDay(result, isDate, startTerm);
          // т.к. времени нет, до конца дня 1 секунда, но если идет расчет номера досье, то сдвигаем дату на количество необходимых дней
          if (startTerm is not StartTermOn.BeginNextDay
              || dateTimeType is not PeriodType.Day
              || finishTerm is not FinishTermOn.FinishTermAtNextWorkingDay)
            dateTimeAmount -= 1;
        }
      }

      var localSource = sourceDate;

      // 12 часов в UTC это 12 часов в любой таймзоне по факту. 
      // Для "дней" вычисляем дату на человеческом конце, возвращаем к "нулю"
      var resultIsLocal = false;
      // UTC values are converted to local time for the calculation and back to UTC at the end, so
      // day boundaries follow the local calendar.
      if (result.Kind == DateTimeKind.Utc && !isDate)
      {
        result = result.ToLocalTime();
        localSource = localSource.ToLocalTime();
        resultIsLocal = true;
      }


      switch (dateTimeType)
      {
        case PeriodType.WorkingDay:
          {
            var startTermDayType = GetDayTypeForDate(result.Date);
            if (startTermDayType is not CalendarDateType.WorkingDay)
            {
              if (startTermDayType is not CalendarDateType.WorkingDay)
              {
                result = NextWorkingDay(result, startTerm);
              }

              ConfigureFullDayOffset();
            }

            result = AddWorkingDays(result, dateTimeAmount);
            break;
          }
        case PeriodType.Day:
          {
            result = CalcStartTermOn();
            if (startTerm is StartTermOn.BeginNextDay or StartTermOn.BeginNextWorkingDay)
            {
              ConfigureFullDayOffset();
            }

            result = result.AddDays(dateTimeAmount);

            result = GetDayTypeForDate(result.Date) is CalendarDateType.WorkingDay
              ? result
              : finishTerm switch
              {
                FinishTermOn.FinishTermAtNextWorkingDay => NearestWorkingDay(result, NearDirection.Next),
                FinishTermOn.FinishTermAtPrevWorkingDay => ToEndOfDay(PreviousWorkingDay(result), isDate, null),
                FinishTermOn.FinishTermAtCurDay => result,
                _ => throw new NotSupportedException(string.Format(SystemErrors.NotSupported, finishTerm.ToString(),
                  nameof(FinishTermOn)))
              };

            // A term must end after its source; if day shifting lands on or before it, the end
            // moves to the next working day after the source.
            if (result <= localSource)
            {
              result = ToEndOfDay(NextWorkingDay(localSource), isDate, null);
            }

            break;
          }
        case PeriodType.Hour:
          result = CalcStartTermOn();
          result = result.AddHours(dateTimeAmount);
          break;
        default:
          throw new NotSupportedException(
            string.Format(SystemErrors.NotSupported, dateTimeType.ToString(), nameof(PeriodType)));
      }

      if (resultIsLocal)
        result = result.ToUniversalTime();

      return result;
    }

    /// <summary>
    /// Переводим дату в конец дня, если начальная точка расчета - не начало текущего дня и тип is dateTime
    /// </summary>
    /// <param name="dateTime"></param>
    /// <param name="isDate"></param>
    /// <returns></returns>
    private static DateTime ToEndOfDay(DateTime dateTime, bool isDate, StartTermOn? startTerm)
    {
      return !isDate && startTerm is not StartTermOn.BeginCurDay
        ? dateTime.ToEndOfDay()
        : dateTime;
    }

    /// <summary>
    /// Узнать начало следующего рабочего дня от sourceDate
    /// </summary>
    /// <param name="sourceDate"></param>
    /// <returns></returns>
    private DateTime NextWorkingDay(DateTime sourceDate, StartTermOn? startTerm = null)
    {
      var nextWorkingDay = NearestWorkingDay(sourceDate, NearDirection.Next);
      // With a current-day start the time of day is kept; otherwise the result is cut to midnight.
      return startTerm is StartTermOn.BeginCurDay ? nextWorkingDay : nextWorkingDay.Date;
    }

    /// <summary>
    /// Узнать начало предыдущего рабочего дня от sourceDate
    /// </summary>
    /// <param name="sourceDate"></param>
    /// <returns></returns>
    private DateTime PreviousWorkingDay(DateTime sourceDate)
    {
      return NearestWorkingDay(sourceDate, NearDirection.Previous).Date;
    }

    /// <summary>
    /// Accepts only midnight values, so callers must pass .Date.
    /// </summary>
    public CalendarDateType GetDayTypeForDate(DateTime day)
    {
      if (day.Date != day)
        throw new InvalidOperationException("Cannot use DateTime for Date.");

      var type = CalendarDateType.NoData;
      if (_content.ContainsKey(day))
        type = _content[day];
      if (type == CalendarDateType.NoData)
      {
        // Нет данных для конкретной даты. Смотрим обычный выходной:
        if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
          type = CalendarDateType.Weekend;
        else
          type = CalendarDateType.WorkingDay;
      }

      return type;
    }

    /// <summary>
    /// Количество дней / часов / рабочих дней между двумя датами
    /// </summary>
    /// <param name="start"></param>
    /// <param name="end"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public double BetweenForDate(DateTime start, DateTime end, PeriodType type = PeriodType.WorkingDay)
    {
      if (start.Date != start || end.Date != end)
        throw new InvalidOperationException("Cannot use DateTime for Date.");
      if (end < start)
        throw new ArgumentException(SystemErrors.CalendarStartDateOverEnd);

      switch (type)
      {
        case PeriodType.WorkingDay:
          int result = 0;
          while (start < end)
          {
            end = end.AddDays(-1);
            if (GetDayTypeForDate(end) == CalendarDateType.WorkingDay)
              result++;
          }

          return result;

        case PeriodType.Day:
          return (end - start).TotalDays;
        case PeriodType.Hour:
          return (end - start).TotalHours;
        default:
          throw new NotSupportedException(
            string.Format(SystemErrors.NotSupported, type.ToString(), nameof(PeriodType)));
      }
    }

    /// <summary>
    /// Never returns the source day itself, and loops until a working day is found, so a calendar
    /// with no working day in that direction never returns.
    /// </summary>
    private DateTime NearestWorkingDay(DateTime sourceDate, NearDirection direction)
    {
      var nextDate = sourceDate;

      var found = false;

      var shiftDirection = direction == NearDirection.Next ? 1 : -1;

      while (!found)
      {
        nextDate = nextDate.AddDays(shiftDirection);
        if (GetDayTypeForDate(nextDate.Date) == CalendarDateType.WorkingDay)
          found = true;
      }

      return nextDate;
    }

    private enum NearDirection
    {
      Next,
      Previous
    }
  }
}
