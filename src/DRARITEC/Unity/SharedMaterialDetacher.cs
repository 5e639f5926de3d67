using UnityEngine;

namespace DRARITEC.Unity
{
    // USE ONLY FOR DEBUG PURPOSES - creates a duplicate of the material used by a reneder, and attaches it to the renderer instead the original one

    // NOTE: we need this class because Unity doesn't mark changes to sharedMaterial as dirty, and never saves it as asset.
    // Which is understandable, because sharedMaterial is unsafe to use as it points to a global asset.
    // However, for debug purposes we need to change the shared material, run the game, test the changes,
    // and then keep these changes as an asset. But there's no way to save the modified state of a sharedMaterial that was
    // used during script execution.
    // So we just detach the shared material of a renderer, and create its duplicate, so that any changes to it
    // are dirty flagged and saved as an asset when needed when we stop the game after debug testing.
    // The original material asset remains untouched.

    internal class SharedMaterialDetacher : MonoBehaviour
    {
        [SerializeField, HideInInspector]
        private Material _materialCopy;

        /// <summary>
        /// Without a Renderer on this object, nothing is copied and the renderer is left untouched.
        /// </summary>
        public void Awake()
        {
            Renderer thisRenderer = GetComponent<Renderer>();
            if (thisRenderer == null)
            {
                return;
            }

            // Reading renderer.material already makes a per-renderer instance; copying it once
            // more gives this component a material it owns outright, and the instance, replaced
            // at once, is destroyed.
            var instance = thisRenderer.material;
            _materialCopy = new Material(instance);
            thisRenderer.material = _materialCopy;
            Destroy(instance);
        }

        /// <summary>
        /// DestroyImmediate is used so the copy is released right away, including when the object
        /// is torn down outside play mode.
        /// </summary>
        public void OnDestroy()
        {
            if (_materialCopy != null)
            {
                DestroyImmediate(_materialCopy);
            }
        }
    }
}
