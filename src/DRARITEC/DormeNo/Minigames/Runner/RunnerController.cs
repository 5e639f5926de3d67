/*
 * Runs one runner minigame session. Start spawns the player and an optional AI under the
 * moved-objects root, wires their events, the UI input and the tutorial, then has ParserRunner lay
 * the first segments. Play stays paused until LoadUserInput has waited _timeStarPause and swung
 * the camera into place. While unpaused, FixedUpdate updates score and segment recycling, then
 * moves objects, player, AI and tutorial in that order. A crash pauses play and schedules Done one
 * second later; ResumeGame or ResetGame cancel that and continue or restart the run.
 */
using System;
using System.Collections;
using DG.Tweening;
using DRARITEC.Audio;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using DRARITEC.UserInput;

namespace DRARITEC.DormeNo.Minigames.Runner
{
	public class RunnerController : MinigameBase
	{
		[SerializeField] private ShaderVariantCollection _collection = null;
        /// <summary>
        /// Через какое время начнет бежать персонаж
        /// </summary>
        [Header("Через какое время начнет бежать персонаж")]
        [SerializeField] private float _timeStarPause = 3f;
        [SerializeField] private Sound _start = Sound.None;

        [SerializeField] private ControllerMovedObjects _controllerMovedObjects = null;
        [SerializeField] private ShakingObject _shaking;
        [SerializeField] private Transform _camera = null;

        /// <summary>
        /// Конечный позиция камеры
        /// </summary>
        [Header("Конечный позиция камеры")]
        [SerializeField] private Vector3 _positionCamera = new Vector3();
        [SerializeField] private Vector3 _rotationCamera = new Vector3();

        /// <summary>
        /// Время подъема камеры на второй этаж
        /// </summary>
        [Header("Время подъема камеры на второй этаж")]
        [SerializeField] private float _timeMoveCamera = 1f;

        /// <summary>
        /// Время задержки камеры перед подъемом на второй этаж
        /// </summary>
        [Header("Время задержки камеры перед подъемом на второй этаж")]
        [SerializeField] private float _timeDelayCamera = 1f;

        /// <summary>
        /// Время передвижения камеры между дорожками
        /// </summary>
        [Header("Время передвижения камеры между дорожками")]
        [SerializeField] private float _timeDragCamera = 1f;

        private bool _isUpCamera = false;
        [SerializeField] private GameObject _gameInput = null;
        [SerializeField] private GameObject _char = null;
        [SerializeField] private GameObject _ai = null;

		[SerializeField] private DifficultyRunner _difficultyRunner = null;
		[SerializeField] private ParserRunner _parserRunner = null;
        /// <summary>
        /// Number of 3-unit cells the player must cover per score point.
        /// </summary>
        [SerializeField] private float _cellsForOneScore = 1f;
        /// <summary>
        /// X is the cell length along the run and y the distance between tracks; ParserRunner
        /// places everything by it.
        /// </summary>
        [SerializeField] private Vector2 _sizeCell = new Vector2(3f, 2f);

        /// <summary>
        /// Цена монеты в очках
        /// </summary>
        [Header("Цена монеты в очках")]
        [SerializeField] private int _CoinPrice = 10;

        private GameObject _charGO = null;
		private RunnerPlayerAgent _playerAgent = null;
		private RunnerUi _runnerUi = null;
		private GameObject _aiGO = null;
		private AIRunner _aiRunner = null;
		/// <summary>
		/// Camera height on the ground, taken from _positionCamera; lifts are added to it.
		/// </summary>
		private float _defaultPosYCamera = 0f;
		/// <summary>
		/// X of the moved-objects root when running begins; score counts distance from it.
		/// </summary>
		private float _startPosition = 0f;
		private float _timeRun = 0;
        private float _charPosY = 0f;
		private float _aiPosY = 0f;
		/// <summary>
		/// Pending Done after a crash; ResumeGame and ResetGame stop it.
		/// </summary>
		private Coroutine _delayDone = null;

        private RunnerTutorial _tutorial = null;

		public event Action<bool> IsPauseGame;
		public event Action<float, float, float> ShakingCamera;
		/// <summary>
		/// While true, FixedUpdate does nothing; it starts true and stays so until the start delay
		/// ends.
		/// </summary>
		protected bool isPause = true;

		public Vector2 SizeCell { get { return _sizeCell; } }

