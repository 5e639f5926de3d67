/*
 * Asset storing bounds by scene name, with an insert-or-update writer and a lookup by name.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using DRARITEC.DormeNo;

namespace DRARITEC.DormeNo.Data
{
    [CreateAssetMenuAttribute(menuName = "DB/LocBounds")]
    public class LocBounds : ScriptableObject
    {
        public List<LocationBounds> LocBoundsList;

        [System.Serializable]
        public class LocationBounds
        {
            public string SceneName;
            public Bounds Bounds;
        }

        /// <summary>
        /// Updates the first entry whose SceneName matches, or appends a new one. Repeated writes
        /// for the same name therefore keep one entry.
        /// </summary>
        public void WriteLocationBounds(string name, Bounds bounds)
        {
            var currBounds = ReadLocBoundByName(name);
            if (currBounds != null)
            {
                currBounds.SceneName = name;
                currBounds.Bounds = bounds;
            }
            else
            {
                LocBoundsList.Add(new LocationBounds { Bounds = bounds, SceneName = name });
            }
        }

        /// <summary>
        /// Returns the first match, or null when no entry has that name. Later duplicates are never
        /// read.
        /// </summary>
        public LocationBounds ReadLocBoundByName(string name)
        {
            return LocBoundsList.FirstOrDefault(x => x.SceneName == name);
        }
    }
}
