/*
 * Moves the object endlessly to random points inside a square of half-width _range around its
 * starting local position. Each move is a sine-eased DOTween tween that starts the next move when
 * it ends.
 */
using DG.Tweening;
using UnityEngine;

namespace DRARITEC.DormeNo
{
    public class RandomMoveAround : MonoBehaviour {
        private Vector2 _initialPosition;
        [SerializeField]
        private float _range = 10;

        void Start () {
            _initialPosition = transform.localPosition;
            Move();
        }

        private void OnDrawGizmos() {
            Gizmos.DrawWireSphere(_initialPosition, _range);
        }

        private void Move()
        {
            var offsetX = Random.Range(-_range, _range);
            var offsetY = Random.Range(-_range, _range);

            var newXPosition = transform.localPosition.x + offsetX;
            var newYPosition = transform.localPosition.y + offsetY;

            // Clamping keeps the square: with start (0,0), range 10 and current x of 8, an offset
            // of 5 gives 13, which is clamped to 10.
            newXPosition = Mathf.Clamp(newXPosition, _initialPosition.x - _range, _initialPosition.x + _range);
            newYPosition = Mathf.Clamp(newYPosition, _initialPosition.y - _range, _initialPosition.y + _range);

            var newPos = new Vector3(newXPosition, newYPosition);

            // The int overload of Random.Range excludes the max, so each move takes 2, 3 or 4
            // seconds; z is set to 0.
            transform.DOLocalMove(newPos, Random.Range(2, 5)).SetEase(Ease.InOutSine).OnComplete(Move);
        }
    }
}
