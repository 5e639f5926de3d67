/*
 * One tappable note of the Simon minigame, known by a serialized number that its static events
 * carry. A tap raises Taped unless Simon is stopped, and leaving the sing or sad state raises
 * OnEndAnim. The other methods pass animation, sound and tint calls on to the Spine controller,
 * the Sound and the child Image.
 */
using System;
using DRARITEC.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.DormeNo.Minigames
{
    public class Note : MonoBehaviour
    {
        [SerializeField] private int _number;
        [SerializeField] private ControllerSpineAnimation _spine;
        [SerializeField] private Sound _sound = Sound.None;
        public bool IsVisible
        {
            get; private set;
        }

        /// <summary>
        /// Both events are static, so one subscriber hears every note, and the int argument tells
        /// which note fired.
        /// </summary>
        public static event Action<int> Taped;
        public static event Action<int> OnEndAnim;

        public void Start()
        {
            _spine.Handler.AddLeaveHandler("Base Layer.sing", () =>
            {
                if (OnEndAnim != null)
                    OnEndAnim(_number);
            });

            _spine.Handler.AddLeaveHandler("Base Layer.sad", () =>
            {
                if (OnEndAnim != null)
                    OnEndAnim(_number);
            });

            _spine.StartAnimation("tap");
        }

        public void OnTap()
        {
            if (Simon.IsStoped) return;
            if (Taped != null)
                Taped(_number);
        }

        public void PlayTap()
        {
            _sound.Play();
        }

        public void StartAnimation(string flag)
        {
            _spine.StartAnimation(flag);
        }

        public void ClearAnimation()
        {
            _spine.ClearAnimation();
        }

        public void SetColor(Color color)
        {
            GetComponentInChildren<Image>().color = color;
        }

    }
}
