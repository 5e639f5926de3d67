/*
 * Binds one character's scene object to the CharacterModel that the injected GameModel returns for
 * its CharacterType. Init must run before Start and LateUpdate, which both read Model; Init caches
 * components, subscribes to model events and places the object at the model's position. Update
 * writes the transform back into the model after each move of at least one unit, and LateUpdate
 * advances the model's energy every frame. The two movement methods return deferred observables
 * that drive the PlayerAgent either to a point by pathfinding or a set distance in one direction,
 * and complete when the target is reached.
 */
using System;
using System.Linq;
using DRARITEC.Animation;
using DRARITEC.Interactivity.Character;
using DRARITEC.DormeNo.Model;
using DRARITEC.Model;
using UniRx;
using UnityEngine;
using UnityEngine.AI;
using UnityDI;
using UnityDI.SceneObjectBinding;

namespace DRARITEC.DormeNo.View
{
    public class CharacterView : SceneObject
    {
        #region fields
        private NavMeshAgent _agent;
        private SphereCollider _interactiveZoneCollider;

	    public CharacterType CharacterType;

        private Animator _animator;
        private float _timeSinceStopMoving;
        private bool _isTurnedToUser;
        private Vector3 _previousPosition;
        private Transform _graphics;
        private Collider _collider;
        private BaseAnimationController _animationController;
        private bool _isInitialized;

        private UserInputDragInteractiveObject _dragInteractiveObject;
        private Vector3 _positionBeforeStartMoving;
        private float _sqrMovingAmount;
        private IObserver<Unit> _observer;
	    #endregion


        [Dependency]
        public GameModel GameState { get; set; }

        public CharacterModel Model { get; private set; }

        public PlayerAgent PlayerAgent { get; private set; }

        public bool IsChanging { get; set; }

        /// <summary>
        /// Clearing the flag only stops Update from syncing the model position; event subscriptions
        /// and components stay in place.
        /// </summary>
        public void Deinit()
        {
            _isInitialized = false;
        }

        /// <summary>
        /// Casts a ray 10 units straight down against the Ground layer alone; if the character is
        /// active and nothing is hit, it moves the character to the Position of the first portal
        /// setting whose Location matches the model's location.
        /// </summary>
        private void RepairCharacterPosition()
        {
            var layer = LayerMask.NameToLayer("Ground");
            // Shifting 1 by the layer index builds a single-bit mask, e.g. layer 8 gives 256, so
            // no other layer can be hit.
            var raycast = Physics.RaycastAll(new Ray(transform.position, Vector3.down), 10f, 1 << layer);

            if (Model.IsActive && raycast.Length == 0)
            {
                print("repairing position for " + Model.CharacterType);
                var pos =
                    GameState.GameSettings.PortalsSettings.FirstOrDefault(p => p.Location == Model.Location).Position;
                print(string.Format("Position for {0} repaired from {1} to {2}", Model.CharacterType,
                    transform.position, pos));

                transform.position = pos;   
            }
        }

        /// <summary>
        /// LocationView calls Init right after instantiating the character, before this Start runs,
        /// so Model is already assigned here.
        /// </summary>
        void Start()
        {
            RepairCharacterPosition();
        }

