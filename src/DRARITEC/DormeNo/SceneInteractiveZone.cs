using System;
using UnityEngine;

namespace DRARITEC.DormeNo
{
    /// <summary>
    /// A trigger zone of the location: Entered is raised when something walks into its trigger collider.
    /// </summary>
    public class SceneInteractiveZone : MonoBehaviour
    {
        [SerializeField]
        private SceneInteractiveObjects _interactiveObjectId;

        public SceneInteractiveObjects InteractiveObjectId
        {
            get { return _interactiveObjectId; }
        }

        public event Action Entered;

        private void OnTriggerEnter(Collider other)
        {
            if (Entered != null)
                Entered();
        }
    }
}
