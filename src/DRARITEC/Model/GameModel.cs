/*
 * Holds the one GameState object the class works on. OnInjected loads it from PlayerPrefs or
 * builds a new one from GameSettings, adds any missing mini-game and comics entries, and counts a
 * new day. Character switching, pausing and the XML energy and offer settings then change that
 * state, and ChangeCharacter, Pause and the offer settings save it. A GameModelLifetime object
 * saves again when the app goes to the background or quits. OnInjected must run first, since
 * GameState is null until then.
 */
using System;
using System.Linq;
using System.Xml;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.Data;
using DRARITEC.DormeNo.Model;
using DRARITEC.TimeManagement;
using Newtonsoft.Json;
using UnityDI;
using UnityEngine;

namespace DRARITEC.Model
{
    // The player's game state and the active character; the state is kept in PlayerPrefs as JSON.
    public class GameModel : IDependent
    {
        private const string StateKey = "GameState";

        // Set before any CharacterModel exists: CharacterEnergy reads it in its constructor.
        public static ICurrentTimeProvider TimeProvider = new CurrentTimeProvider();

        /// <summary>
        /// Must be injected before OnInjected runs, because a new state reads StartPosition and
        /// CharacterLocPoints from it.
        /// </summary>
        [Dependency]
        public GameSettings GameSettings { get; set; }

        public GameState GameState { get; private set; }

        public Locations CurrentLocation { get; set; }

        // The active character, or the last active one while it sleeps.
        public CharacterModel ActiveCharacter
        {
            // Takes the first entry flagged IsActive; the result is null only when no entry is
            // flagged and no entry has the LastActiveCharacter type.
            get { return GameState.Characters.FirstOrDefault(c => c.IsActive) ?? GetCharacterModelByType(GameState.LastActiveCharacter); }
        }

        /// <summary>
        /// ChangeCharacter does not raise this event; OnCharacterChanging is its only trigger here.
        /// </summary>
        public event Action<CharacterType> CharacterChanging;

        public event Action<CharacterType, CharacterType> CharacterChanged;

        public void OnInjected()
        {
            // PlayerPrefs.GetString returns an empty string for a missing key, and an empty string
            // selects a new state.
            var json = PlayerPrefs.GetString(StateKey);
            GameState = string.IsNullOrEmpty(json) ? NewState() : JsonConvert.DeserializeObject<GameState>(json);
            AddMissing();

            var today = TimeProvider.CurrentTimeUtc.Date;
            // The counter rises by one on a launch on a new UTC day, however many days have
            // passed, so three days away adds 1, not 3; a default date, meaning no day was ever
            // recorded, is only set and not counted.
            if (GameState.LastPlayedDay != today)
            {
                if (GameState.LastPlayedDay != default(DateTime))
                    GameState.DaysCounter++;
                GameState.LastPlayedDay = today;
            }

            CurrentLocation = GameState.LastOpenedLocation;
            new GameObject("GameModelLifetime").AddComponent<GameModelLifetime>().Model = this;
        }

        private GameState NewState()
        {
            var state = new GameState { LastActiveCharacterPosition = GameSettings.StartPosition };
            // These are the rest points for the starting location; when none are listed, every
            // character starts at StartPosition.
            var points = GameSettings.CharacterLocPoints.FirstOrDefault(p => p.Location == state.LastOpenedLocation);
            foreach (CharacterType type in Enum.GetValues(typeof(CharacterType)))
            {
                // The index is the character's place in enum order. The active character and any
                // character past the end of the list use StartPosition: with two points, the third
                // character gets StartPosition, and if the active one is first, point 0 goes
                // unused.
                var index = state.Characters.Count;
                var position = type == state.LastActiveCharacter || points == null || index >= points.Positions.Count
                    ? GameSettings.StartPosition : points.Positions[index];
                state.Characters.Add(new CharacterModel { CharacterType = type, Location = state.LastOpenedLocation, Position = position, IsVisible = true });
            }
            return state;
        }

        // Enum members added after a state was saved get their entries too.
        private void AddMissing()
        {
            // Entries are matched by type, so saved progress is kept; the Empty members get no
            // entry.
            foreach (MiniGame game in Enum.GetValues(typeof(MiniGame)))
                if (game != MiniGame.Empty && GameState.Games.All(g => g.MiniGameType != game))
                    GameState.Games.Add(new MiniGameModel { MiniGameType = game });
            foreach (Comics comics in Enum.GetValues(typeof(Comics)))
                if (comics != Comics.Empty && GameState.ComicsState.All(c => c.ComicsType != comics))
                    GameState.ComicsState.Add(new ComicsModel { ComicsType = comics });
        }

