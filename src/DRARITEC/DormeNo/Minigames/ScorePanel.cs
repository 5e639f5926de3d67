/*
 * Updates the minigame HUD. It shows a score label, a row of heart objects whose Animators play
 * gaining or losing health, and a step counter with a fill bar coloured by the share of steps
 * left. The label fields are null-checked, but the hearts and the fill image are not.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace DRARITEC.DormeNo.Minigames
{
    public class ScorePanel : MonoBehaviour
    {
        [SerializeField] private GameObject[] _heartGo;
        [SerializeField] private Text _currentScoreLabel;
        [SerializeField] private Text _currentStep;

        [SerializeField] private Image _stepFill;
        [SerializeField] private Color _stepFillGreen;
        [SerializeField] private Color _stepFillYellow;
        [SerializeField] private Color _stepFillRed;

        private GameObject _currentHeart;

        // Use this for initialization
        public virtual void Start()
        {
            if (_currentScoreLabel != null)
            {
                _currentScoreLabel.text = "0";
            }

        }

        /// <summary>
        /// With positive set, plays spawn on heart currentHp-1, so health 3 animates the third
        /// heart. Otherwise it plays fight on every heart from index currentHp up; health 1 of 3
        /// hearts animates hearts 1 and 2. On a loss, health 0 or a value at or above the heart
        /// count animates nothing.
        /// </summary>
        public void ChangeHeart(int currentHp, bool positive = false)
        {
            if (positive)
            {
                if ((currentHp - 1) < _heartGo.Length)
                {
                    ShowAnimationHeart(true, _heartGo[(currentHp - 1)]);
                }
            }
            else
            {
                if (currentHp > 0 && currentHp < _heartGo.Length)
                {
                    for (int i = currentHp; i < _heartGo.Length; i++)
                    {
                        ShowAnimationHeart(false, _heartGo[i]);
                    }
                }
            }
        }

        void ShowAnimationHeart(bool show, GameObject obj)
        {
            // The bool works as a trigger: it is set true now and reset when a one-tick UniRx
            // timer fires, and the timer is disposed along with this object.
            string trigger = show ? "spawn" : "fight";

            var animator = obj.GetComponent<Animator>();
            animator.SetBool(trigger, true);

            Observable.Timer(TimeSpan.FromTicks(1)).Subscribe(_ =>
            {
                animator.SetBool(trigger, false);

            }).AddTo(gameObject);
        }


        #region points

        public void ChangeScore(int score)
        {
            if (_currentScoreLabel != null)
            {
                _currentScoreLabel.text = score.ToString();
            }
        }

        public void ChangeStep(int startSrtep, int currentStep)
        {
            if (_currentStep != null)
            {
                // Shows the steps left and fills by that share. For example, start 10 at step 2
                // shows 8 with a fill of 0.8, which is green; fills above 0.3 and under 0.7 are
                // yellow, and the rest are red.
                _currentStep.text = (startSrtep - currentStep).ToString();
                _stepFill.fillAmount = (float)(startSrtep - currentStep) / (float)startSrtep;

                if (_stepFill.fillAmount >= 0.7)
                {
                    _stepFill.color = _stepFillGreen;
                }
                else if (_stepFill.fillAmount < 0.7 && _stepFill.fillAmount > 0.3)
                {
                    _stepFill.color = _stepFillYellow;
                }
                else
                {
                    _stepFill.color = _stepFillRed;
                }
            }

        }
        #endregion
    }
}
