using System;

namespace GeServerAgent.Model.Service.ApiTask.Expedition
{
    /// <summary>Dates of the expedition counts' resets.</summary>
    public static class DateTimeExtensions
    {
        /// <summary>The day of the week that starts on startOfWeek and holds the date: Monday for a Sunday, with Monday as the start.</summary>
        public static DateTime StartOfWeek(this DateTime date, DayOfWeek startOfWeek)
        {
            var days = (7 + (date.DayOfWeek - startOfWeek)) % 7;
            return date.AddDays(-days).Date;
        }
    }
}
