/*
 * Inspector-edited asset holding the start position, per-location character spawn positions with a
 * cap on active characters, and portal placements by location.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DRARITEC.DormeNo.Data
{
    [CreateAssetMenuAttribute(menuName = "DB/GameSettings")]
    public class GameSettings : ScriptableObject
    {
        public Vector3 StartPosition;
        public List<CharacterLocPoint> CharacterLocPoints;
        public List<PortalSettings> PortalsSettings;

        [System.Serializable]
        public class CharacterLocPoint
        {
            public int MaxActiveCharacter;
            public Locations Location;
            public List<Vector3> Positions;
        }

        [System.Serializable]
        public class PortalSettings
        {
            public Locations Location;
            public Portals Portal;
            public Vector3 Position;
        }
    }
}
