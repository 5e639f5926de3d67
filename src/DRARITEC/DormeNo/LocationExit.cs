using DRARITEC.Model;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;

namespace DRARITEC.DormeNo
{
    /// <summary>
    /// A passage to another location. Walking into its trigger leaves at once, unless the passage is
    /// guarded by a TestZoneExit, which decides first.
    /// </summary>
    public class LocationExit : SceneObject
    {
        [SerializeField]
        private Locations _targetLocation;

        [SerializeField]
        private Portals _targetPortal;

        [Dependency]
        public RelocationController RelocationController { get; set; }

        [Dependency]
        public GameModel GameModel { get; set; }

        public void GoToLocation()
        {
            RelocationController.GoToLocation(_targetLocation, _targetPortal, GameModel.GameState.LastActiveCharacter);
        }

        private void OnTriggerEnter(Collider other)
        {
            var guard = GetComponentInParent<TestZoneExit>();
            if (guard != null)
            {
                guard.Exit();
                if (!guard.GamePass)
                    return;
            }

            GoToLocation();
        }
    }
}
