/*
 * Runs the sticker album screen. Awake reads progress from the injected AlbumState and wires page,
 * scroll, purchase and sticker events. Open loads the sticker prefab and spawns a view for every
 * unstuck sticker. Each frame, Update refreshes the pack counter, the premium decor and the
 * sticker handlers. After a snap, only the current page and its neighbours stay shown, and every
 * explicit scroll first shows all pages. A one-second Lock drops repeated taps on chest opening,
 * page opening and closing.
 */
using System;
using System.Linq;
using DarkTonic.MasterAudio;
using DG.Tweening;
using DRARITEC.Album;
using DRARITEC.Audio;
using DRARITEC.Generic.Monads;
using DRARITEC.DormeNo.InAppPurchase;
using DRARITEC.DormeNo.View;
using DRARITEC.Statistics;
using DRARITEC.UI;
using UniRx;
using UniRx.Triggers;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using UnityUi.Localization;
using Observable = UniRx.Observable;

namespace DRARITEC.DormeNo.UI
{
	/// <summary>
	/// Album screen window that works with SnapScroll, PageView, StickerView and OpenChestWindow,
	/// all found or created at runtime.
	/// </summary>
	public class AlbumWindow : Window
	{
		[Dependency] public AlbumState AlbumState { get; set; }

		[Dependency] public InAppSettings InAppSettings { private get; set; }
		[Dependency] public PurchaseProcessor PurchaseProcessor { get; set; }
		[Dependency] public Container Container { get; set; }



		[SerializeField] private PageView _albumTitlePage;

		[SerializeField] private Slider _fillSlider;
		[SerializeField] private Text _stickerText;
		[SerializeField] private Transform _stickersPanel;
		[SerializeField] private Transform _chestPanel;
		[SerializeField] private Window _pagesWindow;
		[SerializeField] private Animator _cardsAnimator;
		[SerializeField] private Animator _chestAnimator;

		/// <summary>
		/// If left empty in the inspector, AddPremiumDecor fills it in Awake by searching child
		/// names.
		/// </summary>
		[SerializeField] GameObject[] premiumDecor;

		public Transform StickersPanel
		{
			get { return _stickersPanel; }
		}

		/// <summary>
		/// Hidden while a sticker is held down and shown again when it is released.
		/// </summary>
		[SerializeField] GameObject[] _hiddenObjects;

		[SerializeField] GameObject _pictureFader;
		[SerializeField] GameObject _counter;
		[SerializeField] Text _counterText;

		private PageView[] _pages;
		private OpenChestWindow _openChestWindow;
		private StickerSlotView[] _slotViews;

		private SnapScroll _SnapScroll;

		private IDisposable _duplicatesObserver;
		/// <summary>
		/// Count already shown in the text and slider; _stickerStep is how far the next step moves
		/// it.
		/// </summary>
		private int _lastSticker;
		private int _stickerStep;
		private Animator _windowAnimator;
		private bool _playStickerAnimation;

		private const string PremiumDecorTrigger = "PremiumDecor";
		private StickerView[] _stickers;
		private StickerView _stickerPrefab;



		GameObject currentPicture;

		public bool CanDragCard {
			get {
				return _SnapScroll.CanDrag;
			}
		}

		public PageView CurrentPageView {
			get { return _curentPage; }
			set {
				_curentPage = value;
				Debug.Log("_curentPage" + (_curentPage != null ? _curentPage.name : "null"));
			}
		}

		PageView _curentPage;

		bool _lock;

		/// <summary>
		/// Setting true starts a timer that clears the flag one second later, and later sets do not
		/// cancel it. For example, OpenPage at 0 s locks, a second tap at 0.5 s returns early, and
		/// a tap at 1.1 s goes through.
		/// </summary>
		private bool Lock {
			get {
				return _lock;
			}
			set {
				if (value) {
					Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ => _lock = false);
				}
				_lock = value;
			}
		}