        /// <summary>
        /// Model is fetched before the position copy and SetVisible, which both use it; _animator
        /// is cached after the drag handlers are attached, which works because the lambdas read the
        /// field only when the events fire.
        /// </summary>
        public void Init()
        {
            _agent = GetComponent<NavMeshAgent>();
	        // Expects the first child to carry the sphere collider used as the interaction zone,
	        // which ModelOnActiveStateChanged enables only while the character is inactive.
	        _interactiveZoneCollider = transform.GetChild(0).GetComponent<SphereCollider>();

            _dragInteractiveObject = GetComponentInChildren<UserInputDragInteractiveObject>();

            if (_dragInteractiveObject != null)
            {
                _dragInteractiveObject.DragStarted += _ => _animator.SetBool("IsPurring", true);
                _dragInteractiveObject.Released += _ => _animator.SetBool("IsPurring", false);
                _dragInteractiveObject.PointerExit += () => _animator.SetBool("IsPurring", false);
            }

            
            _isInitialized = true;
            _graphics = transform.FindChild("Graphics");
            _collider = GetComponent<Collider>();
            PlayerAgent = GetComponent<PlayerAgent>();

            Model = GameState.GetCharacterModelByType(CharacterType);
			Model.Init();

            Model.WokeUp += OnCharacterWokeUp;
            // идет подключение обзервера
            Model.FallenAsleep += CharacterFallenAsleep;
            Model.ActiveStateChanged += ModelOnActiveStateChanged;

            // Restores the saved position from the model and faces the character toward world
            // back, the negative Z direction.
            transform.position = Model.Position;
            transform.rotation = Quaternion.LookRotation(Vector3.back);

            _animator = GetComponent<Animator>();
            _animationController = GetComponent<BaseAnimationController>();

            // A sleeping character is hidden even if the model marks it visible, and because
            // SetVisible writes its argument back, Model.IsVisible becomes false for it.
            SetVisible(Model.IsVisible && Model.IsSleeping == false);

            if (Model.IsSleeping)
            {
                print(string.Format("{0} is sleeping. set it invisible", Model.CharacterType));
                _graphics.gameObject.SetActive(false);
            }
        }

        public void SetGreeting(bool isGreeting)
        {
            // The parameter name is spelled IsGreating and must match the Animator controller
            // exactly.
            _animator.SetBool("IsGreating", isGreeting);
        }

        private void ModelOnLocationChanged()
        {
            Model.LocationChanged -= ModelOnLocationChanged;
            // идет отключение обзервера
            _isInitialized = false;
        }

        /// <summary>
        /// Becoming active enables drag interaction, cancels the greeting, disables the interaction
        /// zone and shows the graphics; becoming inactive disables interaction and re-enables the
        /// zone but leaves the graphics as they are.
        /// </summary>
        private void ModelOnActiveStateChanged(CharacterModel characterModel)
        {
            if (_dragInteractiveObject != null)
            {
                if (characterModel.IsActive)
                    _dragInteractiveObject.EnableInteraction();
                else
                    _dragInteractiveObject.DisableInteraction();
            }

            if (characterModel.IsActive)
            {
                SetGreeting(false);
            }

            if (_interactiveZoneCollider != null)
                _interactiveZoneCollider.enabled = !characterModel.IsActive;

            if (characterModel.IsActive && _graphics != null)
                _graphics.gameObject.SetActive(characterModel.IsActive);
        }

        /// <summary>
        /// Stores visibility in the model and applies it to graphics, the root collider and the
        /// animation controller together, so a hidden character has no active collider and no
        /// running animation controller.
        /// </summary>
        public void SetVisible(bool isVisible)
        {
            Model.IsVisible = isVisible;
            _graphics.gameObject.SetActive(isVisible);
            _collider.enabled = isVisible;
            if (_animationController != null)
                _animationController.enabled = isVisible;
        }

        /// <summary>
        /// Energy is updated every frame whatever the initialization or active state, so Model must
        /// already be assigned.
        /// </summary>
        void LateUpdate()
        {
            Model.Energy.UpdateEnergy();
        }

        public void Update()
        {
            // Only an initialized character whose model is both active and enabled records its
            // position.
            if (!_isInitialized || !Model.IsActive || !Model.IsEnabled)
	            return;

            // Squared distance avoids a square root, and a threshold of 1.0 means one world unit:
            // a shift of 0.8 (0.64) from the last recorded point is ignored, while 1.2 (1.44) is
            // stored.
            float sqrDistance = Vector3.SqrMagnitude(transform.position - _previousPosition);

            if (sqrDistance < 1.0f)
            {
            }
            else
            {
                // Clearing _isTurnedToUser lets TurnToUser turn the character again after it has
                // moved.
                _previousPosition = transform.position;
                _isTurnedToUser = false;
                _timeSinceStopMoving = 0f;
                Model.Position = transform.position;
            }
        }

