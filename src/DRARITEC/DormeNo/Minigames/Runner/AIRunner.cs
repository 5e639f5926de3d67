/*
 * Each UpdateAi call moves the rival one physics step: it reads the path cell under its x, eases
 * its z toward that cell's lane, plays at most one jump along a curve, and writes the position
 * back once.
 */
using UnityEngine;

namespace DRARITEC.DormeNo.Minigames.Runner
{
    // The rival: runs beside the character and follows the segment paths, taking each cell's lane and
    // jumping on 'J' cells.
    public class AIRunner : MonoBehaviour
    {
        [SerializeField] private Animator _animator;
        [SerializeField] private StorableAnimationCurve _jumpCurve;
        [SerializeField] private float _laneSpeed = 6f;

        private RunnerController _runnerController;
        private PathRunner _path;
        private int _posX;
        private float _jumpTime = -1;

        private void Awake()
        {
            _runnerController = FindObjectOfType<RunnerController>();
        }

        // A null path clears the rival's path.
        public void UpdatePath(PathRunner path, int posX)
        {
            _path = path;
            // posX is the world x where the path's first cell begins.
            _posX = posX;
        }

        public void SetStart()
        {
            _animator.SetBool(TypeAnim.IsRun.ToString(), true);
        }

        public void UpdateAi()
        {
            var size = _runnerController.SizeCell;
            var position = transform.localPosition;
            // For example x 12, posX 4 and cell width 2 give cell 4; the cast cuts fractions
            // toward zero.
            var cell = _path != null ? _path.GetCellPath((int) ((transform.position.x - _posX) / size.x)) : null;
            if (cell != null && cell.type != default(char))
            {
                // Lane 1 sits at z 0 and lane 2 at minus size.y; each step moves at most
                // _laneSpeed times the step time.
                position.z = Mathf.MoveTowards(position.z, -(cell.path - 1) * size.y, _laneSpeed * Time.fixedDeltaTime);
                // A negative _jumpTime means no jump runs, so a 'J' spanning several steps starts
                // just one.
                if (cell.type == 'J' && _jumpTime < 0)
                {
                    _jumpTime = 0;
                    _animator.SetBool(TypeAnim.IsJump.ToString(), true);
                }
            }

            if (_jumpTime >= 0)
            {
                _jumpTime += Time.fixedDeltaTime;
                var keys = _jumpCurve.Curve.keys;
                position.y = _jumpCurve.Curve.Evaluate(_jumpTime);
                if (_jumpTime >= keys[keys.Length - 1].time)
                {
                    _jumpTime = -1;
                    _animator.SetBool(TypeAnim.IsJump.ToString(), false);
                }
            }
            transform.localPosition = position;
        }
    }
}
