/*
 * Sends a dragged water object back to where it started when it is dropped anywhere but the
 * ground, and turns its water collider on when a drag begins.
 */
using DRARITEC.DormeNo;
using UnityEngine;

namespace Assets.Scripts.View
{
    public class DraggableWater : MonoBehaviour
    {
        [SerializeField] private Collider _waterCollider;
        private Vector3 _initialPosition;

        public void Awake()
        {
            _initialPosition = transform.position;
            var droppableObject = GetComponent<UserInputDragInteractiveObject>();
            droppableObject.DragStarted += o => _waterCollider.enabled = true;
            droppableObject.Dropped += OnDropped;
        }

        private void OnDropped(UserInputInteractiveObject droppedObject, UserInputInteractiveObject droppedOn)
        {
            // Any drop target other than the ground snaps the object back, then switches the
            // interactive object off and on again.
            if (droppedOn.InteractiveObjectId != SceneInteractiveObjects.Ground)
            {
                transform.position = _initialPosition;
                droppedObject.Disable();
                droppedObject.Enable();
            }
        }
    }
}