		public MiniGame TypeRunner { get { return CurrentGame; } }

		private void Start()
		{
			if(_collection != null && !_collection.isWarmedUp)
			{
				_collection.WarmUp();
			}
			// Paused before anything spawns, so FixedUpdate waits for LoadUserInput.
			SetPause(true);

			_charGO = Instantiate(_char, _controllerMovedObjects.transform);
			_charGO.SetActive(true);
			_playerAgent = _charGO.GetComponent<RunnerPlayerAgent>();
			_playerAgent.GameOver += GameOver;
			_playerAgent.OnCoinCollision += OnCoinCollision;
			_playerAgent.OnHill += UpdateCameraPosition;
			_playerAgent.OnShakingCamera += OnShakingCamera;
			_playerAgent.OnDragCamera += OnDragCamera;
			_runnerUi = GetComponent<RunnerUi>();
			_runnerUi.ShowRunnerScore(true);
			if(_ai)
			{
				_aiGO = Instantiate(_ai, _controllerMovedObjects.transform);
				_aiRunner = _aiGO.GetComponent<AIRunner>();
				// The AI receives each next segment's path through ParserRunner's event.
				_parserRunner.OnUpdatePathAi += _aiRunner.UpdatePath;
			}
			_defaultPosYCamera = _positionCamera.y;

            GameObject goInput = Instantiate(_gameInput, transform.parent);
            var rect = goInput.GetComponent<RectTransform>();
            // Zero offsets stretch the input panel over its whole parent.
            rect.offsetMin = new Vector2(0,0);
            rect.offsetMax = new Vector2(0, 0);

            IGameUiInput inputController = goInput.GetComponent<IGameUiInput>();
		    inputController.OnDrag += _playerAgent.OnDrag;
		    inputController.OnPressUp += _playerAgent.OnEndDrag;


            _tutorial = GetComponent<RunnerTutorial>();
            if (_tutorial != null)
            {
                _tutorial.Initialize(this);
                _tutorial.SetPlayerAgent(_charGO);
                _tutorial.EventPlayerAgent += _playerAgent.TypeTutorialAction;
            }


            StartCoroutine(LoadUserInput());
			// Lays tutorial segments when a tutorial is present and active, normal ones otherwise.
			_parserRunner.LoadScene(_tutorial && _tutorial.Active());

		}

        private void OnCoinCollision(Coin coin)
        {
            coin.OnPlayerCollision();
            _runnerUi.IncScore(_CoinPrice);
        }

        private IEnumerator LoadUserInput()
		{
			_start.Play(_charGO.transform);
			yield return new WaitForSeconds(_timeStarPause);
			// Taken after the delay, so score counts from where running begins.
			_startPosition = _controllerMovedObjects.transform.position.x;

			_playerAgent.SetStart();
			if(_aiRunner)
			{
				_aiRunner.SetStart();
			}

			_camera.DORotate(_rotationCamera, 2f);
			_camera.DOLocalMove(_positionCamera, 2f);
			SetPause(false);
		}

		private void GameOver()
		{
			_controllerMovedObjects.GameOver();
			SetPause(true);
			// Done runs one second after the crash, unless the game is resumed or reset first.
			_delayDone = StartCoroutine(DelayDone(1f));
		}

        private IEnumerator DelayDone(float time)
        {
            yield return new WaitForSeconds(time);
            Done();
        }

        public override void Done()
		{
            // Completes the tutorial if there is one, stops movement, stores the UI score as the
            // result and hides it, then hands over to the base class.
            if (_tutorial) _tutorial.CompleteTutorial();
            
			_controllerMovedObjects.GameOver();
			SetPause(true);
			CurrentScore = _runnerUi.GetScore();
			_runnerUi.ShowRunnerScore(false);
			base.Done();
		}

		private void SetPause(bool pause)
		{
		    isPause = pause;
		    IsPauseGame?.Invoke(isPause);
		}

		private void FixedUpdate()
		{
			if(isPause) return;
		    UpdateGame();
			_controllerMovedObjects.UpdateMovedObjects();
			_playerAgent.UpdateChar(_tutorial && _tutorial.Active());
			if (_aiRunner)
			{
				_aiRunner.UpdateAi();
			}

			if (_tutorial && _tutorial.Active())
			{
			    _tutorial.UpdateTutorial();
			}
		}

