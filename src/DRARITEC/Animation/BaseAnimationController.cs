using UnityEngine;

namespace DRARITEC.Animation
{
    // A character model's own animation driver; CharacterView switches it off while the model is hidden.
    public class BaseAnimationController : MonoBehaviour
    {
    }
}
