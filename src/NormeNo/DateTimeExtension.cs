/*
 * Converts a DateTime to whole seconds since the Unix epoch as an int, dropping fractions.
 */
using System;

namespace NormeNo {
    public static class DateTimeExtension {
        private static readonly DateTime _origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static int ToUnixTimestamp(this DateTime dateTime) {
            return (int) (dateTime - _origin).TotalSeconds;
        }   
    }
}
