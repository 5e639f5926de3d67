/*
 * Feeds the runner's score and level counters. SetScore sets the base value, IncScore adds to
 * AddValue and pulses a transform, and IncLevel adds one level.
 */
using UnityEngine;
using DG.Tweening;

namespace DRARITEC.DormeNo
{
    public class RunnerUi : MonoBehaviour
    {

        [SerializeField] private RunnerScore Score;
        [SerializeField] private RunnerScore Level;
        [SerializeField] private Transform _scoreScale;
        [SerializeField] private Vector3 _scale;


        public void SetScore(int score)
        {
            Score.Value = score;
        }

        public int GetScore()
        {
            // The total is Value plus AddValue, the same sum the label shows once Value is set.
            return Score.Value + Score.AddValue;
        }

        public void IncScore(int score)
        {
            Score.AddValue += score;

            // The scale is reset first, so repeated increments restart the pulse: it grows to
            // _scale in 0.2 s and returns in 0.1 s.
            _scoreScale.localScale = Vector3.one;
            _scoreScale.DOScale(_scale, 0.2f).OnComplete(() =>
            {
                _scoreScale.DOScale(Vector3.one, 0.1f);
            });
        }

        public void IncLevel()
        {
            Level.Value += 1;
        }

        public void ShowRunnerScore(bool isShow)
        {
            Score.gameObject.SetActive(isShow);
        }

    }
}
