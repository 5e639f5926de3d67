/*
 * Drives the runner's player character. Swipes given to OnDrag move it between lanes along world Z
 * or start a jump, and each UpdateChar call advances the jump curve, hill climb, drift correction
 * and vertical velocity. Contact events from a child CollisionChar feed CollisionEnter and
 * CollisionExit. These collect coins, count surfaces underfoot, start hill climbs, push the
 * character aside on side hits and end the game on a head-on crash. Awake must find a
 * RunnerController, because the lane width and the pause signal come from it.
 */
using System;
using System.Collections;
using DG.Tweening;
using DRARITEC.Audio;
using UnityEngine;
using UnityEngine.Experimental.Director;

namespace DRARITEC.DormeNo.Minigames.Runner
{
    public class RunnerPlayerAgent : UnityDI.SceneObjectBinding.SceneObject
    {
        [SerializeField] private Rigidbody _rb;
        [SerializeField] private Animator _animator;
        [SerializeField] private float _speedAnimChar = 1;
        [SerializeField] private StorableAnimationCurve _jumpCurve;

        [Header("Позиция по умолчанию при беге относительно камеры")]
        [SerializeField]
        private float _defaultLocalPos;

        [Header("Максимальная возможная разница между реальной позиции и дефалтовой")]
        [SerializeField]
        private float _maxDelta = 1;

        [Header("Время за которое персонаж становится на место по умолчанию")]
        [SerializeField]
        private float _time = 1;

        /// <summary>
        /// False while the drift-correction tween runs, so UpdatePosition starts no second tween
        /// until the first completes.
        /// </summary>
        private bool _isStayDefaultPos = true;
        public AnimationCurve JumpCurve { get { return _jumpCurve.Curve; } }

        /// <summary>
        /// _isHill uses only OnState, as its climbing flag.
        /// </summary>
        private StateAnimChar _isJump;
        private StateAnimChar _isFall;
        private StateAnimChar _isLeft;
        private StateAnimChar _isRight;
        private StateAnimChar _isHill;
        /// <summary>
        /// World Z of the lane the character is in or moving to; _posCameraZ moves half as far on
        /// each lane change.
        /// </summary>
        protected float _posZ;
        private float _posCameraZ;

        private float _widthTrack;

        /// <summary>
        /// The base height that the jump curve's values are added to: the takeoff y during a jump,
        /// otherwise the start height.
        /// </summary>
        private float _jumpStartHeight;

        private float _jumpTime;
        private bool _isSideColision;
        public event Action GameOver;
        public event Action<Coin> OnCoinCollision;
        public event Action<float, float> OnHill;
        public event Action<float> OnDragCamera;
        public event Action<bool> OnShakingCamera;
        private event Action<float> JumpOnHill;
        private RunnerController _runnerController;

        /// <summary>
        /// The last two colliders entered. CollisionEnter ignores both, so staying on or brushing
        /// the same block is not counted again.
        /// </summary>
        private Collider _beforeCollider;
        private Collider _currentCollider;
        private Vector2 _sizeHill;
        /// <summary>
        /// How many surfaces hold the character up; when CollisionExit brings this to zero outside
        /// a jump, a fall begins.
        /// </summary>
        private int _countBottomCollision;

        [Header("Стартовая позиция относительно камеры")]
        [SerializeField] private Vector3 _startPosition;

        [Header("Стартовый угол относительно камеры")]
        [SerializeField] private Vector3 _startRotation;

        [SerializeField] private ParticleSystem _particle;

        [Header("Дельта свайпа до возникновения прыжка/перемещения на дорожку")]
        [SerializeField] private int _deltaDrag = 1;

        [SerializeField] private DRARITEC.Audio.Sound _run = DRARITEC.Audio.Sound.None;
        [SerializeField] private DRARITEC.Audio.Sound _turn = DRARITEC.Audio.Sound.None;
        [SerializeField] private DRARITEC.Audio.Sound _jump = DRARITEC.Audio.Sound.None;
        [SerializeField] private DRARITEC.Audio.Sound _getMoney = DRARITEC.Audio.Sound.None;
        [SerializeField] private DRARITEC.Audio.Sound _gameOver = DRARITEC.Audio.Sound.None;

