/*
 * Drives a NavMesh player character through root motion. Input stores a direction on the XZ plane.
 * Update turns that direction into a signed turn angle for the Animator and, when RotateTransform
 * is set, turns and tilts the transform to match the ground. OnAnimatorMove applies the Animator's
 * root position after snapping it to the NavMesh. Move switches the Forward parameter, the run
 * sound and the Moved/Stopped events. Awake must find an Animator in the children before Start or
 * any UpdateAnimator call.
 */
namespace DRARITEC.Interactivity.Character
{
    using System;
    using UnityEngine;
    using DRARITEC.Audio;
    using UnityDI;
    using DRARITEC.DormeNo.Layers;
    using DG.Tweening;
    using UnityEngine.AI;

    public class PlayerAgent : NavmeshMovingObject, IPlayerAgent
    {
        [SerializeField]
        Sound _moveSound = Sound.RunMedium;

        /// <summary>
        /// Starting with an empty handler keeps these events non-null, so they can be raised
        /// without checks.
        /// </summary>
        public event Action Moved = () => {};
        public event Action Stopped = () => { };
        public event Action CutPlantProgressComplete = () => { };

        [Dependency]
        public Camera Camera { get; set; }

        public bool RotateTransform { get; set; }
        /// <summary>
        /// Turning locking off freezes the "LockableAngle" parameter, and turning it back on snaps
        /// it to the latest unlocked angle.
        /// </summary>
        public bool CanUpdateAngle
        {
            private get
            {
                return _canUpdateAngle;
            }

            set
            {
                _canUpdateAngle = value;
                if( _canUpdateAngle)
                {
                    _lockableAngle = _nonLockableAngle;
                }
            }
        }
        public Vector3 CurrentWorldPosition
        {
            get
            {
                return transform != null ? transform.position : Vector3.zero;
            }
        }
        public float CameraYRotation
        {
            get
            {
                // The injected camera is cached on first read; with no camera the yaw is 0.
                if( _camera == null)
                {
                    _camera = Camera;
                }

                if( _camera == null || _camera.transform == null)
                {
                    return 0;
                }

                return _camera.transform.rotation.eulerAngles.y;
            }
        }

        Vector3 _target;
        Vector3 _moveTargetVector;
        Animator _animator;
        bool _canUpdateAngle;
        float _lockableAngle;
        float _nonLockableAngle;
        float _forwardAmount;
        const float RotationSpeedMultiplier = 15;
        Camera _camera;

        /// <summary>
        /// The 2D input's y becomes world z; a zero input stays zero after Normalize, so Update
        /// keeps the current rotation.
        /// </summary>
        public void MoveDirection(Vector2 dir)
        {
            dir.Normalize();
            _moveTargetVector = new Vector3(dir.x, 0, dir.y);
            _target = transform.position + _moveTargetVector * 3f;
            Moved();
        }

        public void Move(bool move)
        {          
            _forwardAmount = move ? 1 : 0;
            UpdateAnimator();
            if (move)
            {
                // The run sound is started only when it is not already playing, so repeated
                // Move(true) calls do not restart it.
                if (!_moveSound.IsPlaying())
                    _moveSound.Play(transform);

                if(Moved != null)
                    Moved();
            }
            else
            {
                _moveSound.Stop(transform);
                if(Stopped != null)
                    Stopped();
            }
        }

        bool _pause;

        /// <summary>
        /// Called with either value, it also stops movement and the run sound; only a true value
        /// freezes Update.
        /// </summary>
        public void PauseFromUI(bool isPause)
        {
            _pause = isPause;
            Move(false);
        }


        private void UpdateAngle(float angle)
        {
            _nonLockableAngle = angle;
            if(CanUpdateAngle)
            {
                _lockableAngle = angle;
            }
        }

        void UpdateAnimator()
        {
            _animator.SetFloat("Forward", _forwardAmount);
            _animator.SetFloat("LockableAngle", _lockableAngle);
            _animator.SetFloat("NonLockableAngle", _nonLockableAngle);
        }

        public override void Awake()
        {
            base.Awake();
            _animator = GetComponentInChildren<Animator>();
        }

        private void Start()
        {
            CanUpdateAngle = true;
            UpdateAnimator();
            _rotation = Quaternion.LookRotation(Vector3.back);
            _eulerAngles = _rotation.eulerAngles;
        }

        /// <summary>
        /// Each blocked NavMesh raycast turns the direction by the loop index, so turns add up:
        /// after three blocked tries it has turned 0 + 1 + 2 = 3 degrees. After 360 tries the last
        /// direction is returned even if still blocked.
        /// </summary>
        public Vector3 GetWayDirection(Vector3 idealDirection, float distance)
        {
            var waypos = idealDirection;
            var hit = new NavMeshHit();

            for ( int i = 0; i < 360; i +=1)
            {
                var pos = transform.position + waypos * distance;
                if ( NavMesh.Raycast(transform.position, pos, out hit, -1))
                {
                    waypos = (Quaternion.AngleAxis(i, Vector3.up) * waypos);
                }
                else
                    break;
            }

            return waypos;
        }