        private void TurnToUser()
        {
            print("TurnToUser");
            if (_isTurnedToUser)
                return;

            _isTurnedToUser = true;
            PlayerAgent.TurnTo(Vector2.down);
        }

        /// <summary>
        /// Stops the agent and saves the sleeping character's type, position and location as the
        /// last active character in the game state.
        /// </summary>
        private void CharacterFallenAsleep(CharacterModel character)
        {
            PlayerAgent.Move(false);

            GameState.GameState.LastActiveCharacter = character.CharacterType;
            GameState.GameState.LastActiveCharacterPosition = character.Position;
            GameState.GameState.LastActiveCharacterLocation = character.Location;
        }

        private void OnCharacterWokeUp(CharacterModel character)
        {
            
        }

        /// <summary>
        /// Nothing runs until subscription; then the agent is enabled and sent to the target, the
        /// run animation starts, and the transform's position is watched until it first comes
        /// within about 0.55 units of the target (squared distance under 0.3). Finally stops,
        /// clears and disables the agent on completion, error or disposal.
        /// </summary>
        public IObservable<Unit> MoveToUsingPathfinding(Vector3 moveToPosition)
        {
            
            return Observable.Create<Transform>(obs =>
            {
                 PlayerAgent.NawMeshAgent.enabled = true;
                PlayerAgent.MoveToPosition(moveToPosition);
                obs.OnNext(transform);
                obs.OnCompleted();

                _animator.SetBool("IsRunning", true);
                return Disposable.Empty;
            })
            // перемещение до достижения точки назначения
            .ContinueWith(t => t.ObserveEveryValueChanged(a => a.position))
            .First(pos => Vector3.SqrMagnitude(moveToPosition - pos) < 0.3)
            .AsUnitObservable()

            // по завершении выполнения
            .Finally(() =>
            {
                PlayerAgent.NawMeshAgent.Stop();
                PlayerAgent.NawMeshAgent.ResetPath();
                PlayerAgent.NawMeshAgent.enabled = false;
                _animator.SetBool("IsRunning", false);
            });
        }

        private void PlayerAgentOnStopped()
        {
            PlayerAgent.Stopped -= PlayerAgentOnStopped;
            
            _observer.OnCompleted();
            PlayerAgent.NawMeshAgent.Stop();
            PlayerAgent.Move(false);
        }

        /// <summary>
        /// Completes on the first observed position farther than amount from the start: amount 2
        /// gives a threshold of 4, so a position 2.1 units away (4.41) ends the move and Finally
        /// stops the agent. The start point and threshold live in fields, so a second call
        /// overwrites them for any move still running.
        /// </summary>
        public IObservable<Unit> MoveAlongDirection(Vector2 direction, float amount)
        {

            return Observable.Create<Transform>(obs =>
            {
                _positionBeforeStartMoving = transform.position;
                _sqrMovingAmount = amount * amount;
                PlayerAgent.MoveDirection(direction);
                PlayerAgent.Move(true);
                obs.OnNext(PlayerAgent.transform);
                obs.OnCompleted();
                return Disposable.Empty;
            })
            // перемещение до достижения нужного расстояния
            .ContinueWith(t => t.ObserveEveryValueChanged(a => a.position))
            .First(newPosition => _sqrMovingAmount < Vector3.SqrMagnitude(newPosition - _positionBeforeStartMoving))
            .AsUnitObservable()

            // по завершении выполнения
            .Finally(() =>
            {
                PlayerAgent.Move(false);
            });
        }

        /// <summary>
        /// Unsubscribes the view's handlers so the model no longer calls back into the destroyed
        /// view, and stops position syncing.
        /// </summary>
        public void OnDestroy()
        {
            Model.WokeUp -= OnCharacterWokeUp;
            Model.FallenAsleep -= CharacterFallenAsleep;
            Model.ActiveStateChanged -= ModelOnActiveStateChanged;
			Model.LocationChanged -= ModelOnLocationChanged;

            _isInitialized = false;
        }
    }
}
