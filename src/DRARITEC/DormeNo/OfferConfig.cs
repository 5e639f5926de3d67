/*
 * Asset holding offer settings: two start values and a set of icons for the IMooltOffer entry.
 */
using UnityEngine;

namespace DRARITEC.DormeNo
{
    [CreateAssetMenuAttribute(menuName = "DB/OfferConfig")]
    public class OfferConfig : ScriptableObject
    {
        public MooltOffer IMooltOffer;

        [System.Serializable]
        public class MooltOffer
        {
            public float FirstStart;
            public float SecondStart;
            public Sprite[] Icons;
        }
    }
}
