using System;
using UnityEngine;

namespace DRARITEC.DormeNo
{
    /// <summary>
    /// Removes a clickable object from the scene once it is clicked (a collected item), after _delay
    /// seconds. Destroying is raised first.
    /// </summary>
    public class SelfDestroy : MonoBehaviour
    {
        [SerializeField]
        private float _delay;

        public event Action<SelfDestroy> Destroying;

        private void Start()
        {
            var clickable = GetComponent<UserInputClickInteractiveObject>();
            if (clickable != null)
            {
                clickable.Clicked += OnClicked;
            }
        }

        private void OnClicked(UserInputClickInteractiveObject clickable)
        {
            clickable.Clicked -= OnClicked;
            if (Destroying != null)
                Destroying(this);

            Destroy(gameObject, _delay);
        }
    }
}
