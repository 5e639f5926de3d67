using System;
using UnityEngine;

namespace DRARITEC.DormeNo
{
    /// <summary>
    /// A world object with a trigger collider: TriggerExited is raised when something leaves it.
    /// </summary>
    public class WorldInteractiveObject : MonoBehaviour
    {
        [SerializeField]
        private WorldInteractiveObjectTypes _id;

        public WorldInteractiveObjectTypes Id
        {
            get { return _id; }
        }

        public event Action<WorldInteractiveObject> TriggerExited;

        private void OnTriggerExit(Collider other)
        {
            if (TriggerExited != null)
                TriggerExited(this);
        }
    }
}