        public event Action TutorialAction;
        private TypeStep _typeStep;
        private bool _activeTutorial;
        /// <summary>
        /// Starts paused, and only the RunnerController's pause event clears it. While set, swipes
        /// do nothing and exits are not counted.
        /// </summary>
        private bool _isPause = true;

        public override void Awake()
        {
            base.Awake();
            
            _runnerController = FindObjectOfType<RunnerController>();
            // Lane width comes from the controller's cell size along y, and each lane change moves
            // Z by this amount.
            _widthTrack = _runnerController.SizeCell.y;
            _runnerController.IsPauseGame += PauseGame;

            _jumpStartHeight = _startPosition.y;
        }

        void Start()
        {

            var collision = GetComponentInChildren<CollisionChar>();
            collision.OnCollisionEnter += CollisionEnter;
            collision.OnCollisionExit += CollisionExit;

            transform.localPosition = _startPosition;
            transform.localEulerAngles = _startRotation;
            // Both start at the real world Z after the character is placed, so lane offsets are
            // relative to where it spawned.
            _posCameraZ = _posZ = transform.position.z;

        }

        public void ResetGame()
        {
            // Re-reads Z so that later lane moves are relative to the position at reset.
            _posZ = transform.position.z;
            ClearAllAnim();
            SetAnim(TypeAnim.IsRun, true);
        }

        void PauseGame(bool isPause)
        {
            _isPause = isPause;
        }

        private float SpeedX
        {
            get
            {
                // Forward speed is read from the parent's Rigidbody; UpdateChar sets _rb to a
                // purely vertical velocity.
                return transform.parent.GetComponent<Rigidbody>().velocity.x;
            }
        }

        void UpdatePosition()
        {
            if (_isStayDefaultPos)
            {
                // Example: with default 0 and _maxDelta 1, a local x of -1.3 starts a tween back
                // to 0 over _time seconds, while a drift of 0.8 is left alone.
                if (Mathf.Abs(_defaultLocalPos - transform.localPosition.x) > _maxDelta)
                {
                    _isStayDefaultPos = false;
                    transform.DOLocalMoveX(_defaultLocalPos, _time).OnComplete(() => _isStayDefaultPos = true);
                }
            }
        }

