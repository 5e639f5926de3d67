/*
 * Plays one effect at a time under _fxParent: each call destroys the previous instance, while a
 * null prefab is ignored and leaves the current effect running.
 */
using UnityEngine;

namespace DRARITEC.DormeNo.UI
{
    public class ClollectItemUi : MonoBehaviour
    {
        [SerializeField]
        private Transform _fxParent;

        private GameObject _fxInstance;

        public void PlayFx(GameObject fxPrefab)
        {
            if (fxPrefab == null) return;
            if (_fxInstance != null)
            {
                Destroy(_fxInstance);
            }

            // Parented after creation, then set to local zero and unit scale so it sits at the
            // parent's origin at the parent's size.
            _fxInstance = Instantiate(fxPrefab);
            _fxInstance.transform.SetParent(_fxParent);
            _fxInstance.transform.localPosition = Vector3.zero;
            _fxInstance.transform.localScale = Vector3.one;
        }
    }
}
