/*
 * Asset giving each location a light power value, held between 0 and 2 by the Inspector range.
 */
using UnityEngine;
using System.Collections.Generic;
using DRARITEC.DormeNo;

namespace DRARITEC.DormeNo.Data
{
    [CreateAssetMenuAttribute(menuName = "DB/LocLightPowerConfig")]
    public class LocLightPowerConfig : ScriptableObject
    {
        public List<LocationLight> LocationLightList;

        [System.Serializable]
        public class LocationLight
        {
            public Locations LocationName;
            [Range(0f, 2f)]
            public float LightPower;
        }
    }
}
