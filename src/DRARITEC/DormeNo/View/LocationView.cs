/*
 * Builds a location scene: Awake sets the current location from the active scene's name, creates
 * one view for each of the five character prefabs, initializes them and adjusts their material
 * light, nav obstacles and shadows. On the game model's character switch events, the outgoing
 * character runs about five units to a reachable point and is hidden. The incoming one is then
 * shown, warped near the spot the previous one left if it is off screen or cannot path there, and
 * runs to that spot while touch input and camera following are off. A character falling asleep
 * triggers the same running away after four seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.DormeNo.Data;
using DRARITEC.DormeNo.InAppPurchase;
using DRARITEC.DormeNo.Model;
using DRARITEC.DormeNo.UI;
using DRARITEC.Model;
using DRARITEC.UI;
using DRARITEC.UserInput;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using UniRx;
using UnityDI;
using UnityDI.SceneObjectBinding;

namespace DRARITEC.DormeNo.View
{
    public class LocationView : SceneObject
    {
        [SerializeField]
        private CharacterView _leoPrefab;

        [SerializeField]
        private CharacterView _tigPrefab;

        [SerializeField]
        private CharacterView _milaPrefab;
        
        [SerializeField]
        private CharacterView _yaraPrefab;


        [SerializeField]
        private CharacterView _cubaPrefab;
        
        [SerializeField]
        private ShaderVariantCollection _variants;

        public CharacterView LeoView { get; private set; }

        public CharacterView TigView { get; private set; }

        public CharacterView MilaView { get; private set; }

        public CharacterView YaraView { get; private set; }

        public CharacterView CubaView { get; private set; }

        public List<CharacterView> Characters { get; private set; }

        private  TouchGameInput _userInput;

        [Dependency]
        public QualityManager QualityManager { get; set; }

        [Dependency]
        public RestPointController RestPointController { get; set; }

        [Dependency]
        public BaseUiController UIController { get; set; }

        [Dependency]
        public GameModel GameModel { get; set; }

        [Dependency]
        public LocLightPowerConfig LocLightPowerConfig { get; set; }

        [Dependency]
        public IInAppPurchases InAppPurchases { get; set; }

        [Dependency]
        public Camera Camera { get; set; }

        private HomePosition[] _restPoints;
        private IDisposable _timer;
        private Vector3 _previousCharacterPositon;

        /// <summary>
        /// Returns the first character whose model is active, or null when none is.
        /// </summary>
        public CharacterView ActiveCharacterView
        {
            get
            {
                return Characters.FirstOrDefault(cha => cha.Model.IsActive);
            }
        }

        public override void Awake()
        {
            base.Awake();
            // Enum.Parse throws unless the active scene's name exactly matches a Locations member
            // name, case included.
            GameModel.CurrentLocation = (Locations)Enum.Parse(typeof(Locations), SceneManager.GetActiveScene().name);

            RestPointController.GenerateFreePoints(GameModel.CurrentLocation);

            // инстансиируем ура!
            LeoView = Instantiate(_leoPrefab);
            TigView = Instantiate(_tigPrefab);
            MilaView = Instantiate(_milaPrefab);
            YaraView = Instantiate(_yaraPrefab);
            CubaView = Instantiate(_cubaPrefab);

            Characters = new List<CharacterView>
            {
                LeoView,
                TigView,
                MilaView,
                YaraView,
                CubaView
            };
            
            // Light power is applied before Init, and the FallenAsleep handler is attached after
            // it, because Init is what assigns Model.
            foreach (var c in Characters)
            {
                ChangeMaterialLightPower(c.gameObject);
                c.Init();

                // устанавливаем обработчик события засыпания персонажей
                c.Model.FallenAsleep += CharacterFallenAsleep;
            }
            

            // The location's effects object is created only when graphics quality is not low.
            if (!QualityManager.IsLowGraphicsQuality)
				Instantiate(QualityManager.GetFxGameObjectByLocation(GameModel.CurrentLocation));
            
            EnablePointObstacle();
            SetShadows();

            GameModel.CharacterChanging += CharacterChanging;
            GameModel.CharacterChanged += CharacterChanged;
        }

        /// <summary>
        /// Warms up the shader variants once, if assigned, before the game model starts playing.
        /// </summary>
        public void Start()
        {
            UIController.InterfaceLoadingStarted += UiControllerOnInterfaceLoadingStarted;

            if (_variants != null && !_variants.isWarmedUp)
            {
                _variants.WarmUp();
            }

            GameModel.Play();
        }

        /// <summary>
        /// Handles only the first interface load, since it unsubscribes itself, and deinitializes
        /// every character so none keeps syncing its position.
        /// </summary>
        private void UiControllerOnInterfaceLoadingStarted(Interface iface)
        {
            UIController.InterfaceLoadingStarted -= UiControllerOnInterfaceLoadingStarted;
            foreach (var character in Characters)
                character.Deinit();
        }

        /// <summary>
        /// Looks up the light entry for the current location and leaves materials untouched when
        /// there is none; reading .material gives the renderer its own material instance, so the
        /// _lghtpow value affects only this character.
        /// </summary>
        private void ChangeMaterialLightPower(GameObject character)
        {
            LocLightPowerConfig.LocationLight locLightPower =
                LocLightPowerConfig.LocationLightList.FirstOrDefault(x => x.LocationName == GameModel.CurrentLocation);

            if (locLightPower != null)
            {
                SkinnedMeshRenderer meshRenderer = character.transform.GetComponentInChildren<SkinnedMeshRenderer>(true);
                meshRenderer.material.SetFloat("_lghtpow", locLightPower.LightPower);
            }
        }

        /// <summary>
        /// Finds the HomePosition objects once and caches them, then turns the rest point under
        /// each enabled but inactive character into a nav obstacle.
        /// </summary>
        private void EnablePointObstacle()
        {
            if (_restPoints == null || _restPoints.Length == 0)
                _restPoints = FindObjectsOfType<HomePosition>();

            foreach (var ch in Characters.Where(x => x.Model.IsEnabled && !x.Model.IsActive))
                ChangePointObstacle(ch, true);
        }

        /// <summary>
        /// Matches rest points to the model position with Vector3 equality, which Unity compares
        /// within a tiny tolerance, acts on the first match only, and sets the character's
        /// PlayerAgent to the opposite of the obstacle state so agent and obstacle are never both
        /// enabled.
        /// </summary>
        private void ChangePointObstacle(CharacterView ch, bool isObstacle)
        {
            foreach (var restPoint in _restPoints)
            {
                if (restPoint.transform.position == ch.Model.Position)
                {
                    var obstacle = restPoint.GetComponent<NavMeshObstacle>();
                    if (obstacle != null)
                        obstacle.enabled = isObstacle;

                    ch.PlayerAgent.enabled = !isObstacle;
                    break;
                }
            }
        }

        /// <summary>
        /// Visibility is forced on during the projector lookup, since GetComponentInChildren skips
        /// inactive objects, and the saved value is restored afterwards.
        /// </summary>
        private void SetShadows()
        {
            CharacterShadow[] allShadows = FindObjectsOfType<CharacterShadow>();

            if (allShadows != null)
                foreach (var ch in Characters)
                {
                    var shadow = allShadows.FirstOrDefault(x => x.CharacterType == ch.CharacterType);
                    if (shadow != null)
                    {
                        var visible = ch.Model.IsVisible;
                        ch.SetVisible(true);
                        var projector = ch.GetComponentInChildren<Projector>();
                        shadow.SetProjectorToReciver(projector);
                        ch.SetVisible(visible);
                    }
                }
        }

        /// <summary>
        /// Each sleeping character starts its own four-second timer; _timer holds only the latest
        /// one, while AddTo disposes every timer when this object is destroyed.
        /// </summary>
        private void CharacterFallenAsleep(CharacterModel characterModel)
        {
            _timer =
                Observable.Timer(TimeSpan.FromSeconds(4))
                    .Subscribe(_ => CharacterRunningSleep(characterModel.CharacterType))
                    .AddTo(gameObject);
        }

        /// <summary>
        /// Unsubscribes, disposes the latest timer and pauses the game model.
        /// </summary>
        public void OnDestroy()
        {
            GameModel.CharacterChanging -= CharacterChanging;
            GameModel.CharacterChanged -= CharacterChanged;

            foreach (var c in Characters)
            {
                c.Model.FallenAsleep -= CharacterFallenAsleep;
            }

            if (_timer != null)_timer.Dispose();

            GameModel.Pause();
        }

        /// <summary>
        /// Shows the incoming character and frees its rest point. During a switch, it checks that
        /// the character is in the camera view, lies within 3 units of the nav mesh and has a
        /// complete path to the previous character's spot; if any check fails, it is warped to a
        /// reachable point about five units behind that spot. With no switch in progress, the
        /// character is simply placed at the last active position saved in the game state.
        /// </summary>
        private void CharacterChanged(CharacterType oldChar, CharacterType newChar)
        {
            var currentCharacter = Characters.Single(ch => ch.CharacterType == newChar);

            currentCharacter.SetVisible(true);
            ChangePointObstacle(currentCharacter, false);

            if (IsStartChangingCharacter)
            {
                var distance = 5f;
                // проверка, чтоб не телепортировало персонажа за экран и за колайдер
                var camPlanes = GeometryUtility.CalculateFrustumPlanes(this.Camera);
                var previousPath = new NavMeshPath();

                NavMeshHit closestPos;
                var isNavMeshSampled = NavMesh.SamplePosition(currentCharacter.transform.position, out closestPos, 3f, NavMesh.AllAreas);
                var isValidPathCalculated = isNavMeshSampled && NavMesh.CalculatePath(closestPos.position, _previousCharacterPositon, NavMesh.AllAreas, previousPath);

                // A one-unit box around the character must touch the camera frustum to count as on
                // screen.
                if (!GeometryUtility.TestPlanesAABB(camPlanes, new Bounds(currentCharacter.transform.position, Vector3.one)) ||
                        isValidPathCalculated == false ||
                        previousPath.status != NavMeshPathStatus.PathComplete)
                {
                    var awailAblePos = GetAwailableStartPosition(_previousCharacterPositon, Vector3.back, distance);
                    currentCharacter.PlayerAgent.NawMeshAgent.Warp(awailAblePos);
                }

                // The touch input is looked up once, inactive objects included, and then cached.
                if (_userInput == null)
                    _userInput = UIController.GetComponentInChildren<TouchGameInput>(true);
                
                _userInput.gameObject.SetActive(false);

                // Camera following and input come back, and the switch flag clears, only when the
                // run reaches the previous character's position.
                currentCharacter.MoveToUsingPathfinding(_previousCharacterPositon)
                    .DoOnCompleted(() =>
                    {
                        var follower = Camera.GetComponent<FollowTargetAutoOffset>();
                        follower.IsEnabled = true;
                        _userInput.gameObject.SetActive(true);

                        IsStartChangingCharacter = false;
                    })
                    .Subscribe();

            }
            else
            {
                currentCharacter.transform.position = GameModel.GameState.LastActiveCharacterPosition;
            }
        }

        public bool IsStartChangingCharacter { get; private set; }

        private void CharacterRunningSleep(CharacterType newChar)
        {
            var currentCharacter = Characters.Single(ch => ch.CharacterType == newChar);
            CharacterRunningAway(currentCharacter);
        }

        /// <summary>
        /// Does nothing when no character is active; otherwise the character it finds is the active
        /// view itself.
        /// </summary>
        private void CharacterChanging(CharacterType newChar)
        {
            if (ActiveCharacterView == null)
                return;
            var currentCharacter = Characters.Single(ch => ch.CharacterType == ActiveCharacterView.CharacterType);

            CharacterRunningAway(currentCharacter);
        }

        /// <summary>
        /// Remembers where the character stood so the next character can run there, sends it about
        /// five units along world right to a reachable point, turns camera following off, and hides
        /// the character on arrival.
        /// </summary>
        private void CharacterRunningAway(CharacterView currentCharacter)
        {
            IsStartChangingCharacter = true;

            _previousCharacterPositon = currentCharacter.transform.position;

            var distance = 5f;

            var runningAwayPos = GetAwailableEndPosition(currentCharacter.transform.position, Vector3.right, distance);
            var direction = runningAwayPos - currentCharacter.transform.position;

            var follower = Camera.main.GetComponent<FollowTargetAutoOffset>();
            follower.IsEnabled = false;

            currentCharacter.MoveToUsingPathfinding(runningAwayPos)
                .DoOnCompleted(() =>
                {
                    currentCharacter.SetVisible(false);

                })
                .Subscribe();
        }

        /// <summary>
        /// Snaps the point distance away along the direction to the nav mesh within 5 units and
        /// accepts it once an unobstructed nav mesh raycast from the start reaches it. Each failure
        /// rotates the direction about the vertical axis by the loop index in degrees, so turns add
        /// up: 0, 1, then 3 degrees after three failures. After 360 failures the last snapped point
        /// is returned.
        /// </summary>
        public Vector3 GetAwailableEndPosition(Vector3 startPosition, Vector3 preferredDirection, float distance)
        {
            var direction = preferredDirection;
            var awailablePoint = startPosition + direction * distance;

            for (var i = 0; i < 360; i++)
            {
                NavMeshHit hit;
                NavMesh.SamplePosition(startPosition + direction * distance, out hit, 5f, NavMesh.AllAreas);
                awailablePoint = hit.position;

                if (NavMesh.Raycast(startPosition, awailablePoint, out hit, NavMesh.AllAreas))
                {
                    direction = Quaternion.AngleAxis(i, Vector3.up) * direction;
                }
                else
                {
                    break;
                }
            }

            return awailablePoint;
        }
        
        /// <summary>
        /// Same search without snapping: it returns the last corner of the first path CalculatePath
        /// accepts from the target to the candidate, which may fall short of the candidate on a
        /// partial path. Failures rotate the direction the same way, and after 360 the unsnapped
        /// candidate is returned.
        /// </summary>
        public Vector3 GetAwailableStartPosition(Vector3 targetPosition, Vector3 preferredDirection, float distance)
        {
            var direction = preferredDirection;
            var awailablePoint = targetPosition + direction * distance;

            for (var i = 0; i < 360; i++)
            {
                var path = new NavMeshPath();
                awailablePoint = targetPosition + direction * distance;

                if (NavMesh.CalculatePath(targetPosition, awailablePoint, NavMesh.AllAreas, path) == false)
                {
                    direction = Quaternion.AngleAxis(i, Vector3.up) * direction;
                }
                else
                {
                    return path.corners.Last();
                }
            }

            return awailablePoint;
        }
    }
}
