using System;

namespace DRARITEC.TimeManagement
{
    public interface ICurrentTimeProvider
    {
        event Action<long> OnOffsetChange;

        DateTime CurrentTimeUtc { get; }
    }
}