        public void UpdateChar(bool activeTutorial = false)
        {

            _activeTutorial = activeTutorial;

            UpdatePosition();

            float velY = _rb.velocity.y;

            #region jump

            if (_isJump.OnStateAnim || _isFall.OnStateAnim)
            {
                // Jump time advances by one fixed time step on each call.
                _jumpTime += Time.fixedDeltaTime;
                float posY = JumpCurve.Evaluate(_jumpTime);

                // The curve's last two keys split it into phases. Before the second-to-last key
                // the character rises, between the two keys it falls, and past the last key it
                // lands.
                if (_jumpTime < JumpCurve.keys[JumpCurve.keys.Length - 2].time)
                {
                    transform.position = new Vector3(transform.position.x, posY + _jumpStartHeight, transform.position.z);
                }
                else if (_jumpTime < JumpCurve.keys[JumpCurve.keys.Length - 1].time)
                {
                    // Swaps the jump flags and animator bools for fall ones only once, on the
                    // first update of the fall phase.
                    if (_isJump.OnStateAnim)
                    {
                        _isJump.OnStateAnim = false;
                        _isFall.SetAllState(true);
                        SetAnim(TypeAnim.IsJump, false);
                        SetAnim(TypeAnim.IsFall, true);
                    }

                    transform.position = new Vector3(transform.position.x, posY + _jumpStartHeight, transform.position.z);
                }
                else
                {
                    // Past the curve's end with nothing underfoot, after taking off from a raised
                    // surface, the character is moved onto the ground height and keeps falling
                    // instead of landing in midair.
                    if (_countBottomCollision == 0 && _jumpStartHeight != _startPosition.y)
                    {
                        if (OnHill != null)
                            OnHill(0, 0);

                        // posY becomes the current absolute height, which the search below
                        // compares against.
                        posY += _jumpStartHeight;
                        _jumpStartHeight = _startPosition.y;
                        // The search starts 0.15 past the fall key and walks forward until the
                        // curve value is under the current height minus 0.2, or to the curve's end
                        // when the curve never gets that low, so the next step lands.
                        _jumpTime = JumpCurve.keys[JumpCurve.keys.Length - 2].time + 0.15f;
                        float newPosY = JumpCurve.Evaluate(_jumpTime);
                        while (posY < newPosY + 0.2f && _jumpTime < JumpCurve.keys[JumpCurve.keys.Length - 1].time)
                        {
                            _jumpTime += Time.fixedDeltaTime;
                            newPosY = JumpCurve.Evaluate(_jumpTime);
                        }
                        // Skips the hill, floor and velocity steps for this update; the next call
                        // carries on the fall from the new curve time.
                        return;
                    }
                    // A normal landing snaps y to the base height, ends the fall, restarts running
                    // and stops vertical motion.
                    transform.position = new Vector3(transform.position.x, _jumpStartHeight, transform.position.z);
                    _isFall.SetAllState(false);
                    SetAnim(TypeAnim.IsFall, false);
                    SetAnim(TypeAnim.IsRun, true);
                    velY = 0;
                }
            }

            #endregion jump
            #region hill

            if (_isHill.OnState)
            {
                if (transform.position.y < _sizeHill.y)
                {
                    // Vertical speed is set so the climb ends as the hill's length is covered.
                    // Example: length 5.1, height 1.8 and SpeedX 10 give a time of 0.51 s and velY
                    // of about 3.5.
                    float time = _sizeHill.x / SpeedX;
                    velY = _sizeHill.y / time;
                    if (OnHill != null)
                        OnHill(_sizeHill.y, time);
                    // CalculatePositionY unsubscribes itself when called, so it sets the starting
                    // height on the first climbing update.
                    if (JumpOnHill != null)
                        JumpOnHill(velY);

                }
                else
                {
                    velY = 0;
                    _isHill.OnState = false;
                }

            }
            #endregion hill

            // The start height is the floor, and nothing may sink below it.
            if (transform.position.y < _startPosition.y)
            {
                transform.position = new Vector3(transform.position.x, _startPosition.y, transform.position.z);
            }

            Vector3 vec = new Vector3(0, velY, 0);
            // Writes the velocity only when it differs; this also zeroes its X and Z parts.
            if (_rb.velocity != vec)
            {
                _rb.velocity = vec;
            }
        }

        public void TypeTutorialAction(TypeStep typeStep)
        {
            _typeStep = typeStep;
        }

        /// <summary>
        /// Restores normal time and clears the tutorial flag before notifying TutorialAction's
        /// subscribers.
        /// </summary>
        void OnStepTutorialComplete()
        {
            Time.timeScale = 1;
            _activeTutorial = false;

            TutorialAction();
        }

        #region Drag

