/*
 * Keeps this object at the active character's position plus a fixed offset, updated every frame
 * while IsEnabled is true. On Start it hooks the touch input and the model's character-change
 * event, finds the scene's LocationView, and selects the active character from it. When the
 * character changes, the target is swapped to the view matching the new type.
 */
using DRARITEC.Model;
using DRARITEC.UI;
using DRARITEC.UserInput;
using System.Linq;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using System;
using DRARITEC.DormeNo.View;
using DRARITEC.Statistics;
using DRARITEC.DormeNo.UI;

namespace DRARITEC.DormeNo
{
	// Follow to target object
	public class FollowTargetAutoOffset : SceneObject
	{
		private CharacterView _character;
		private LocationView _locationView;

		/// <summary>
		/// With the default offset, a character at (2, 0, 3) puts this object at (2, 0.5, 3).
		/// </summary>
		[SerializeField] private Vector3 offset = new Vector3(0f, 0.5f, 0f);
		[SerializeField, Range(1f, 20f)] private float _slowdownFactor = 8f;
		[SerializeField]
		public float _maxDeltaForwardScale = 2.7f;
		
		private float _deltaForwardScale;
		private float _prevPosDelta;

		private TouchGameInput _userInput;
		private float _speed = 0.5f;

		public bool AgentRegistered;

		private float _normalSpeed = 0.5f;
		private float _rotateSpeed = 2f;

		[Dependency]
		public GameModel GameModel { get; set; }

		[Dependency]
		public BaseUiController UIController { get; set; }

		public bool IsEnabled { get; set; }

		public override void Awake()
		{
			base.Awake();
			IsEnabled = true;
		}

		public void Start()
		{
			if (_userInput == null)
			{
				// Requires a TouchGameInput somewhere under the UI controller; inactive children
				// are included in the search.
				_userInput = UIController.GetComponentInChildren<TouchGameInput>(true);
			}

			_userInput.OnPressDown += InputOnPressDown;
			_userInput.OnPressUp += InputOnPressUp;

			_locationView = FindObjectOfType<LocationView>();
			GameModel.CharacterChanged += CharacterChanged;
			// SingleOrDefault throws if more than one character is active, and gives null when
			// none is. In that case Update skips until a character change selects one.
			_character = _locationView.Characters.SingleOrDefault(c => c.Model.IsActive);
		}

		private void CharacterChanged(CharacterType oldChar, CharacterType newChar)
		{
			_character = _locationView.Characters.SingleOrDefault(c => c.Model.CharacterType == newChar);
		}

		private void InputOnPressUp(Vector2 vector)
		{
			_deltaForwardScale = 0;
		}

		private void InputOnPressDown(Vector2 vector)
		{
			// Pressing sets the forward scale to its maximum, and releasing sets it back to 0.
			_deltaForwardScale = _maxDeltaForwardScale;
		}

		private void Update()
		{
			if (!IsEnabled || _character == null)
			{
				return;
			}

			var targetPosition = _character.transform.position + offset;
			// The position is set directly each frame, with no smoothing.
			transform.position = targetPosition;
		}
	}
}
