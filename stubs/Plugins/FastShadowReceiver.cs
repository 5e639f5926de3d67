// Stand-in for the Fast Shadow Receiver asset (FastShadowReceiver): a receiver only holds the projector it follows.
using UnityEngine;

namespace FastShadowReceiver
{
    public class MeshShadowReceiver : MonoBehaviour
    {
        public Projector unityProjector;
    }
}
