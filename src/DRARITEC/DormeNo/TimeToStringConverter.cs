/*
 * Formats a seconds count as colon-separated two-digit fields, adding a days field only from one
 * full day up. Example: 90061 gives "01:01:01:01" and 3725 gives "01:02:05".
 */
using System;
using System.Text;

namespace DRARITEC.DormeNo
{
    public static class TimeToStringConverter
    {
        public static string SecondsToString(int seconds)
        {
            var sb = new StringBuilder();

            var time = TimeSpan.FromSeconds(seconds);

            if (time.Days > 0)
            {
                sb.Append($"{time.Days:00}" + ":");
            }

            sb.Append($"{time.Hours:00}" + ":");
            sb.Append($"{time.Minutes:00}" + ":");
            sb.Append($"{time.Seconds:00}");

            return sb.ToString();
        }
    }
}
