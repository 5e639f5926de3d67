using DRARITEC.Audio;
using UnityEngine;

namespace DRARITEC
{
    /// <summary>
    /// Plays the configured sound at this object's position whenever any collider enters its
    /// trigger. The default is Sound.None.
    /// </summary>
    public class CollisionSound : MonoBehaviour
    {
        [SerializeField]
        private Sound _sound = Sound.None;

        private void OnTriggerEnter(Collider other) =>
            _sound.Play(transform);
    }
}