        Vector3 cache;
        Vector3 normal;

        private void OnAnimatorMove()
        {
            // Let RootMotion drive the Player
            NavMeshHit hit;
            // NavMesh.Raycast returns true when the step from the current position to the
            // root-motion position hits a NavMesh edge, and the hit must differ from the current
            // spot.
            if (NavMesh.Raycast(transform.position, _animator.rootPosition, out hit, -1) 
                && hit.position != transform.position)
            {
                cache = hit.position;
                normal = hit.normal;

                // Pushes back from the edge along its normal by 0.2 of the step length, so a 0.5
                // step gives 0.1, then snaps within 4 units; if sampling fails, the position is
                // unchanged this frame.
                if (NavMesh.SamplePosition(cache + normal * 0.2f * Vector3.Distance(transform.position, _animator.rootPosition), out hit, 4f, Navigation.LayerIndex))
                {
                    transform.position = hit.position;
                }
            }
            else
            {
                // Free steps are snapped to the nearest point on the Navigation.LayerIndex area
                // within 4 units.
                if (NavMesh.SamplePosition(_animator.rootPosition, out hit, 4f, Navigation.LayerIndex))
                {
                    transform.position = hit.position;
                }
            }

            // Let RootMotion drive the model orientation as well
            if (!RotateTransform)
            {
                transform.rotation = _animator.rootRotation;
            }
        }

        Vector3 _normal;
        Vector3 _eulerAngles;
        Quaternion _rotation;

        private void Update() 
        {
            if (_pause)
                return;
            // Rebuilt every frame from the stored direction, which overrides the shorter target
            // TurnTo sets.
            _target = transform.position + _moveTargetVector * 3f;

            Quaternion dir;
            // Zero input gives no look direction, so the current rotation is kept and the angle is
            // 0.
            if (_target - transform.position == Vector3.zero)
            {
                dir = transform.rotation;
            }
            else
                dir = Quaternion.LookRotation(_target - transform.position);

            // DeltaAngle is signed within -180..180: facing 350 with a target of 10 gives 20.
            UpdateAngle(Mathf.DeltaAngle(transform.rotation.eulerAngles.y, dir.eulerAngles.y));
            UpdateAnimator();


            if (RotateTransform)
            {
                // The blend factor is deltaTime * 15, about 0.25 per frame at 60 frames per
                // second.
                var targetRotation = Quaternion.Lerp(transform.rotation, dir, Time.deltaTime * RotationSpeedMultiplier);
                _eulerAngles = new Vector3(0, targetRotation.eulerAngles.y, 0);
                _rotation = Quaternion.Euler(_eulerAngles);
                int groundLayer = LayerMask.NameToLayer("Ground");
                RaycastHit[] hits = Physics.RaycastAll(new Ray(transform.position, Vector3.down), 10, 1 << groundLayer);
                if(hits.Length > 0)
                {
                    var hit = hits[0];
                    // Starts a new 0.2 s tween toward the ground normal every frame; the lines
                    // below use the value reached so far.
                    DOTween.To(() => _normal, x => _normal = x, hit.normal, 0.2f).SetEase(Ease.OutSine);
                    var forward = _rotation * Vector3.forward;
                    // Projects forward onto the ground plane so the body tilts with the slope;
                    // only the pitch is kept, with yaw from the blend and roll zero.
                    var groundForward = forward - Vector3.Dot(forward, _normal) * _normal;
                    _rotation = Quaternion.LookRotation(groundForward, _normal);

                    var euler = _rotation.eulerAngles;
                    _eulerAngles.x = euler.x;
                }
                transform.eulerAngles = _eulerAngles;
            }
           
        }

        /// <summary>
        /// Sets the direction like MoveDirection but raises no Moved event.
        /// </summary>
        public void TurnTo(Vector2 dir)
        {
            dir.Normalize();
            _moveTargetVector = new Vector3(dir.x, 0, dir.y);
            _target = transform.position + _moveTargetVector * 0.1f;
            UpdateAnimator();
        }

        void OnCutProgressComplete()
        {
            // Raises CutPlantProgressComplete, which starts with an empty handler and so is never
            // null.
            CutPlantProgressComplete();
        }

        void OnDrawGizmos()
        {
            // Red marks the stored target and green marks the direction offset from the player.
            Gizmos.color = Color.red;
            Gizmos.DrawCube(_target, Vector3.one * 0.2f);
            Gizmos.color = Color.green;

            Gizmos.DrawCube(_moveTargetVector + transform.position, Vector3.one * 0.2f);
        }
    }
}
