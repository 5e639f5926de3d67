/*
 * Contract for running an action after a delay, cancelling it by its delegate, and updating.
 */
using System;

namespace DRARITEC.TimeManagement
{
    public interface IRuntimeTimer
    {
        void Invoke(Action action, float delay);

        void Cancel(Action action);

        void Update();
    }
}
