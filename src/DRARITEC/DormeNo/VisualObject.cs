/*
 * Awake records each child renderer's shared material, including renderers on inactive children,
 * before it restores any saved state, so SetNormalMaterial can undo SetHighlightedMaterial one
 * renderer at a time. Saved state is kept in PlayerPrefs as a JSON array of seven floats, under a
 * key built from the id and the GameObject's name. It is read only in Awake and written only by
 * SaveState.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace DRARITEC.DormeNo
{
    /// <summary>
    /// A scene object quests show, hide, move or highlight. Enable and Disable show or hide its children,
    /// so the object itself stays findable. SaveState keeps its place and visibility across restarts.
    /// </summary>
    public class VisualObject : MonoBehaviour
    {
        [SerializeField]
        private SceneInteractiveObjects _interactiveObjectId;

        [SerializeField]
        private Material _highlightedMaterial;

        private Renderer[] _renderers;
        private Material[] _normalMaterials;
        /// <summary>
        /// This starts true, so an object with no saved state is saved as shown until Disable or a
        /// restored state changes it.
        /// </summary>
        private bool _isShown = true;

        public SceneInteractiveObjects InteractiveObjectId
        {
            get { return _interactiveObjectId; }
        }

        private string StateKey
        {
            // Two objects with the same id and name share one key and overwrite each other's
            // state.
            get { return "VisualObject_" + _interactiveObjectId + "_" + name; }
        }

        private void Awake()
        {
            _renderers = GetComponentsInChildren<Renderer>(true);
            _normalMaterials = new Material[_renderers.Length];
            for (int i = 0; i < _renderers.Length; i++)
            {
                _normalMaterials[i] = _renderers[i].sharedMaterial;
            }

            if (PlayerPrefs.HasKey(StateKey))
            {
                // x, y, z, euler x, y, z, shown (1 or 0)
                var state = JsonConvert.DeserializeObject<float[]>(PlayerPrefs.GetString(StateKey));
                transform.position = new Vector3(state[0], state[1], state[2]);
                transform.eulerAngles = new Vector3(state[3], state[4], state[5]);
                // Position and rotation are restored in world space, and a 0 in the last slot
                // hides the children.
                SetShown(state[6] > 0f);
            }
        }

        public void SaveState()
        {
            var p = transform.position;
            var e = transform.eulerAngles;
            PlayerPrefs.SetString(StateKey, JsonConvert.SerializeObject(new[] { p.x, p.y, p.z, e.x, e.y, e.z, _isShown ? 1f : 0f }));
            // PlayerPrefs.Save writes the change to disk at once.
            PlayerPrefs.Save();
        }

        public void Enable()
        {
            SetShown(true);
        }

        public void Disable()
        {
            SetShown(false);
        }

        public void SetHighlightedMaterial()
        {
            foreach (var item in _renderers)
            {
                // Every renderer gets the same highlighted material, while the originals stay in
                // _normalMaterials.
                item.sharedMaterial = _highlightedMaterial;
            }
        }

        public void SetNormalMaterial()
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                _renderers[i].sharedMaterial = _normalMaterials[i];
            }
        }

        private void SetShown(bool shown)
        {
            _isShown = shown;
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(shown);
            }
        }
    }
}
