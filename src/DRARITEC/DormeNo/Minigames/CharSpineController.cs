/*
 * Mirrors Simon's animation-flag broadcasts onto one Spine character: each named flag is written
 * into its handler, subscribed from Start until OnDestroy.
 */
using UnityEngine;

namespace DRARITEC.DormeNo.Minigames
{
    public class CharSpineController : MonoBehaviour
    {
        [SerializeField] private ControllerSpineAnimation _char;
        void Start()
        {
            Simon.OnAnimChar += AnimChar;
        }

        void OnDestroy()
        {
            Simon.OnAnimChar -= AnimChar;
        }

        void AnimChar(string name, bool isValue)
        {
            _char.Handler[name] = isValue;
        }
    }
}
