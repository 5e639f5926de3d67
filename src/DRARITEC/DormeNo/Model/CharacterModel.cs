/*
 * Holds one character's state (sleeping, active, enabled, paused, visibility, location and
 * position) and owns its CharacterEnergy. Changes to these states raise ActiveStateChanged, which
 * the energy uses to re-snapshot its baseline. In turn, the energy calls Sleep when it reaches
 * empty and Wakeup when it reaches full.
 */
using System;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;

namespace DRARITEC.DormeNo.Model
{
    public class CharacterModel : IDisposable
    {
        [JsonProperty]
        public bool IsSleeping { get; private set; }

        private float _sleepThreshold;

        public CharacterType CharacterType { get; set; }

        public CharacterEnergy Energy { get; private set; }

        private bool _isActive;
        /// <summary>
        /// Raises ActiveStateChanged only on a real change, whereas IsPaused below raises it on
        /// every assignment.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value)
                    return;
                _isActive = value;
                OnActiveStateChanged();
            }
        }

        private bool _isLocked;


        /// <summary>
        /// Energy.Init loads the stored durations, subscribes to state changes and applies recovery
        /// for the time since the stored timestamp.
        /// </summary>
        public void Init()
        {
            if (Energy == null)
                Energy = new CharacterEnergy(this);

            Energy.Init();
        }

        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set 
            {
                _isEnabled = value; 
            }
        }

        [JsonProperty]
        private bool _isVisible;
        [JsonIgnore]
        public bool IsVisible
        {
            get { return _isVisible; }
            set 
            {
                _isVisible = value; 
            }
        }

        /// <summary>
        /// The event fires while _isEnabled is still false, so handlers see the pre-change state;
        /// Disable does the same in reverse.
        /// </summary>
        public void Enable()
        {
            if (_isEnabled)
                return;
            OnActiveStateChanged();
            _isEnabled = true;
        }

        private bool _isPaused;
        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                _isPaused = value;
                OnActiveStateChanged();
            }
        }

        public void Disable()
        {
            if (!_isEnabled)
                return;
            OnActiveStateChanged();

            _isEnabled = false;

        }

        public Locations Location { get; set; }
        public Vector3 _position;

        public Vector3 Position
        {
            get { return _position; }
            set
            {
                if (!_isEnabled)
                    return;
                _position = value;
            }
        }

        /// <summary>
        /// Enables the character only long enough to write the portal position past the disabled
        /// guard, then leaves it disabled whatever its earlier state; moving to the current
        /// location does nothing.
        /// </summary>
        public void ChangeLocation(Locations newLocation, Vector3 portalPosition)
        {
            if (newLocation == Location)
                return;
            
            Enable();
            Location = newLocation;
            Position = portalPosition;
            Disable();

            OnLocationChanged();
        }

        public CharacterModel()
        {
            Energy = new CharacterEnergy(this);
        }

        public event Action LocationChanged;

        private void OnLocationChanged()
        {
            var handler = LocationChanged;
            if (handler != null) handler();
        }

        public event Action<CharacterModel> ActiveStateChanged;

        private void OnActiveStateChanged()
        {
            var handler = ActiveStateChanged;
            if (handler != null) handler(this);
        }

        public event Action<CharacterModel> FallenAsleep;

        private void OnOnFallenAsleep()
        {
            var handler = FallenAsleep;
            if (handler != null) handler(this);
        }

        public event Action<CharacterModel> WokeUp;

        private void OnWokeUp()
        {
            var handler = WokeUp;
            if (handler != null) handler(this);
        }

        /// <summary>
        /// Raises FallenAsleep, then ActiveStateChanged, then a second ActiveStateChanged through
        /// IsActive if the character was active.
        /// </summary>
        public void Sleep()
        {
            if (IsSleeping)
                return;

            Debug.Log(CharacterType + " is fallen asleep");
            IsSleeping = true;
            OnOnFallenAsleep();
            OnActiveStateChanged();
            IsActive = false;
        }

        /// <summary>
        /// Enable raises ActiveStateChanged only if the character was disabled, and IsActive is
        /// left unchanged.
        /// </summary>
        public void Wakeup()
        {
            if (!IsSleeping)
                return;
            IsSleeping = false;
            Debug.Log(CharacterType + " is woke up");
            Enable();
            OnWokeUp();
            OnActiveStateChanged();
        }

        /// <summary>
        /// Disposing the energy takes its final snapshot and unsubscribes it from this model.
        /// </summary>
        public void Dispose()
        {
            Energy.Dispose();
        }
    }
}
