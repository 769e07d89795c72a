/*
 * Converts between DateTime and dates stored as yyyyMMdd integers or strings, and parses
 * time-of-day strings. A zero integer, a blank string and DateTime.MinValue all stand for "no
 * date" in both directions. ToDate and ToIntFromDate are inverses for real dates.
 */
using api.Models;
using Microsoft.AspNetCore.Authorization;

namespace api.Helpers
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// The first four digits are the year, the next two the month and the next two the day.
        /// Fewer than eight digits throw from Substring. An impossible month or day throws from the
        /// DateTime constructor.
        /// </summary>
        public static DateTime ToDate(this Int32 date)
        {
            if (date == 0) return DateTime.MinValue;
            string dateString = date.ToString();
            int year = int.Parse(dateString.Substring(0, 4));
            int month = int.Parse(dateString.Substring(4, 2));
            int day = int.Parse(dateString.Substring(6, 2));

            return new DateTime(year, month, day);
        }
        public static DateTime ToDate(this string date)
        {
            if (string.IsNullOrWhiteSpace(date)) return DateTime.MinValue;
            // Only slashes are removed, so "yyyy/MM/dd" works, but other separators such as dashes
            // stay in and make the parse throw. Characters after the eighth are ignored.
            date = date.Replace("/", "");
            string dateString = date.ToString();
            int year = int.Parse(dateString.Substring(0, 4));
            int month = int.Parse(dateString.Substring(4, 2));
            int day = int.Parse(dateString.Substring(6, 2));

            return new DateTime(year, month, day);
        }
        public static TimeSpan ToTime(this string time)
        {
            if (string.IsNullOrWhiteSpace(time)) return TimeSpan.Zero;
            // Throws a FormatException for text that TimeSpan cannot parse. Only blank input gets
            // the zero fallback.
            return TimeSpan.Parse(time);

        }
        public static Int32 ToIntFromDate(this DateTime date)
        {
            if (date == DateTime.MinValue) return 0;
            // The yyyyMMdd format gives numbers whose numeric order matches date order, so callers
            // can compare them with <= and >=.
            return Int32.Parse(date.ToString("yyyyMMdd"));
        }

        public static DateTime CombineDateAndTime(DateTime date, TimeSpan time)
        {
            // The time part of date is dropped before time is added, and a time of 24 hours or
            // more carries into the following days.
            return date.Date.Add(time);
        }

    }
}
