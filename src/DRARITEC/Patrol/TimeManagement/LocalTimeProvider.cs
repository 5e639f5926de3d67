/*
 * Gives the device's local clock time on each call.
 */
using System;

namespace DRARITEC.Patrol.TimeManagement
{
    public class LocalTimeProvider : ILocalTimeProvider
    {
        public DateTime GetLocalTime()
        {
            return DateTime.Now;
        }

    }
}
