/*
 * Lets the player pick a character from a panel of HUD entries. Start syncs the panel to game
 * state and subscribes to purchases, wake-ups and HUD clicks, and Update pushes sleep state and
 * energy to the HUDs each frame. A HUD click goes through OnSelectCharacter, which picks a
 * UIState; that state toggles the buy and confirm buttons and swaps the portrait. ChooseCharacter
 * commits the pick. Close, which Escape also reaches, uses the _backspace flag to decide whether
 * to close, switch to a random playable character, or quit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using DRARITEC.DormeNo.InAppPurchase;
using DRARITEC.Album;
using DRARITEC.Generic.Extensions;
using DRARITEC.Generic.Monads;
using DRARITEC.DormeNo.Model;
using DRARITEC.DormeNo.UI.HUD;
using DRARITEC.UI;
using UnityDI;
using UnityEngine;
using System.Linq;

namespace DRARITEC.DormeNo.UI
{
	public class SelectCharacterWindow : Window
	{
		[SerializeField]
		float _rotateAngle = 25f;

		[SerializeField]
		private Transform _characterPanel;

		[SerializeField]
		private CharacterHUDInfo[] _charactersInfo;

		[SerializeField]
		private Button _closeButton;

		[SerializeField]
		private Image _selectedCharacterSprite;

		[SerializeField]
		private GameObject _buybutton;

		[SerializeField]
		private GameObject _confimButton;


	    [Dependency]
        public IInAppPurchases InAppPurchases { get; set; }

		[Dependency]
		public PurchaseProcessor PurchaseProcessor { private get; set; }

		[Dependency]
		public AlbumState AlbumState { private get; set; }

		private ConfimWindow _confimWin;

		/// <summary>
		/// Returns null when no HUD matches. Passing null also yields null, and OnSelectCharacter
		/// turns that into the first HUD.
		/// </summary>
		private CharacterHUDInfo GetHudbyModel(CharacterModel characterModel)
		{
			return _charactersInfo
				.Where (_info => _info.CharacterModel.Equals(characterModel))
				.FirstOrDefault ();
		}

        /// <summary>
        /// These are the candidates for Close's random switch: awake, purchased, non-Kuba
        /// characters, plus Kuba whenever the album is filled, whether Kuba is asleep or
        /// unpurchased.
        /// </summary>
        List<CharacterModel> GetAllActiveCharacters()
        {
            var characters = GameModel.GameState.Characters.FindAll(x =>
            {
                var possible = this.InAppPurchases.IsPurchasedCharacter(x.CharacterType);

                if (!x.IsSleeping && possible && x.CharacterType != CharacterType.Kuba)
                {
                    return true;
                }
                if (x.CharacterType == CharacterType.Kuba && this.AlbumState.IsFilled)
                {
                    return true;
                }
                return false;
            });
            return characters;
        }

		/// <summary>
		/// True when Close comes from Escape or the close button and must find a playable
		/// character. CloseWindow clears it, and Close sets it back.
		/// </summary>
		bool _backspace = true;

		public override void Start()
		{
			base.Start ();

			// CheckSelectedIcon must run before CheckLock, because CheckLock re-reads the
			// selection that CheckSelectedIcon sets.
			CheckSelectedIcon ();
			CheckCloseButton ();
			CheckAlbumFilled ();
            CheckLock();

		    // CheckLock's optional string parameter lets it serve as the purchase handler
		    // directly.
		    this.PurchaseProcessor.ProductPurchased += CheckLock;

            // Unsubscribed again in Close, and in OnDestroy for a window destroyed without closing.
            foreach (var ch in GameModel.GameState.Characters)
                ch.WokeUp += ChaOnWokeUp;

			_charactersInfo.ForEach(_info => _info.OnSelectCharacter += OnSelectCharacter);

			StartCoroutine (CreateCharacterAnimation ());
		}

        /// <summary>
        /// OnSelectCharacter treats this character as selectable rather than already active, so its
        /// confirm button shows.
        /// </summary>
        CharacterModel _wokeUpWhileWindowIsOpen;
	    private void ChaOnWokeUp(CharacterModel characterModel)
	    {
	        if (GameModel.GameState.LastActiveCharacter == characterModel.CharacterType)
	        {
	            _wokeUpWhileWindowIsOpen = characterModel;
	            UpdateUIState(UIState.ReadyToSelect, this.GetHudbyModel(characterModel).ChoosenSprite);
	        }
	    }

		/// <summary>
		/// Each pass fires a trigger on every awake, non-active HUD in random order, one per
		/// second: "Get" if purchased, "Slip" if not. It then waits a frame and starts a fresh
		/// pass, which re-reads sleep state. With nobody eligible this repeats once per frame until
		/// OnDestroy stops it.
		/// </summary>
		IEnumerator CreateCharacterAnimation()
		{
			var characters = _charactersInfo.Where (_char => !_char.CharacterModel.IsSleeping && _char.CharacterModel != GameModel.ActiveCharacter).ToList();

			while (characters.Count != 0) 
			{
				var currChar = characters.RandomElement();
				characters.Remove (currChar);

				var purchase = this.InAppPurchases.IsPurchasedCharacter (currChar.CharacterModel.CharacterType);
				var trigger = purchase ? "Get" : "Slip";

				currChar.SetAnimationTrigger (trigger);

				yield return new WaitForSeconds (1f);
			}

			yield return null;

			StartCoroutine (CreateCharacterAnimation ());
		}

		CharacterModel _selectedCharacterModel = null;

        enum UIState
        {
            IsActive,
            IsSleep,
            ReadyToSelect,
            IsReadyToBuy

        }

		/// <summary>
		/// Select character HUD 
		/// </summary>
		/// <param name="characterHud">Character hud.</param>
		void OnSelectCharacter(CharacterHUDInfo characterHud)
		{
			if (characterHud == null) 
			{
				characterHud = _charactersInfo.First ();
			}

			// Checks run in priority order. The awake active character shows no buttons, unless it
			// woke while the window was open. After that, an unpurchased character shows buy, a
			// sleeping one shows none, and anything else shows confirm. So a sleeping unpurchased
			// character is offered for sale.
			_selectedCharacterModel = characterHud.CharacterModel;
		

			//is selected
			if (GameModel.ActiveCharacter == _selectedCharacterModel &&
                !_selectedCharacterModel.IsSleeping &&
			    _selectedCharacterModel != _wokeUpWhileWindowIsOpen)
			{
				UpdateUIState(UIState.IsActive, characterHud.ChoosenSprite);
				return;
			}

			//need to buy it
			if (!this.InAppPurchases.IsPurchasedCharacter(_selectedCharacterModel.CharacterType))
			{
				UpdateUIState(UIState.IsReadyToBuy, characterHud.BuddySprite);
				return;
			}

            //sleep 
            if (_selectedCharacterModel.IsSleeping)
            {
                UpdateUIState(UIState.IsSleep, characterHud.TroubledSprite);
                return;
            }

			UpdateUIState (UIState.ReadyToSelect, characterHud.BuddySprite);


		}

		/// <summary>
		/// With no active character the selection stays null. A sleeping active character is still
		/// selected, but the icons are left as they were.
		/// </summary>
		void CheckSelectedIcon()
		{
			var activeChar = GameModel.ActiveCharacter;

			if (activeChar == null)
			{
			    return;
			}

			var hud = GetHudbyModel(activeChar);

            if (!activeChar.IsSleeping)
            {
                _charactersInfo
                    .ForEach(_char =>
                    {
                        bool isCharActive = _char.Equals(hud);

                        _char.SetActivateCharacterIcon(isCharActive);
                    });
            }

			OnSelectCharacter (hud);
		}

		private void UpdateUIState(UIState uiState, Sprite icon)
		{
			switch (uiState)
			{
				case UIState.IsActive:
				case UIState.IsSleep:
					{
						_buybutton.SetActive(false);
						_confimButton.SetActive (false);
					}
					break;

				case UIState.IsReadyToBuy:
					{
						_buybutton.SetActive(true);
						_confimButton.SetActive(false);
					}
					break;

				case UIState.ReadyToSelect:
					{
						_buybutton.SetActive(false);
						_confimButton.SetActive(true);
					}
					break;

			}

			AnimateCharacterIcon(icon);
		}

		/// <summary>
		/// Shrinks the portrait over 0.25 s, swaps the sprite while it is invisible, then grows it
		/// back, taking 0.5 s in all.
		/// </summary>
		void AnimateCharacterIcon(Sprite newIcon)
		{
			_selectedCharacterSprite.transform.DOScale (0f, 0.25f).OnComplete (() => 
			{
				_selectedCharacterSprite.sprite = newIcon;
				_selectedCharacterSprite.transform.DOScale(1f, 0.25f);
			});
		}

		/// <summary>
		/// Visible only for an awake active character; Escape still reaches Close.
		/// </summary>
		void CheckCloseButton()
		{
			if (GameModel.ActiveCharacter != null)
			{
				if (GameModel.ActiveCharacter.IsSleeping)
				{
					_closeButton.gameObject.SetActive(false);
				}
				else
				{
					_closeButton.gameObject.SetActive(true);
				}
			}
			else
			{
				_closeButton.gameObject.SetActive(false);
			}
		}

		public void Update()
		{
			foreach (var characterModel in GameModel.GameState.Characters)
			{
				CharacterPanelHelper.ChangeCharacterState(characterModel.IsSleeping, characterModel.CharacterType, _charactersInfo.ToList());
				var item = _charactersInfo.FirstOrDefault(x => x.CharacterType == characterModel.CharacterType);
				if (item != null && item.SleepCharacterFill != null)
					item.SleepCharacterFill.fillAmount = 1 - characterModel.Energy.Amount;
			}

			// Escape quits if every character sleeps or none is active. Otherwise Close runs its
			// fallback, since _backspace is true.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (GameModel.GameState.Characters.All(ch => ch.IsSleeping) ||
					GameModel.GameState.Characters.All(ch => !ch.IsActive))
				{
					Application.Quit();
				}
				else
				{
					Close();
				}
			}
		}
			
		public void BuyCharacter()
		{
			var hud = _charactersInfo.Where (_info => _info.CharacterType == _selectedCharacterModel.CharacterType).FirstOrDefault();
			var buyWindow = UIController.OpenWindow ("BuyMeWindow").GetComponent<BuyCharacter>();
			buyWindow.Init(hud.CharacterType, FromInAppChar.SelectChar);
		} 

		private CharacterHUDInfo _chooseCharacter;
		/// <summary>
		/// Set once a change is committed, either by ChooseCharacter or by Close's fallback. It is
		/// never cleared here, so later ChooseCharacter calls on this window do nothing.
		/// </summary>
		private bool _isChoosing;

	    /// <summary>
	    /// Choose our character 
	    /// </summary>
		public void ChooseCharacter()
		{
			if (this._isChoosing)
			{
				return;
			}

			this._isChoosing = true;

		    var charHud = _charactersInfo.FirstOrDefault(_info => _info.CharacterType == _selectedCharacterModel.CharacterType);

			this.GameModel.OnCharacterChanging(charHud.CharacterType);
			this.GameModel.ChangeCharacter(charHud.CharacterType);

			// Skips Close's fallback, since the new character is already set.
			this.CloseWindow();
		}

	    void CloseWindow()
	    {
            _backspace = false;
	        this.Close();
	    }

        public override void Close()
		{
            foreach (var ch in GameModel.GameState.Characters)
                ch.WokeUp -= ChaOnWokeUp;

            // If some non-Kuba character is awake, or Kuba is present and the album is filled,
            // this closes when the active character is awake. Otherwise it switches to a random
            // GetAllActiveCharacters entry. That list can still be empty, for example when the
            // awake characters are unpurchased, and then the app quits, just as when nothing
            // qualifies.
            if (_backspace)
				{
					if (GameModel.GameState.Characters.Any(x =>
					{
						if (!x.IsSleeping && x.CharacterType != CharacterType.Kuba)
							return true;
						if (x.CharacterType == CharacterType.Kuba && AlbumState.IsFilled)
							return true;
						return false;
					}))
					{
						var aliveCharacters = GetAllActiveCharacters();
						if (GameModel.ActiveCharacter != null && !GameModel.ActiveCharacter.IsSleeping)
						{
							base.Close();
						}
						else if (aliveCharacters.Count > 0)
						{
							var selectChar = aliveCharacters[UnityEngine.Random.Range(0, aliveCharacters.Count)];
							this._chooseCharacter = _charactersInfo.First(c => c.CharacterType == selectChar.CharacterType);
							this.GameModel.OnCharacterChanging(_chooseCharacter.CharacterType);
							this.GameModel.ChangeCharacter(_chooseCharacter.CharacterType);
							this._isChoosing = true;
							base.Close();
						}
						else
						{
							Application.Quit();
						}
					}
					else
					{
						Application.Quit();
					}
				}
				else
				{
					base.Close();
				}
				_backspace = true;
		}

		/// <summary>
		/// Kuba's HUD is shown only while the album is filled.
		/// </summary>
		void CheckAlbumFilled()
		{
			var kuba = _charactersInfo.FirstOrDefault(x => x.CharacterType == CharacterType.Kuba);

			if (!AlbumState.IsFilled)
			{
				if (kuba != null)
				{
					kuba.gameObject.SetActive(false);
				}
			}
			else
			{
				kuba.gameObject.SetActive(true);
			}
		}


		/// <summary>
		/// Shows a lock on each unpurchased HUD, then recomputes the selection so the buttons
		/// match.
		/// </summary>
		void CheckLock(string storeId = null)
		{
			_charactersInfo.ForEach (character => 
            {
				var possible = this.InAppPurchases.IsPurchasedCharacter(character.CharacterType);

				character.LockIcon.SetActive (!possible);
			});

		    var selectedHud = GetHudbyModel (_selectedCharacterModel);

            OnSelectCharacter(selectedHud);
		}

        /// <summary>
        /// Covers a window destroyed without Close; removing an unsubscribed handler leaves an
        /// event unchanged.
        /// </summary>
        public void OnDestroy()
		{
		    StopAllCoroutines();
		    PurchaseProcessor.ProductPurchased -= CheckLock;
		    foreach (var ch in GameModel.GameState.Characters)
		        ch.WokeUp -= ChaOnWokeUp;
		}
	}
}
