namespace GeServerAgent.Utility
{
    /// <summary>
    /// Time helpers for the screens' countdowns.
    /// </summary>
    public static class DateTimeUtil
    {
        public struct HourMinute
        {
            public int Hour;
            public int Minutes;

            public HourMinute(int hour, int minutes)
            {
                Hour = hour;
                Minutes = minutes;
            }
        }

        /// <summary>Whole hours and the minutes left over in a span of seconds.</summary>
        public static HourMinute GetHourMinute(int seconds)
        {
            return GetHourMinuteFromMinute(seconds / 60);
        }

        /// <summary>Whole hours and the minutes left over in a span of minutes.</summary>
        public static HourMinute GetHourMinuteFromMinute(int minutes)
        {
            return new HourMinute(minutes / 60, minutes % 60);
        }
    }
}
