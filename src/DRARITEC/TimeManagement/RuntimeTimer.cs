/*
 * Runs delayed callbacks keyed by the delegate itself. Invoke stores a due time of now plus the
 * delay, replacing any earlier entry for the same delegate, and Cancel removes it. TimerUpdater
 * persists across scene loads and calls Update each frame, which fires each callback whose due
 * time has passed once, removing it first.
 */
using System;
using System.Collections.Generic;
using UnityDI;
using UnityDI.SceneObjectBinding;

namespace DRARITEC.TimeManagement
{
    public class RuntimeTimer : IRuntimeTimer
    {
        private readonly Dictionary<Action, DateTime> _runtimeTimersDic = new Dictionary<Action, DateTime>();

        [Dependency]
        public ICurrentTimeProvider CurrentTimeProvider
        {
            get; set;
        }

        public void Invoke(Action action, float delay)
        {
            // Delegates that compare equal, with the same method and target, share one entry, so
            // scheduling again moves the due time rather than adding a second call.
            _runtimeTimersDic[action] = CurrentTimeProvider.CurrentTimeUtc.AddSeconds(delay);
        }

        public void Cancel(Action action)
        {
            if (_runtimeTimersDic.ContainsKey(action))
            {
                _runtimeTimersDic.Remove(action);
            }
        }

        public void Update()
        {
            ProcessRuntimeTimers();
        }

        private void ProcessRuntimeTimers()
        {
            // Read once per pass; a callback whose due time equals this value waits for a later
            // pass, as the comparison is strict.
            var time = CurrentTimeProvider.CurrentTimeUtc;
            // Keys are gathered first because removing from a dictionary while enumerating it
            // throws InvalidOperationException.
            var removedKeys = new List<Action>();
            foreach (var timer in _runtimeTimersDic)
            {
                if (timer.Value < time)
                {
                    removedKeys.Add(timer.Key);
                }
            }
            foreach (var key in removedKeys)
            {
                // Checked again because an earlier callback in this pass may have cancelled or
                // moved this key.
                if (!_runtimeTimersDic.ContainsKey(key) || _runtimeTimersDic[key] >= time)
                {
                    continue;
                }
                // Removed before invoking so the callback can schedule itself again through
                // Invoke.
                _runtimeTimersDic.Remove(key);
                key?.Invoke();
            }
        }
    }

    public class TimerUpdater : SceneObject
    {
        [Dependency]
        public IRuntimeTimer RunTimeTimer { get; set; }

        public void Start()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void Update()
        {
            RunTimeTimer.Update();
        }
    }
}
