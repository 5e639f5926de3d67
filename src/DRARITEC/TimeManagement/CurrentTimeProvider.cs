/*
 * Reads the current time from DraritecUnbiasedTime on every access; OnOffsetChange starts with an
 * empty handler so it is never null.
 */
using System;

namespace DRARITEC.TimeManagement
{
    public class CurrentTimeProvider : ICurrentTimeProvider
    {
        public event Action<long> OnOffsetChange = x => { };
        public DateTime CurrentTimeUtc { get { return DraritecUnbiasedTime.Instance.Now(); } }
    }
}
