/*
 * Derives a character's energy in 0-1 from the time since its last active-state change instead of
 * ticking it. A baseline amount and timestamp are re-snapped whenever the character raises
 * ActiveStateChanged. UpdateEnergy then adds recovery over TimeToFullRecover seconds while the
 * character is disabled or sleeping, waking it at full. While it is active, energy drains over
 * TimeToEmpty seconds and the character is put to sleep near zero. The two durations live in
 * ZPlayerPrefs, not in the JSON.
 */
using System;
using DRARITEC.Model;
using Newtonsoft.Json;
using UnityEngine;

namespace DRARITEC.DormeNo.Model
{
    public class CharacterEnergy : IDisposable
    {
        public DateTime TimeSinceLastActiveStateChanged;
        [JsonProperty] private float _amount;
        [JsonProperty] private float _lastEnergyAmount = 1f;

        [JsonIgnore]
        public float TimeToFullRecover = 600f;
        [JsonIgnore]
        public float TimeToEmpty = 1800f;

        private IDisposable _disposableSubscription;

        private CharacterModel _character;

        [JsonIgnore]
        public float Amount { get { return _amount; } }
        
        private bool IsAppPaused
        {
            get
            {
                return DRARITEC.Market.MarketController.AppPause || DRARITEC.Banner.NormeNoSystem.AppPause;
            }
        }

        /// <summary>
        /// When true, the next UpdateEnergy writes two debug log lines and then clears it.
        /// </summary>
        public bool _a = true;

        public CharacterEnergy(CharacterModel character)
        {
            _character = character;
            TimeSinceLastActiveStateChanged = GameModel.TimeProvider.CurrentTimeUtc;
        }

        public void UpdateEnergy()
        {
            var diff = GameModel.TimeProvider.CurrentTimeUtc - TimeSinceLastActiveStateChanged;

            if (_a)
            {
                Debug.Log(string.Format("DebugUpdateEnergy for {0}. Current time = {1}, LastActiveTime = {5}, diff = {7}, IsEnabled = {2}, IsSleeping = {3}, IsPaused = {4}, IsActive = {6}",
                    _character.CharacterType, GameModel.TimeProvider.CurrentTimeUtc, _character.IsEnabled, _character.IsSleeping, _character.IsPaused, TimeSinceLastActiveStateChanged, _character.IsActive, diff.TotalSeconds));
            }

            if (_character != null)
            {
                // Checked first, so a paused, awake character holds its baseline while the app
                // runs, whatever its enabled state.
                if (!IsAppPaused && _character.IsPaused && !_character.IsSleeping) // для сохранения при возврате из паузы
                {
                    _amount = _lastEnergyAmount;
                }
                else if (!_character.IsEnabled || _character.IsSleeping)
                {
                    // Example: baseline 0.4, 300 s elapsed and TimeToFullRecover 600 give 0.4 +
                    // 0.5 = 0.9.
                    var diffCoef = (float)diff.TotalSeconds / TimeToFullRecover;
                    _amount = Mathf.Clamp01(_lastEnergyAmount + Mathf.Clamp01(diffCoef));
                    if (_amount >= 1)
                    {
                        _character.Wakeup();
                    }
                }
                else if (_character.IsActive)
                {
                    // Example: baseline 0.5, 900 s elapsed and TimeToEmpty 1800 give 0.5 - 0.5 =
                    // 0, which also puts the character to sleep.
                    var diffCoef = (float)diff.TotalSeconds / TimeToEmpty;
                    _amount = Mathf.Clamp01(_lastEnergyAmount - Mathf.Clamp01(diffCoef));
                    if (_amount <= 0.01)
                    {
                        // Zeroing before Sleep matters: Sleep raises ActiveStateChanged, whose
                        // handler snaps the baseline to this amount.
                        _amount = 0;
                        _character.Sleep();
                    }
                }
                if (_a)
                {
                    Debug.Log(String.Format("DebugUpdateEnergy _amount = {0} _lastEnergyAmount = {1}", _amount, _lastEnergyAmount));
                    _a = false;
                }
            }
            _amount = Mathf.Clamp01(_amount);
        }


        /// <summary>
        /// For debug
        /// </summary>
        public void Add(float amount)
        {
            // Changes the baseline rather than Amount, so the effect shows on the next
            // UpdateEnergy.
            _lastEnergyAmount = Mathf.Clamp01(_lastEnergyAmount + amount);
        }

        /// <summary>
        /// timeToSleep becomes TimeToEmpty, and both values persist under keys that Init reads
        /// back.
        /// </summary>
        public void RefreshEnergySettings(float timeToSleep, float timeToRecover)
        {
            TimeToEmpty = timeToSleep;
            TimeToFullRecover = timeToRecover;
            ZPlayerPrefs.SetFloat("TimeToSleep", timeToSleep);
            ZPlayerPrefs.SetFloat("TimeToRecover", timeToRecover);
        }

        public void Init()
        {
            if (ZPlayerPrefs.HasKey("TimeToSleep"))
            {
                TimeToEmpty = ZPlayerPrefs.GetFloat("TimeToSleep");
            }
            if (ZPlayerPrefs.HasKey("TimeToRecover"))
            {
                TimeToFullRecover = ZPlayerPrefs.GetFloat("TimeToRecover");
            }
            _character.ActiveStateChanged += CharacterActiveStateChanged;
            // Time elapsed since the stored timestamp always counts as recovery here, and the
            // result becomes the new baseline.
            var diff = GameModel.TimeProvider.CurrentTimeUtc - TimeSinceLastActiveStateChanged;
            var diffCoef = (float)diff.TotalSeconds / TimeToFullRecover;
            _amount = Mathf.Clamp01(_lastEnergyAmount + Mathf.Clamp01(diffCoef));
            _lastEnergyAmount = _amount;
        }

        private void CharacterActiveStateChanged(CharacterModel characterModel)
        {
            _lastEnergyAmount = _amount;
            TimeSinceLastActiveStateChanged = GameModel.TimeProvider.CurrentTimeUtc;
        }

        /// <summary>
        /// Takes a final snapshot of amount and time before detaching from the character.
        /// </summary>
        public void Dispose()
        {
            CharacterActiveStateChanged(null);

            _character.ActiveStateChanged -= CharacterActiveStateChanged;

            if (_disposableSubscription != null)
                _disposableSubscription.Dispose();
        }
    }

}
