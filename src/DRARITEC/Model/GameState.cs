/*
 * Plain data that GameModel serializes as one JSON object; the lists and the offer start non-null
 * so that a new state can be filled in at once.
 */
using System;
using System.Collections.Generic;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.Model;
using UnityEngine;

namespace DRARITEC.Model
{
    // Everything about a player's progress that survives a restart; GameModel saves it as JSON.
    public class GameState
    {
        public List<CharacterModel> Characters = new List<CharacterModel>();
        public List<MiniGameModel> Games = new List<MiniGameModel>();
        public List<ComicsModel> ComicsState = new List<ComicsModel>();

        public Locations LastOpenedLocation { get; set; }
        public CharacterType LastActiveCharacter { get; set; }
        public Vector3 LastActiveCharacterPosition { get; set; }
        public Locations LastActiveCharacterLocation { get; set; }

        /// <summary>
        /// Counts the distinct launch days after the first one.
        /// </summary>
        public int DaysCounter;
        /// <summary>
        /// Holds only the UTC date of the latest day played; it stays at its default value until
        /// the first launch.
        /// </summary>
        public DateTime LastPlayedDay;

        public DiscountOfferInfo DiscountOfferInfo = new DiscountOfferInfo();
    }
}