		public override void Awake()
		{
			base.Awake();
			// Pages are collected once, so OnStickerDone is only wired for pages that exist at
			// Awake.
			_pages = GetComponentsInChildren<PageView>();
			_pages.ForEach((page) => {
				page.OnStickerDone += OnStickerDone;
			});

			_slotViews = GetComponentsInChildren<StickerSlotView>();
			// Removed again in OnClose.
			PurchaseProcessor.ProductPurchased += AddAfterPurchase;

			_SnapScroll = GetComponentInChildren<SnapScroll>();
			_SnapScroll.PageChanged += SnapScrollOnPageChanged;
			_SnapScroll.StartDrag += ActivateAllPages;
			_SnapScroll.StartChangingPage += SnapScrollOnStartChangingPage;
			_windowAnimator = GetComponent<Animator>();
			// Progress starts at its final values, so any later stepping begins from the current
			// count.
			_fillSlider.value = AlbumState.FillProgress;
			_stickerText.text = AlbumState.ProgressText;
			_lastSticker = AlbumState.StikerCount;
			AddPremiumDecor();
			UpdateStickerViews();

			// PlayTutorialSound writes the key, so the clip plays only until the key has been
			// saved once.
			if (!PlayerPrefs.HasKey("AlbumTutor2Complete")) {
				PlayTutorialSound();
			}
		}


		void PlayTutorialSound()
		{
			string audioToPlay = Localization.Get("SND_ALBUM_TUTOR_2");
			MasterAudio.PlaySound(audioToPlay, 1.0f);
			PlayerPrefs.SetString("AlbumTutor2Complete", "true");
		}

		private void SnapScrollOnStartChangingPage()
		{
			Sound.AlbumPage.Play();
		}


		/// <summary>
		/// Clones the art under the fader at scale zero and tweens it to the source's Scale over
		/// 0.5 s. Calls within one second of the last one are ignored, and that timer is bound to
		/// this gameObject. Clicking the clone calls HidePicture.
		/// </summary>
		public void ShowPicture(UniQueArtManager uniQueArtManager)
		{
			if (isStickerLock) {
				return;
			}
			isStickerLock = true;
			Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ => isStickerLock = false).AddTo(gameObject);
			currentPicture = Instantiate(uniQueArtManager.gameObject, _pictureFader.transform);
			float finalScale = uniQueArtManager.Scale;
			currentPicture.transform.localScale = new Vector3(0, 0, 0);
			var pictureArt = currentPicture.GetComponent<UniQueArtManager>();
			var pictureRect = currentPicture.GetComponent<RectTransform>();
			pictureRect.anchoredPosition = new Vector2(uniQueArtManager.Position.x, uniQueArtManager.Position.y);
			pictureArt.OnClick += HidePicture;
			_pictureFader.SetActive(true);