        public void Save()
        {
            // The whole state, character models included, goes into one string, and
            // PlayerPrefs.Save then writes it to disk at once.
            PlayerPrefs.SetString(StateKey, JsonConvert.SerializeObject(GameState));
            PlayerPrefs.Save();
        }

        public CharacterModel GetCharacterModelByType(CharacterType type)
        {
            return GameState.Characters.FirstOrDefault(c => c.CharacterType == type);
        }

        public void OnCharacterChanging(CharacterType newCharacter)
        {
            if (CharacterChanging != null)
                CharacterChanging(newCharacter);
        }

        // The new character takes over where the previous one stood; the previous one leaves the
        // world and recovers there.
        public void ChangeCharacter(CharacterType newCharacter)
        {
            // Read before any flag changes, because once IsActive is cleared, ActiveCharacter
            // would resolve through LastActiveCharacter instead.
            var previous = ActiveCharacter;
            GameState.LastActiveCharacterPosition = previous.Position;
            GameState.LastActiveCharacterLocation = previous.Location;
            previous.IsActive = false;
            previous.Disable();

            var character = GetCharacterModelByType(newCharacter);
            character.Enable();
            // The location comes from CurrentLocation, while the position comes from the outgoing
            // character further down.
            character.Location = CurrentLocation;
            character.IsActive = true;
            // Both flags are set before CharacterChanged is raised, so its handlers already see
            // the new character as ActiveCharacter.
            GameState.LastActiveCharacter = newCharacter;

            // Raised while the new character still holds its rest point, so the views free that point.
            if (CharacterChanged != null)
                CharacterChanged(previous.CharacterType, newCharacter);

            character.Position = GameState.LastActiveCharacterPosition;
            Save();
        }

        public void Pause()
        {
            foreach (var character in GameState.Characters)
                character.IsPaused = true;
            Save();
        }

        public void Play()
        {
            foreach (var character in GameState.Characters)
                character.IsPaused = false;
            ActiveCharacter.Enable();
        }

        // <EnergySettings TimeToSleep="seconds" TimeToRecover="seconds" />
        public void OnEnergySettingsLoaded(string xml)
        {
            var root = Parse(xml);
            // Parsed with the invariant culture, so "1.5" means 1.5 on any device locale; a
            // missing attribute reads as an empty string, and float.Parse throws on it.
            var timeToSleep = float.Parse(root.GetAttribute("TimeToSleep"), System.Globalization.CultureInfo.InvariantCulture);
            var timeToRecover = float.Parse(root.GetAttribute("TimeToRecover"), System.Globalization.CultureInfo.InvariantCulture);
            foreach (var character in GameState.Characters)
                character.Energy.RefreshEnergySettings(timeToSleep, timeToRecover);
        }

        // <OfferSettings Life="s" ExtraLife="s" CooldownFrom="days" CooldownTo="days" DaysToShow="days" />
        public void OnOfferSettingsLoaded(string xml)
        {
            var root = Parse(xml);
            var offer = GameState.DiscountOfferInfo;
            foreach (XmlAttribute attribute in root.Attributes)
            {
                // Attributes are matched by name to the public fields of DiscountOfferInfo and
                // converted to each field's type; names that match no field are skipped.
                var field = typeof(DiscountOfferInfo).GetField(attribute.Name);
                if (field != null)
                    field.SetValue(offer, Convert.ChangeType(attribute.Value, field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
            }
            Save();
        }

        private static XmlElement Parse(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        // Saves the state when the app goes to the background or quits.
        private class GameModelLifetime : MonoBehaviour
        {
            /// <summary>
            /// Assigned right after AddComponent, which has already run Awake, so only the later
            /// pause and quit callbacks use it.
            /// </summary>
            public GameModel Model;

            private void Awake()
            {
                DontDestroyOnLoad(gameObject);
            }

            private void OnApplicationPause(bool paused)
            {
                if (!paused)
                    return;
                // Setting IsPaused again is a state change: each CharacterEnergy snapshots its energy for the save.
                foreach (var character in Model.GameState.Characters)
                    character.IsPaused = character.IsPaused;
                Model.Save();
            }

            private void OnApplicationQuit()
            {
                Model.Save();
            }
        }
    }
}
