/*
 * Shows the next sticker pack. Show takes a pack from AlbumState, binds each sticker to a
 * pre-placed StickerView and counts clicks until all are opened, then closes. A duplicates slider
 * follows AlbumState's DuplicateGiven event; when it fills, the chest icon is shown and the slider
 * resets. Premium decor is toggled by SetPremium before Show.
 */
using System;
using System.Collections.Generic;
using DRARITEC.Album;
using DRARITEC.Audio;
using DRARITEC.DormeNo.View;
using DRARITEC.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using DRARITEC.Generic.Monads;
using UniRx;
using UnityUi.Localization;
using System.Linq;

namespace DRARITEC.DormeNo.UI
{
	public class OpenChestWindow : Window
	{
		[Dependency] public AlbumState AlbumState { get; set; }

		[SerializeField] private Slider _duplicatesSlider;
		[SerializeField] GameObject _giveChestIcon;

		[SerializeField] GameObject _blockUI;

		private int _openedStickers;
		List<Sticker> _stickers;
		GameObject[] _premiumDecor;
		private const string PremiumDecorTrigger = "PremiumDecor";
		Transform _fader;

		public AlbumWindow AlbumWindow { get; set; }


		private Animator _animator;


		public override void Awake()
		{
			base.Awake();
			// Show and Hide both use this child, so the window needs a child named Fader.
			_fader = transform.FindChild("Fader");
			// Removed in OnDestroy, so a destroyed window stops receiving updates.
			AlbumState.DuplicateGiven += AlbumStateOnDuplicateGiven;
			AddPremiumDecor();
			_animator = GetComponent<Animator>();

			if (!PlayerPrefs.HasKey("AlbumTutor3Complete")) {
				PlayTutorialSound();
			}
		}

		void PlayTutorialSound()
		{
			string audioToPlay = Localization.Get("SND_ALBUM_TUTOR_3");
			MasterAudio.PlaySound(audioToPlay, 1.0f);
			PlayerPrefs.SetString("AlbumTutor3Complete", "true");
		}

		private void AddPremiumDecor() {
			Debug.Log("AddPremiumDecor");
			_premiumDecor = transform.GetComponentsInChildren<Transform>()
									 .Where(child => child.name.Contains(PremiumDecorTrigger))
									 .Select(child => child.gameObject)
									 .ToArray();
		}

		/// <summary>
		/// Freezes the animator and removes the input blocker.
		/// </summary>
		private void OnOpenEnd() {
			_animator.speed = 0;
			_animator.enabled = false;
			_blockUI.SetActive(false);
		}

		public void SetPremium(bool premium)
		{
			Debug.Log("SetPremium");
			if (_premiumDecor.Length == 0) { return; }

			_premiumDecor.ForEach(decor => {
				decor.SetActive(premium);
			});
		}

		public void Update()
		{
		}

		public override void Show(bool isInvercedDirection = false)
		{
			base.Show(isInvercedDirection);
			_fader.gameObject.SetActive(true);
            _duplicatesSlider.value = AlbumState.DuplicatesProgress;
            _stickers = AlbumState.OpenNextPack();
            // Includes inactive views. The pack must not hold more stickers than there are views:
            // with 3 stickers and 5 views, the first 3 are bound and the other 2 are left unbound.
            var stickerViews = GetComponentsInChildren<StickerView>(true);
            for (var i = 0; i < _stickers.Count; i++)
            {
				Sticker sticker = _stickers[i];
				StickerView stickerView = stickerViews[i];
				stickerView.Init(sticker, AlbumWindow, true);
				// Removed on the first click, so each view counts only once toward
				// _openedStickers.
				stickerView.Clicked += StickerViewClicked;
            }
        }

        private void AlbumStateOnDuplicateGiven()
        {
            _duplicatesSlider.value = AlbumState.DuplicatesProgress;
            // Below 1, the slider only shows progress. At 1, the chest icon appears and the slider
            // visually restarts at 0.
            if (_duplicatesSlider.value < 1f)
            {
                return;
            }
            _giveChestIcon.SetActive(true);
            _duplicatesSlider.value = 0f;
        }

		private void StickerViewOnOpened(StickerView stickerView)
		{
		}

		private void StickerViewClicked(StickerView stickerView)
		{
			stickerView.Clicked -= StickerViewClicked;
			_openedStickers++;
			stickerView.StickerDataModel.ProcessAfterOpening();

			// Closes once the click count reaches the pack size, for example on the third click
			// for a pack of 3.
			if (_openedStickers >= _stickers.Count) {
				Close();
			}
		}

		public override void Hide()
		{
			// Reset here so the next pack's count starts from zero.
			_openedStickers = 0;
			base.Hide();
			_fader.gameObject.SetActive(false);
		}

		public void OnDestroy()
		{
			AlbumState.DuplicateGiven -= AlbumStateOnDuplicateGiven;
		}
	}
}