			currentPicture.transform.DOScale(finalScale, 0.5f);
		}

		private bool isStickerLock = false;

		public void HidePicture()
		{
			_pictureFader.SetActive(false);

			if (currentPicture != null)
			{
				Destroy(currentPicture);
			}
		}

		void UpdateCounterIcon()
		{
			if (AlbumState.Data.StickerPacksStack.Count == 0) {
				_counter.gameObject.SetActive(false);
			}
			else {
				_counter.gameObject.SetActive(true);
				_counterText.text = AlbumState.Data.StickerPacksStack.Count.ToString();
			}
		}

		/// <summary>
		/// Handlers are removed before being added, so the repeated calls from Update never
		/// register a sticker twice.
		/// </summary>
		void UpdateStickerViews()
		{
			_stickers = null;
			_stickers = StickersPanel.transform.GetComponentsInChildren<StickerView>();
			// An empty panel leaves _stickers as an empty array, not null, so Update keeps
			// comparing counts.
			if (_stickers.Length == 0) { return; }

			_stickers.ForEach(sticker =>
			{
				sticker.OnStickerUp -= StickerOnStickerUp;
				sticker.OnStickerDown -= StickerOnStickerDown;
				sticker.OnStickerUp += StickerOnStickerUp;
				sticker.OnStickerDown += StickerOnStickerDown;
			});
		}

		private void UpdateHiddenObject(bool show)
		{
			_hiddenObjects.ForEach(hide => {
				ShowObject(hide, show);
			});
		}

		/// <summary>
		/// Moving the slot and then its parent to last sibling draws the slot above the rest. With
		/// duplicate ids, only the first match is used.
		/// </summary>
		private void UpdateStickerSibling(StickerView sticker)
		{
			var slotView = _slotViews.Where(_slot => _slot.Id == sticker.StickerDataModel.Data.Id).FirstOrDefault();
			if (slotView == null)
			{
				Debug.LogError("Slot not found: " + sticker.StickerDataModel.Data.Id);
				return;
			}
			slotView.transform.SetAsLastSibling();
			slotView.transform.parent.SetAsLastSibling();
		}

		private void StickerOnStickerUp(StickerView sticker)
		{
			UpdateStickerSibling(sticker);
			UpdateHiddenObject(true);
		}

		private void ShowObject(GameObject obj, bool show) {
			obj.SetActive(show);
			Image image = obj.GetComponent<Image>();
			if (image != null) {
				image.enabled = show;
			}
		}

		private void StickerOnStickerDown(StickerView sticker)
		{
			// Reparenting takes the sticker out of StickersPanel. The panel's child count then
			// differs from _stickers, so the next Update rescans.
			sticker.transform.parent = StickersPanel.transform.parent;
			sticker.transform.SetAsLastSibling();
			UpdateHiddenObject(false);
			UpdateStickerSibling(sticker);
		}

		void ShowChestPanel(bool Show) {
			_chestPanel.gameObject.SetActive(Show);
		}

		/// <summary>
		/// GetComponentsInChildren without includeInactive skips inactive children. It also matches
		/// this object itself if its name contains the trigger.
		/// </summary>
		private void AddPremiumDecor()
		{
			if (premiumDecor.Length != 0) { return; }
			Transform[] children = transform.GetComponentsInChildren<Transform>();
			premiumDecor = children.Where(child => child.name.Contains(PremiumDecorTrigger))
								   .Select(child => child.gameObject)
								   .ToArray();
		}

		private void UpdateButtonPremium(bool premium)
		{
			if (premiumDecor.Length == 0) { return; }

			premiumDecor.ForEach(decor => {
				decor.SetActive(premium);
			});
		}

		void SnapScrollOnPageChanged(PageView page)
		{
			UpdateVisiblePage(page);
			_SnapScroll.UnlockScrolling();
		}

		/// <summary>
		/// Pages are compared by sibling index. With the current page at index 3, pages 2, 3 and 4
		/// are shown and all others are hidden.
		/// </summary>
		void UpdateVisiblePage(PageView page)
		{

			CurrentPageView = page;

			int currentIndex = page.transform.GetSiblingIndex();

			_pages.ForEach(pageTemp => {
				int pageIndex = pageTemp.transform.GetSiblingIndex();
				if (pageIndex == currentIndex || pageIndex == currentIndex + 1 || pageIndex == currentIndex - 1) {
					pageTemp.ShowPage(true);
				}
				else {
					pageTemp.ShowPage(false);
				}
			});
                        
		}

		private void ActivateAllPages()
		{
			_pages.ForEach(pageTemp => {
				pageTemp.ShowPage(true);
			});
		}

		/// <summary>
		/// Returns the first slot with the id, or null after logging an error.
		/// </summary>
		public StickerSlotView GetSlot(string slotId)
		{
			var slot = _slotViews.Where(s => s.Id == slotId).FirstOrDefault();
			if (slot != null)
			{
				return slot;
			}
			Debug.LogError("slotId=" + slotId + " not found");
			return null;
		}

		public void Update()
		{
			UpdateCounterIcon();
			// The cards animator's Full flag is true whenever unstuck stickers remain.
			_cardsAnimator.SetBool("Full", AlbumState.UstickedStickers.Count > 0);

			UpdateButtonPremium(AlbumState.NextPackIsPremium);

			// Rescans on the first frame, and again whenever a sticker view is added to or removed
			// from the panel.
			if (_stickers != null)
			{
				if (_stickers.Length != StickersPanel.transform.childCount)
				{
					UpdateStickerViews();
				}
			}
			else
			{
				UpdateStickerViews();
			}
		}

		public void OnStickerDone(PageView page)
		{
			_windowAnimator.SetTrigger("sticker");
		}

		public override void Open()
		{
			base.Open();
			_pagesWindow.Show(false);
			// The prefab is loaded again on every Open, before CreateSticker needs it.
			var sticker = UIController.BundleUi.LoadAsset<GameObject>("Sticker");
			_stickerPrefab = sticker.GetComponent<StickerView>();
			CreateSticker();
		}

		/// <summary>
		/// Same setup as CreateSticker for a single sticker, but it also moves the view to last
		/// sibling.
		/// </summary>
		public void AddSticker(Sticker sticker)
		{
			var stickerTemp = Instantiate(_stickerPrefab);
			stickerTemp.transform.SetParent(_stickersPanel);
			stickerTemp.transform.localScale = Vector3.one;
			stickerTemp.transform.localPosition = Vector3.zero;
			stickerTemp.Mode = StickerView.StickerViewModes.OnTheCorrespondingPage;
			stickerTemp.Init(sticker, this);
			stickerTemp.Open();
			stickerTemp.transform.SetAsLastSibling();
		}

		public void CreateSticker()
		{
			AlbumState.UstickedStickers.ForEach(sticker => {
				var stickerTemp = Instantiate(_stickerPrefab);
				stickerTemp.transform.SetParent(_stickersPanel);
				stickerTemp.transform.localScale = Vector3.one;
				stickerTemp.transform.localPosition = Vector3.zero;
				stickerTemp.Mode = StickerView.StickerViewModes.OnTheCorrespondingPage;
				stickerTemp.Init(sticker, this);
				stickerTemp.Open();
			});
		}

		private void PlayAnimationSticker()
		{
			// The whole gap is taken in one step. With StikerCount 12 and _lastSticker 10, the
			// step is 2.
			_stickerStep = AlbumState.StikerCount - _lastSticker;
			_windowAnimator.SetTrigger("sticker");
		}


		private void OnStickerAnimationEvent()
		{
				_lastSticker += _stickerStep;

				_stickerText.text = _lastSticker + "/" + AlbumState.AllStickerCount;
				// The float casts avoid integer division, so 12 of 40 gives 0.3. If
				// AllStickerCount is 0, the result is NaN or infinity instead of an exception.
				_fillSlider.value = (float)_lastSticker / (float)AlbumState.AllStickerCount;
		}


		/// <summary>
		/// Snaps text, slider and _lastSticker back to AlbumState, whatever stepping came before.
		/// </summary>
		private void OnStickerAnimationEventFinal()
		{
				_stickerText.text = AlbumState.ProgressText;
				_fillSlider.value = AlbumState.FillProgress;
				_lastSticker = AlbumState.StikerCount;

		}

		private void OnEndStickerAnimationEvent()
		{
			_lastSticker = AlbumState.StikerCount;

			_playStickerAnimation = false;

			// The "kuba" trigger fires only when every sticker is collected and the flag is unset.
			// The flag is set right after, so it fires once per AlbumState.Data.
			string trigger = (AlbumState.StikerCount == AlbumState.AllStickerCount && !AlbumState.Data.KubaAllreadyGet) ? "kuba" : "AlbumIdle";

			if (trigger == "kuba") {
				AlbumState.Data.KubaAllreadyGet = true;

				Sound.AlbumComplete.Play();
				StatsCollector.LogEvent("Album_kuba_gained");
			}


			_windowAnimator.SetTrigger(trigger);
		}

		private void CubaEndAnimation()
		{
		}

		public void OnKubaGetClick()
		{
			_windowAnimator.SetTrigger("KubaGet");
		}


		/// <summary>
		/// With no unstuck stickers, the shop opens. Otherwise the panel's first child is moved to
		/// this window's position.
		/// </summary>
		public void OnStickersButtonClicked()
		{
			if (AlbumState.UstickedStickers.Count == 0) {
				UIController.OpenWindow("BuyChestWindow");
			}
			else {
				var stickerLast = StickersPanel.transform.GetChild(0);
				var stickerView = stickerLast.GetComponent<StickerView>();

				stickerView.transform.position = transform.position;
			}
		}

		/// <summary>
		/// Hides the chest panel while wind is open and shows it again on Closing. Each call adds
		/// another Closing handler.
		/// </summary>
		void UpdateClosed(Window wind) {
			wind.Closing += () => {
				ShowChestPanel(true);
			};

			ShowChestPanel(false);
		}

		/// <summary>
		/// With no packs in the stack, opens the shop instead of the chest window.
		/// </summary>
		public void OnChestButtonClicked()
		{
			if (Lock) {
				return;
			}
			Lock = true;
			int stickerPackCount = AlbumState.Data.StickerPacksStack.Count;
			if (stickerPackCount == 0)
			{
				UIController.OpenWindow("BuyChestWindow");
			}
			else {
				_openChestWindow = UIController.OpenWindow("OpenChestWindow") as OpenChestWindow;
				UpdateClosed(_openChestWindow);
				_openChestWindow.gameObject.SetActive(true);
				// SetPremium and AlbumWindow are set before Show, because Show passes AlbumWindow
				// to every sticker view's Init.
				_openChestWindow.SetPremium(AlbumState.NextPackIsPremium);
				_openChestWindow.AlbumWindow = this;
				_openChestWindow.Show(true);
				StatsCollector.LogEvent("Album_chest_opened");
				Sound.ChestOpen.Play();
			}
		}

		private void AddAfterPurchase(string storeId)
		{
			if (Lock) {
				return;
			}
			Lock = true;
		}

		/// <summary>
		/// All pages are shown so the scroll passes through visible pages. The PageChanged handler
		/// then hides those that are not neighbours.
		/// </summary>
		public void OpenPageSecondary(PageView page)
		{
			ActivateAllPages();
			_SnapScroll.GoToPage(page);
		}

		public void OpenPage(PageView page)
		{
			if (Lock) {
				return;
			}
			Lock = true;
			OpenPageSecondary(page);
		}

		public void CloseChapter()
		{
			_pagesWindow.Hide();
			_pagesWindow.Show(true);
			CurrentPageView = null;

		}

		public void HidePreviousPage(bool isInvercedDirection)
		{
			_pagesWindow.Hide(isInvercedDirection);
		}

		public void HideAllPages()
		{
			_pagesWindow.Hide();
			CurrentPageView = null;
		}

		public void OpenPageWithSlot(string slotId)
		{
			ActivateAllPages();
			// SingleOrDefault throws InvalidOperationException if more than one page reports the
			// slot.
			var page = _pages.SingleOrDefault(p => p.IsContainsSlot(slotId));
			if (CurrentPageView != page)
			{
				OpenPageSecondary(page);
			}
		}

		public void ScrollRight()
		{
			ActivateAllPages();
			_SnapScroll.ScrollByOne(true);
		}

		public void ScrollLeft()
		{
			ActivateAllPages();
			_SnapScroll.ScrollByOne(false);
		}

		/// <summary>
		/// Locked, so repeated close taps within one second are ignored.
		/// </summary>
		public override void Close() {
			if (Lock) {
				return;
			}
			Lock = true;

			OnClose();
		}

		private void OnClose()
		{
			// Unsubscribed before closing, matching the subscription in Awake.
			PurchaseProcessor.ProductPurchased -= AddAfterPurchase;
			var uiController = UIController as UIController;
			// The album is unloaded only after the last location finishes loading, while
			// base.Close runs right away without waiting.
			uiController.LoadLastLocation().DoOnCompleted(() => {
				uiController.UnloadAlbum();
			}).Subscribe();
			base.Close();
		}
	}
}
