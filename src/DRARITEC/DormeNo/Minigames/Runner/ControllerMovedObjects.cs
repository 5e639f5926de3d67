using UnityEngine;

namespace DRARITEC.DormeNo.Minigames.Runner
{
    // The rig that runs along the track (+X) carrying the character, the rival and the camera; each level
    // lasts its time, then the next one's speed applies.
    public class ControllerMovedObjects : MonoBehaviour
    {
        [SerializeField] private DifficultyRunner _difficultyRunner;
        [SerializeField] private Rigidbody _rigidbody;

        private Vector3 _startPosition;
        private float _levelTime;

        private void Awake()
        {
            _startPosition = transform.position;
        }

        public void UpdateMovedObjects()
        {
            _levelTime += Time.fixedDeltaTime;
            if (_levelTime >= _difficultyRunner.Difficulty[_difficultyRunner.IndexDifficulty].time)
            {
                _levelTime = 0;
                _difficultyRunner.IncrementDifficulty();
            }
            SetSpeed(_difficultyRunner.Speed);
        }

        public void SetSpeed(float speed)
        {
            _rigidbody.velocity = new Vector3(speed, 0, 0);
        }

        public void GameOver()
        {
            _rigidbody.velocity = Vector3.zero;
        }

        public void ResetGame()
        {
            GameOver();
            _levelTime = 0;
            transform.position = _startPosition;
        }
    }
}
