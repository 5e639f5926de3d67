// Stand-in for UnityDI.SceneObjectBinding (the library can't be had here): a MonoBehaviour injected from ContainerHolder.Container on Awake.
using UnityEngine;

namespace UnityDI.SceneObjectBinding
{
    public class SceneObject : MonoBehaviour
    {
        public virtual void Awake() => ContainerHolder.Container?.BuildUp(this);
    }
}
