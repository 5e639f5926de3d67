// Stand-in for the events of Unity's animation clips (Unity itself can't be had here); the player lists them on a prefab.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    // The clips of an Animator: when the controller takes a trigger (or enters its first state, trigger ""), the
    // clip's events call their methods on this object after their times.
    public class ClipEvents : MonoBehaviour
    {
        [Serializable]
        public class Clip { public string Trigger; public float Time; public string Method; }

        public Clip[] Clips = new Clip[0];

        void OnEnable() => Play("");

        void Update()
        {
            var animator = GetComponent<Animator>();
            foreach (var trigger in Clips.Select(c => c.Trigger).Where(t => t != "").Distinct().ToList())
                if (animator.GetBool(trigger)) { animator.Parameters.Remove(trigger); Play(trigger); }
        }

        void Play(string trigger)
        {
            foreach (var clip in Clips.Where(c => c.Trigger == trigger)) StartCoroutine(Fire(clip));
        }

        IEnumerator Fire(Clip clip)
        {
            yield return new WaitForSeconds(clip.Time);
            SendMessage(clip.Method, null, SendMessageOptions.DontRequireReceiver);
        }
    }
}