        public void OnDrag(Vector2 delta, Vector2 position)
        {

            // A slowed time scale with an active tutorial means a step is waiting for its swipe.
            // Only the swipe that matches _typeStep completes it, using the same thresholds and
            // lane bounds as the moves below.
            if (Time.timeScale < 1 && _activeTutorial)
            {
                switch (_typeStep)
                {
                    case TypeStep.Left:

                        if ((Mathf.Abs(delta.x) - Mathf.Abs(delta.y)) > _deltaDrag && (delta.x < 0 && _posZ < _widthTrack))
                            OnStepTutorialComplete();

                        break;

                    case TypeStep.Right:

                        if ((Mathf.Abs(delta.x) - Mathf.Abs(delta.y)) > _deltaDrag && (delta.x > 0 && _posZ > -_widthTrack))
                            OnStepTutorialComplete();

                        break;

                    case TypeStep.Up:

                        if (delta.y > 0 && (delta.y - Mathf.Abs(delta.x) > _deltaDrag))
                            OnStepTutorialComplete();

                        break;
                }
            }

            // Completing a step clears _activeTutorial, so the swipe that finishes it falls
            // through and is also applied as a normal move unless the game is paused.
            if (_isPause || _activeTutorial) return;

            // A jump needs a mostly upward swipe whose y part beats the x part by more than
            // _deltaDrag; for example, delta (1, 4) with _deltaDrag 1 gives 3. No jump or fall may
            // already be latched or playing.
            if (delta.y > 0 && (delta.y - Mathf.Abs(delta.x) > _deltaDrag) && !_isJump.OnState && !_isJump.OnStateAnim && !_isFall.OnState && !_isFall.OnStateAnim)
            {

                // Forgetting the tracked colliders lets the surface left at takeoff register again
                // on landing.
                _currentCollider = _beforeCollider = null;
                _jumpTime = 0;
                ClearAllAnim();
                _isJump.SetAllState(true);
                // The curve is applied from the takeoff height, so a jump from an obstacle top
                // stays relative to that top.
                _jumpStartHeight = transform.position.y;
                _jump.Play(transform);
                SetAnim(TypeAnim.IsJump, true);
            }

            // A mostly horizontal swipe changes lanes. Left raises Z while Z is below one track
            // width, and right lowers it while Z is above minus one width.
            if ((Mathf.Abs(delta.x) - Mathf.Abs(delta.y)) > _deltaDrag)
            {
                if (delta.x < 0 && _posZ < _widthTrack && !_isLeft.OnState && !_isLeft.OnStateAnim)
                {
                    ClearAllAnim();
                    _isLeft.SetAllState(true);
                    _posCameraZ += _widthTrack / 2;
                    if (OnDragCamera != null)
                        OnDragCamera(_posCameraZ);
                    _posZ += _widthTrack;
                    // When the tween completes, it clears the playing flag and restores whichever
                    // of jump, fall or run applies.
                    transform.DOMoveZ(_posZ, _speedAnimChar).OnComplete(() =>
                    {
                        _isLeft.OnStateAnim = false;
                        SetAnimAfterSwipe(TypeAnim.IsLeft, _isLeft.OnStateAnim);
                    });
                    _turn.Play(transform);
                    SetAnim(TypeAnim.IsLeft, _isLeft.OnStateAnim);
                }

                else if (delta.x > 0 && _posZ > -_widthTrack && !_isRight.OnState && !_isRight.OnStateAnim)
                {
                    ClearAllAnim();
                    _isRight.SetAllState(true);
                    _posCameraZ -= _widthTrack / 2;
                    if (OnDragCamera != null)
                        OnDragCamera(_posCameraZ);
                    _posZ -= _widthTrack;
                    transform.DOMoveZ(_posZ, _speedAnimChar).OnComplete(() =>
                    {
                        _isRight.OnStateAnim = false;
                        SetAnimAfterSwipe(TypeAnim.IsRight, _isRight.OnStateAnim);
                    });
                    _turn.Play(transform);
                    SetAnim(TypeAnim.IsRight, _isRight.OnStateAnim);
                }
            }
        }

        /// <summary>
        /// Releasing the drag unlatches every direction so the next gesture can trigger again;
        /// actions still playing stay blocked by OnStateAnim.
        /// </summary>
        public void OnEndDrag(Vector2 position)
        {

            _isJump.OnState = false;
            _isFall.OnState = false;
            _isLeft.OnState = false;
            _isRight.OnState = false;

        }

        /// <summary>
        /// Sets the swipe bool, then sets the ongoing state's bool again. Jump wins over fall, and
        /// run is set only while unpaused.
        /// </summary>
        private void SetAnimAfterSwipe(TypeAnim typeAnim, bool value)
        {
            SetAnim(typeAnim, value);

            if (_isJump.OnStateAnim)
            {
                SetAnim(TypeAnim.IsJump, true);
            }
            else if (_isFall.OnStateAnim)
            {
                SetAnim(TypeAnim.IsFall, true);
            }
            else if (!_isPause)
            {
                SetAnim(TypeAnim.IsRun, true);
            }
        }

        #endregion Drag

