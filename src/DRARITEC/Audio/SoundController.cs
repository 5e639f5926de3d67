/*
 * On Awake, after the base scene-object setup, this instantiates the configured prefab and marks
 * the copy to persist across scene loads.
 */
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;

namespace DRARITEC.Audio
{
    public class SoundController : SceneObject
    {
        [SerializeField]
        private GameObject _soundControllerPrefab;

        public override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(Instantiate(_soundControllerPrefab));
        }

        public void Start()
        {
        }
    }
}
