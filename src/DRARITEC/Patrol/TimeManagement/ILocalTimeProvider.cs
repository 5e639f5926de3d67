using System;

namespace DRARITEC.Patrol.TimeManagement
{
    public interface ILocalTimeProvider
    {
        DateTime GetLocalTime();
    }
}
