/*
 * Base screen type: an injected controller plus empty Open and Close hooks.
 */
using UnityDI.SceneObjectBinding;
using UnityDI;

namespace DRARITEC.UI
{
    public class Interface : SceneObject
    {
        [Dependency]
        public BaseUiController UIController { get; set; }

        public virtual void Open() {}
        public virtual void Close() {}
    }
}