        public virtual void SetStart()
        {
            _run.Play(transform);
            SetAnim(TypeAnim.IsRun, true);
        }

        public void SetRun()
        {
            ClearAllAnim();
            SetAnim(TypeAnim.IsRun, true);
        }

        /// <summary>
        /// Animator parameter names must match the TypeAnim member names.
        /// </summary>
        void SetAnim(TypeAnim name, bool value)
        {
            _animator.SetBool(name.ToString(), value);
        }

        void CollisionEnter(CollisionType collType, Collider collider)
        {

            var coin = collider.transform.GetComponentInParent<Coin>();
            // A coin is collected only when OnCoinCollision has a subscriber; either way, a coin
            // never counts as an obstacle.
            if (coin != null)
            {
                if (OnCoinCollision != null)
                {
                    _particle.Play();
                    _getMoney.Play(transform);
                    OnCoinCollision(coin);
                }

                return;
            }

            #region consequence collision
            // After a side hit, further contacts are ignored until the next CollisionExit clears
            // this flag.
            if (_isSideColision) return;
            #endregion consequence collision

            var xType = collType.XType;
            var yType = collType.YType;
            var zType = collType.ZType;

            // A left hit pushes the character one lane toward negative Z and a right hit toward
            // positive Z, clamped at ±2.5, with the matching turn animation and half-lane camera
            // move.
            if (xType == XCollisionType.LeftHit)
            {
                _isSideColision = true;
                OnShakingCamera(false);
                _posCameraZ -= _widthTrack / 2;
                OnDragCamera(_posCameraZ);
                _posZ = Math.Max(_posZ - _widthTrack, -2.5f);
                transform.DOMoveZ(_posZ, _speedAnimChar).OnComplete(() =>
                {
                    _isRight.OnStateAnim = false;
                    SetAnimAfterSwipe(TypeAnim.IsRight, _isRight.OnStateAnim);
                });
                SetAnim(TypeAnim.IsRight, _isRight.OnStateAnim);
            }
            else if (xType == XCollisionType.RightHit)
            {
                _isSideColision = true;
                OnShakingCamera(false);
                _posCameraZ += _widthTrack / 2;
                OnDragCamera(_posCameraZ);
                _posZ = Math.Min(_posZ + _widthTrack, 2.5f);
                transform.DOMoveZ(_posZ, _speedAnimChar).OnComplete(() =>
                {
                    _isLeft.OnStateAnim = false;
                    SetAnimAfterSwipe(TypeAnim.IsLeft, _isLeft.OnStateAnim);
                });
                SetAnim(TypeAnim.IsLeft, _isLeft.OnStateAnim);
            }
            else if (collider != _currentCollider && collider != _beforeCollider)
            {
                // The previous collider moves to the before slot, so both of the latest colliders
                // are ignored on re-entry.
                if (_currentCollider)
                    _beforeCollider = _currentCollider;

                _currentCollider = collider;

                // Counted as standing: a bottom contact with anything but a hill, any non-bottom
                // contact while already standing, or a contact from behind. Because && binds
                // tighter than ||, the behind case applies on its own.
                if ((collider.tag != "Hill" && yType == YCollisionType.Bottom) || (_countBottomCollision > 0 && yType != YCollisionType.Bottom || zType == ZCollisionType.Behind))
                {
                    if (_isFall.OnStateAnim)
                    {
                        _isFall.SetAllState(false);
                        SetRun();
                    }
                    _countBottomCollision++;
                }
                else
                {
                    if (collider.tag == "Hill")
                    {

                        _countBottomCollision++;
                        // Climb target: x is the hill's length plus 0.1, and y is its top height
                        // minus 0.2. A hill from y 0 to 2 that is 5 long gives (5.1, 1.8).
                        _sizeHill = new Vector2(collider.bounds.size.x + 0.1f, collider.bounds.size.y + collider.bounds.min.y - 0.2f);
                        ClearAllAnim();
                        _isFall.SetAllState(false);
                        SetAnim(TypeAnim.IsRun, true);
                        _isHill.OnState = true;
                        // Subscribed only after _currentCollider is set to the hill, because
                        // CalculatePositionY reads it.
                        JumpOnHill += CalculatePositionY;
                    }
                    else
                    {
                        // Anything else met head-on is a crash. The character is moved back in
                        // front of the obstacle at floor height, the camera shakes, the run sound
                        // stops and GameOver is raised.
                        var capsule = transform.GetComponentInChildren<CapsuleCollider>();
                        transform.DOMove(new Vector3(collider.bounds.min.x - capsule.bounds.size.x, _startPosition.y, transform.position.z), 0.5f);
                        if (OnShakingCamera != null)
                            OnShakingCamera(true);
                        ClearAllAnim();
                        SetAnim(TypeAnim.IsCrash, true);

                        _run.Stop(transform);
                        _gameOver.Play(transform);

                        _rb.velocity = Vector3.zero;
                        if (GameOver != null) GameOver();
                    }
                }
            }

        }

