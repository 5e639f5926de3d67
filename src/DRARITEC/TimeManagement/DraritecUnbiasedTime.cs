using System;
using UnityEngine;

namespace DRARITEC.TimeManagement
{
    // UTC clock anchored once per run and advanced by the engine's real-time counter, so changing the
    // device clock while the game runs does not move it.
    public class DraritecUnbiasedTime
    {
        private static DraritecUnbiasedTime _instance;

        private DateTime _origin;
        private float _lastRealtime;

        public static DraritecUnbiasedTime Instance
        {
            get
            {
                // A real-time counter that went back means a new run: anchor again.
                if (_instance == null || Time.realtimeSinceStartup < _instance._lastRealtime)
                    _instance = new DraritecUnbiasedTime { _origin = DateTime.UtcNow.AddSeconds(-Time.realtimeSinceStartup) };
                return _instance;
            }
        }

        public DateTime Now()
        {
            _lastRealtime = Time.realtimeSinceStartup;
            return _origin.AddSeconds(_lastRealtime);
        }
    }
}
