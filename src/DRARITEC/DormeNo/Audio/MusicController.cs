/*
 * Holds a volume value that at most one coroutine at a time eases toward a target; other code
 * reads Volume.
 */
using System.Collections;
using UnityEngine;

namespace DRARITEC.DormeNo.Audio
{
    // The music's volume: faded down to a level and back in to full over the fade time.
    public class MusicController : MonoBehaviour
    {
        [SerializeField]
        private float _fadeTime = 1f;

        private Coroutine _fade;

        public float Volume { get; private set; } = 1f;

        public void FadeToVolume(float volume)
        {
            // A new fade stops the running one and starts from wherever Volume stands.
            if (_fade != null) StopCoroutine(_fade);
            _fade = StartCoroutine(Fade(volume));
        }

        public void FadeIn()
        {
            FadeToVolume(1f);
        }

        private IEnumerator Fade(float to)
        {
            var from = Volume;
            // Unscaled time keeps fades running while the game's time scale is zero.
            for (var t = 0f; t < _fadeTime; t += Time.unscaledDeltaTime)
            {
                Volume = Mathf.Lerp(from, to, t / _fadeTime);
                yield return null;
            }
            Volume = to;
            _fade = null;
        }
    }
}
