/*
 * Holds one AnimationCurve in a ScriptableObject, so it can be stored as an asset.
 */
using UnityEngine;
namespace DRARITEC.DormeNo.Minigames
{
    public class StorableAnimationCurve : ScriptableObject
    {
        public AnimationCurve Curve;
    }
}
