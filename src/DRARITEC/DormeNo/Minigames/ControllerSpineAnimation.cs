using System;
using System.Collections.Generic;
using UnityEngine;

namespace DRARITEC.DormeNo.Minigames
{
    // Plays a Spine skeleton's animations as states driven by flags, as an Animator's bools do: a state starts
    // when its flag is raised, runs its clip length, loops while the flag stays up and is left once it is down.
    public class ControllerSpineAnimation : MonoBehaviour
    {
        [Serializable]
        public class State
        {
            public string Name;
            public string Flag;
            public float Length = 0.3f;
        }

        public class StateHandler
        {
            internal readonly Dictionary<string, bool> Flags = new Dictionary<string, bool>();
            internal readonly Dictionary<string, Action> LeaveHandlers = new Dictionary<string, Action>();

            public bool this[string flag]
            {
                get { bool value; return Flags.TryGetValue(flag, out value) && value; }
                set { Flags[flag] = value; }
            }

            public void AddLeaveHandler(string stateName, Action handler)
            {
                Action old;
                LeaveHandlers.TryGetValue(stateName, out old);
                LeaveHandlers[stateName] = old + handler;
            }
        }

        [SerializeField] private State[] _states = new State[0];

        private readonly StateHandler _handler = new StateHandler();
        private State _current;
        private float _time;

        public StateHandler Handler
        {
            get { return _handler; }
        }

        public string CurrentState
        {
            get { return _current != null ? _current.Name : null; }
        }

        public void StartAnimation(string flag)
        {
            _handler[flag] = true;
        }

        public void ClearAnimation()
        {
            foreach (var flag in new List<string>(_handler.Flags.Keys))
                _handler[flag] = false;
        }

        // Runs in the animation pass, after the frame's scripts, so a flag raised and cleared within a frame still
        // starts its state. An earlier state in the list cuts a later one short.
        private void LateUpdate()
        {
            var wanted = Array.Find(_states, s => _handler[s.Flag]);
            if (_current != null)
            {
                _time += Time.deltaTime;
                if (Array.IndexOf(_states, wanted) < 0 || Array.IndexOf(_states, wanted) >= Array.IndexOf(_states, _current))
                {
                    if (_time < _current.Length)
                        return;
                    _time = 0;
                    if (_handler[_current.Flag])
                        return;
                }
                var left = _current;
                _current = null;
                Action leave;
                if (_handler.LeaveHandlers.TryGetValue(left.Name, out leave) && leave != null)
                    leave();
            }
            _current = wanted;
            _time = 0;
        }
    }
}