        private void CollisionExit(Collider collider)
        {
            if (collider == _beforeCollider)
                _beforeCollider = null;

            if (collider == _currentCollider)
            {
                // Leaving the current collider moves it to the before slot, so an immediate
                // re-entry is still ignored.
                _beforeCollider = _currentCollider;
                _currentCollider = null;
            }
            // Any exit ends the side-collision lock.
            _isSideColision = false;
            if (!_isPause)
            {
                if (_countBottomCollision > 0)
                {
                    _countBottomCollision--;
                    // When the last supporting surface is gone outside a jump, the hill state is
                    // cleared and a fall starts from the ground height at the curve's fall key.
                    if (_countBottomCollision <= 0 && !_isJump.OnStateAnim)
                    {
                        _countBottomCollision = 0;
                        _jumpStartHeight = _startPosition.y;
                        _isFall.SetAllState(true);
                        ClearAllAnim();
                        _jumpTime = JumpCurve.keys[JumpCurve.keys.Length - 2].time;
                        if (OnHill != null)
                            OnHill(0, 0);
                        _sizeHill = Vector2.zero;
                        SetAnim(TypeAnim.IsFall, true);
                    }
                }
            }

        }

        void CalculatePositionY(float speedHeight)
        {
            JumpOnHill -= CalculatePositionY;
            // Seconds already spent on the slope times the climb speed gives the height. For
            // example, 1 unit past the hill's start at SpeedX 10 and speed 3.5 gives 0.35, which
            // is set as 0.55 with the 0.2 offset.
            float newPos = ((transform.position.x - _currentCollider.bounds.min.x) / SpeedX) * speedHeight;
            transform.position = new Vector3(transform.position.x, newPos + 0.2f, transform.position.z);

        }

        void ClearAllAnim()
        {
            // Turns off every TypeAnim bool, so only the bools set afterwards are on.
            foreach (TypeAnim name in Enum.GetValues(typeof(TypeAnim)))
            {
                SetAnim(name, false);
            }
        }

    }

    /// <summary>
    /// OnState blocks repeat triggers within one drag; OnStateAnim marks the action as still in
    /// progress.
    /// </summary>
    struct StateAnimChar
    {
        public bool OnState;
        public bool OnStateAnim;

        public void SetAllState(bool isAllState)
        {
            OnState = OnStateAnim = isAllState;
        }
    }

    /// <summary>
    /// Also runs a separate start Animator in run mode. After three seconds it stops that Animator
    /// and snaps the character to Z 0, resetting _posZ so that lane moves count from there.
    /// </summary>
    public class RunnerPlayerFirefly : RunnerPlayerAgent
    {

        [SerializeField]
        private Animator _startAnim;

        public override void SetStart()
        {
            base.SetStart();

            _startAnim.SetBool(TypeAnim.IsRun.ToString(), true);

            StartCoroutine(StopStartAnim());

        }

        protected IEnumerator StopStartAnim()
        {
            yield return new WaitForSeconds(3);
            _startAnim.Stop();
            _posZ = 0;
            transform.position = new Vector3(transform.position.x, transform.position.y, 0);
        }
    }
}