	    private void UpdateGame()
	    {
	        // Score is the number of cells run: 30 units past the start with _cellsForOneScore 1
	        // gives 30 / 3 = 10.
	        var charPosition = (int) ((_charGO.transform.position.x - _startPosition) / (3f * _cellsForOneScore));
	        _runnerUi.SetScore(charPosition);
	        var segmentFirstItemPosition = _parserRunner.GetPosSegment(0);
	        // Once the player is 5 units past the first segment's end, that segment is swapped for
	        // a new one at the far end; at most one swap happens per step.
	        if (_charGO.transform.position.x > segmentFirstItemPosition + 5f)
	        {
	            _parserRunner.ReloadSegment();
	            segmentFirstItemPosition = _parserRunner.GetPosSegment(0);
	        }

	        if (_aiGO)
	        {
	            // This holds on every step once the AI is within 2 units of the first segment's
	            // end, so from then on the AI is sent the next segment's path on each step.
	            if (_aiGO.transform.position.x > segmentFirstItemPosition - 2f)
	            {
	                _parserRunner.UpdatePathAi();
	            }
	        }

	        if (_tutorial && _tutorial.Active())
	        {
	            // The tutorial gets the same cue when the player is within 2 units of the first
	            // segment's end.
	            if (_charGO.transform.position.x > segmentFirstItemPosition - 2f)
	            {
	                _tutorial.UpdateTutorialSegment(segmentFirstItemPosition);
	            }
	        }
	    }

		
		/// <summary>
		/// Перемещение камеры между дорожками
		/// </summary>
		/// <param name="pos">Конечная позиция</param>
		private void OnDragCamera(float pos)
		{
			_camera.DOLocalMoveZ(pos, _timeDragCamera);
		}

		/// <summary>
		/// Обновляет позиция камеры y
		/// </summary>
		/// <param name="posY">Жедаемая позиция на y</param>
		/// <param name="time">Скорость</param>
		private void UpdateCameraPosition(float posY, float time)
		{
            // Ignores requests that do not change state: a lift while up or a drop while down. The
            // flag is set at once, so repeats during the delay are dropped.
            if ((_isUpCamera && posY != 0) || (!_isUpCamera && posY == 0))
            {
                return;
            }
            _isUpCamera = posY != 0;
            StartCoroutine(DelayCamera(posY, time));
		}

        private IEnumerator DelayCamera(float posY, float time)
        {
            yield return new WaitForSeconds(_timeDelayCamera);
            // A time of 0 means the default move time.
            time = time == 0 ? _timeMoveCamera : time;
            _camera.DOLocalMoveY(_defaultPosYCamera + posY, time).OnComplete(() =>
            {
                _isUpCamera = posY != 0;

                // If the player is near the ground (local y below 0.3) when the move ends, a move
                // back to ground height follows.
                if (_playerAgent.transform.localPosition.y < 0.3f)
                {
                    StartCoroutine(DelayCamera(0, 0));
                }
            });            
        }

		/// <summary>
		/// Тряска камерой
		/// </summary>
		/// <param name="isVertical">Тряска по z координате</param>
		private void OnShakingCamera(bool isVertical)
		{
		    // The two directions swap the second and third ShakeCamera values.
		    if (isVertical)
		    {
		        _shaking.ShakeCamera(0, 1, 0.1f);
		    }
		    else
		    {
                _shaking.ShakeCamera(0, 0.1f, 1f);
		    }
		}

		public void ResetGame()
		{
			// Cancels a pending Done, rebuilds the track from x 0, resets the moved objects and
			// the AI path, then unpauses and resets the player.
			if (_delayDone != null) StopCoroutine(_delayDone);
			_parserRunner.ReloadScene();
			_controllerMovedObjects.ResetGame();
			_parserRunner.ResetPathAi();
			_timeRun = 0;
			SetPause(false);
			_playerAgent.ResetGame();
		}
		/// <summary>
		/// Резюмирует игру, удаляя препятствия на первом сегменте
		/// </summary>
		public void ResumeGame()
		{
			// Acts only while paused, such as after a crash. The first segment's obstacles are
			// hidden and the speed is taken from the current difficulty before play continues.
			if (!isPause) return;
			if (_delayDone != null) StopCoroutine(_delayDone);
			_parserRunner.ClearObstacles();
			_playerAgent.SetRun();
			_controllerMovedObjects.SetSpeed(_difficultyRunner.Speed);
			SetPause(false);
		}
	}
}
