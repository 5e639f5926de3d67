/*
 * Runs the UI canvas: it loads the UI asset bundle, swaps full-screen interfaces behind a fade,
 * and keeps a stack of open windows whose top is the newest. Awake creates the faders and
 * concatenates InitializationSequence, which by default runs the splash, config and bundle loading
 * in ShowLoadingCoroutine. Opening an interface stores its prefab and fades in;
 * ShowOpeningInterface then destroys the previous interface and instantiates the new one. Opening
 * a window pauses the gameplay player unless it is a BuddyPopUp, and closing it resumes the player
 * once only BuddyPopUps remain. Escape is routed to the top window, a running minigame, or
 * quitting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine.UI;

using DRARITEC.Audio;
using DRARITEC.Banner;
using DRARITEC.Config;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.UI;
using UnityEngine;
using UniRx;
using UnityDI;
using UnityDI.SceneObjectBinding;
using DRARITEC.Interactivity;

namespace DRARITEC.UI
{
    public class BaseUiController : SceneObject
    {
        public const string WebRecourcePatch = "http://cdn.gamestudio.example/app/Update1/";

        private AlbumWindow _albumWindowPrefab;

        [SerializeField]
        private float _showLogoTime;

        /// <summary>
        /// Searched by exact object name before the UI bundle, so interfaces listed here open even
        /// before BundleUi is loaded.
        /// </summary>
        [SerializeField]
        private Interface[] _localInterfaces;

        [SerializeField]
        private bool _skipLoading;

        [SerializeField]
        private Fader _faderPrefab;
        [SerializeField]
        private Fader _faderAnimalsPrefab;

        [SerializeField]
        private GameObject _loadingCirclePrefab;

        [SerializeField]
        private GameObject _NoBandlesPrefab;

        [SerializeField]
        private GameObject _blockUI;

        [Dependency]
        public BannerManager BannerManager { get; set; }

        protected string _uiAssetBundlesPath = "http://cdn.gamestudio.example/app/Update1/AssetBundles/android/";
        /// <summary>
        /// Awake subscribes to these with Observable.Concat, so each runs only after the previous
        /// one completes. Overrides of Init add entries in order.
        /// </summary>
        protected List<IObservable<Unit>> InitializationSequence = new List<IObservable<Unit>>();
        private bool _isAgeConfirmed;
        protected GameObject _loadingCircle;

        private Fader _fader;
        private Fader _faderAnimals;
        protected Interface _loadingInterfacePrefab;

        private Interface _lastLoadedInterface;

        private Window _lastOpenedWindow;

        /// <summary>
        /// Enumeration and First() start at the top of the stack, which is the window opened last.
        /// </summary>
        private Stack<Window> _openedWindows = new Stack<Window>();

        private AssetBundle _albumAssetBundle;

        private bool _isAssetBundlesLoaded;

        public bool SkipLoading
        {
            get
            {
                return _skipLoading;
            }
        }

        public AssetBundle BundleUi
        {
            get;
            private set;
        }

        [Dependency]
        public RemoteConfigSystem RemoteConfigSystem
        {
            get;
            set;
        }

        public bool IsMinigame { get; set; }

        public bool IsSceneLoading { get; set; }

        public Interface OpenedInterface
        {
            get;
            private set;
        }

        public event Action<string> OnPlaylistSwitched;

        public event Action MinigameLoaded;

        public event Action UiAssetBundlesLoaded;

        private void OnUiAssetBundlesLoaded()
        {
            if (UiAssetBundlesLoaded != null)
            {
                UiAssetBundlesLoaded.Invoke();
            }
        }
        protected void OnMinigameLoaded()
        {
            if (MinigameLoaded != null)
            {
                MinigameLoaded.Invoke();
            }
        }

        public event Action<Interface> InterfaceLoadingStarted;

        public void OnInterfaceLoadingStarted(Interface iface)
        {
            IsSceneLoading = true;
            if (InterfaceLoadingStarted != null)
            {
                InterfaceLoadingStarted(iface);
            }
        }

        /// <summary>
        /// Enum.Parse throws for a name that is not a MiniGame member. A member with no case below
        /// still raises OnPlaylistSwitched, with an empty name.
        /// </summary>
        public virtual void LoadMinigame(string minigameName)
        {
            IsMinigame = true;
            var playlist = string.Empty;
            switch ((MiniGame)Enum.Parse(typeof (MiniGame), minigameName))
            {
                case MiniGame.Catch_Leo:
                case MiniGame.Catch_Mila:
                    playlist = "Minigame normal";
                    break;
                case MiniGame.Memory_Leo:
                case MiniGame.Memory_Yara:
                    playlist = "Minigame slow";
                    break;
                case MiniGame.Runner_Tig:
                case MiniGame.Runner_Yara:
                    playlist = "Minigame intensive";
                    break;
                case MiniGame.Labyrinth_Mila:
                case MiniGame.Labyrinth_Leo:
                    playlist = "Minigame slow2";
                    break;
                case MiniGame.Simon_Mila:
                case MiniGame.Simon_Tig:
                    playlist = "Minigame ambient";
                    break;
            }
            SwitchPlayList(playlist);
        }

        /// <summary>
        /// The base version only clears IsMinigame; any loading is left to overrides.
        /// </summary>
        public virtual void LoadLocation(string locationName)
        {
            IsMinigame = false;
        }

        protected void SwitchPlayList(string playlist)
        {
            if (OnPlaylistSwitched != null)
            {
                OnPlaylistSwitched(playlist);
            }
        }

        public int OpenedWindowsCnt
        {
            get
            {
                return _openedWindows.Count();
            }
        }

        public Window LastOpenedWindow
        {
            get
            {
                return _lastOpenedWindow;
            }
        }

        public event Action<Interface> InterfaceOpened;

        public void BlockInput(bool block)
        {
            if (block)
            {
                _blockUI.SetActive(true);
            }
            else
            {
                _blockUI.SetActive(false);
            }
        }

        private void OnInterfaceOpened(Interface i)
        {
            if (InterfaceOpened != null)
            {
                InterfaceOpened(i);
            }
        }

        public Window GetOpenedWindowByName(string windowName)
        {
            // Substring match on instance names, searched from the top of the stack. Returns null
            // when nothing matches.
            return _openedWindows.FirstOrDefault(w => w.name.Contains(windowName));
        }

        public Window GetWindowByContent(string contentName)
        {
            // Returns the first CustomContentWindow from the top whose content object name
            // contains contentName.
            foreach (var w in _openedWindows.Where(w => w is CustomContentWindow))
            {
                var customContentWindow = w as CustomContentWindow;
                if (customContentWindow.ContentName.Contains(contentName))
                {
                    return customContentWindow;
                }
            }
            return null;
        }

        public event Action<Window> WindowOpened;

        private void OnWindowOpened(Window wnd)
        {
            if (WindowOpened != null)
            {
                WindowOpened(wnd);
            }
        }

        public event Action<Window> WindowClosed;

        private void OnWindowClosed(Window wnd)
        {
            // The player resumes once no window that pauses it (any but a BuddyPopUp) is still open.
            var opened = OpenedInterface as GameplayInterface;
            if (opened != null && opened.PlayerAgent != null && _openedWindows.All(w => w is BuddyPopUp))
            {
                opened.PlayerAgent.PauseFromUI(false);
            }

            // Unsubscribing here means this handler runs once for each window that OpenWindow
            // subscribed.
            wnd.Closed -= OnWindowClosed;
            if (WindowClosed != null)
            {
                WindowClosed(wnd);
            }
        }

        public bool FaderIsVisible
        {
            get
            {
                // Checks only the plain fader, not the animals one.
                return _fader.gameObject.activeSelf;
            }
        }

        public void OpenInterface(string interfacePrefabName, bool withFader = true, bool faderAnimals = true, Action callback = null)
        {
            // Exact name match against the local list. Any other name is loaded from BundleUi,
            // which must already be loaded.
            var iface = _localInterfaces.FirstOrDefault(i => i.name == interfacePrefabName);
            var prefabToInstantiate = iface == null ? BundleUi.LoadAsset<GameObject>(interfacePrefabName) : iface.gameObject;
            OpenInterface(prefabToInstantiate.GetComponent<Interface>(), withFader, faderAnimals, callback);

        }

        public void OpenInterface(Interface interfaceToOpen, bool withFader = true, bool faderAnimals = true, Action callback = null)
        {
            // Kept for ShowOpeningInterface. That runs after the fader's one-second fade-in when a
            // fader is shown here, or at once otherwise. A second call before then replaces the
            // prefab.
            _loadingInterfacePrefab = interfaceToOpen;
            if (withFader && !FaderIsVisible)
            {
                ShowFader(faderAnimals).OnComplete(
                    () => ShowOpeningInterface(callback));
            }
            else
            {
                ShowOpeningInterface(callback);
            }
        }

        public void CloseLastInterface()
        {
            if (_lastLoadedInterface != null)
            {
                // Close is called before the object is destroyed. The reference stays until
                // ShowOpeningInterface overwrites it.
                _lastLoadedInterface.Close();
                Destroy(_lastLoadedInterface.gameObject);
            }
        }

        protected IEnumerator LoadAlbumFromLocal()
        {
            string path = Application.streamingAssetsPath + "/AssetBundles/album";

            Debug.Log("Loading local album asset bundle from " + path);
            // Loaded from the StreamingAssets folder. The coroutine waits on the request before
            // reading assetBundle.
            var req = AssetBundle.LoadFromFileAsync(path);
            yield return req;
            _albumAssetBundle = req.assetBundle;

            var prefab = _albumAssetBundle.LoadAsset<GameObject>("AlbumWindowNew_");
            var albumWindowPrefab = prefab.GetComponent<AlbumWindow>();
            var albumWnd = OpenWindow(albumWindowPrefab);
            // As first sibling it is drawn beneath the canvas's other children, including windows
            // already open.
            albumWnd.GetComponent<RectTransform>().SetAsFirstSibling();

            _isAssetBundlesLoaded = true;
        }

        public void UnloadAlbum()
        {
            // Unload(true) also unloads every asset loaded from the bundle, not just the bundle
            // itself.
            _albumAssetBundle.Unload(true);
        }

        /// <summary>
        /// Empty in the base class; OpenAlbumCoroutine is available for overrides to start.
        /// </summary>
        public virtual void OpenAlbum()
        {
            
        }

        protected IEnumerator OpenAlbumCoroutine()
        {
            yield return LoadAlbumFromLocal();
        }

        private void AlbumWndClosed(Window albumWnd)
        {
            albumWnd.Closed -= AlbumWndClosed;
            _albumWindowPrefab = null;
            Resources.UnloadUnusedAssets();
        }

        public Window OpenWindow(string windowPrefabName)
        {
            var prefab = BundleUi.LoadAsset<GameObject>(windowPrefabName);
            return OpenWindow(prefab.GetComponent<Window>());
        }

        public Window OpenWindow(Window wndPrefab)
        {
            var opened = OpenedInterface as GameplayInterface;
            // Every window except a BuddyPopUp pauses the gameplay player; OnWindowClosed resumes
            // it.
            if (opened != null && opened.PlayerAgent != null && !(wndPrefab is BuddyPopUp))
            {
                opened.PlayerAgent.PauseFromUI(true);
            }
            // Для предотвращения 2х нажатий
            if (_lastOpenedWindow && _lastOpenedWindow.name.Contains(wndPrefab.name))
            {
                // Instance names carry a "(Clone)" suffix, so Contains matches the prefab name.
                // Once that window is destroyed, Unity's bool test on it is false and this check
                // is skipped.
                return _lastOpenedWindow;
            }

            Window wnd = Instantiate(wndPrefab);
            // Parented to the canvas with scale reset; zero offsets make the rect fill its
            // anchors.
            wnd.transform.SetParent(transform);
            wnd.transform.localScale = Vector3.one;
            var rect = wnd.GetComponent<RectTransform>();
            rect.offsetMin = rect.offsetMax = Vector2.zero;

            // Pushed before Open, so the window already counts as open while Open and the
            // WindowOpened handlers run.
            _openedWindows.Push(wnd);
            _lastOpenedWindow = wnd;

            wnd.Open();
            OnWindowOpened(wnd);

            wnd.Closed += OnWindowClosed;

            return wnd;
        }

        public void OnDestroy()
        {
            // The count is read once because popping shrinks the stack. Windows close instantly,
            // top to bottom.
            var windowStackCount = _openedWindows.Count;
            for (int i = 0; i < windowStackCount; i++)
            {
                var wnd = _openedWindows.Pop();
                wnd.InstantClose();
            }
        }

        public void CloseAllWindows()
        {
            // Same pop loop, but objects are destroyed directly without Close being called on
            // them.
            var windowStackCount = _openedWindows.Count;
            for (int i = 0; i < windowStackCount; i++)
            {
                var wnd = _openedWindows.Pop();
                Destroy(wnd.gameObject);
            }
        }

        public void CloseLastWindow()
        {
            // Only calls Close on the top window; this method does not change the stack.
            if (_openedWindows.Count == 0) return;
            var top = _openedWindows.Peek();
            top.Close();
        }

        public void CloseWindow(string windowName)
        {
            CloseWindow(_openedWindows.FirstOrDefault(wnd => wnd.name.Contains(windowName)));
        }

        public void CloseWindow(Window window)
        {
            // The close sound plays even when the stack is empty or the window is not in it,
            // including a null from the name lookup.
            Sound.Close.Play();
            if (_openedWindows.Count == 0)
            {
                return;
            }
            if (_openedWindows.Contains(window))
            {
                var buff = new Stack<Window>();
                // Pops into a buffer until the match, then pushes the buffer back so the other
                // windows keep their order.
                while (_openedWindows.Count > 0)
                {
                    var wnd = _openedWindows.Pop();
                    if (wnd == window)
                    {
                        Destroy(wnd.gameObject);
                        break;
                    }
                    buff.Push(wnd);
                }
                // For a stack A (top), B, C, closing B moves A to the buffer, destroys B and
                // pushes A back, leaving A, C.
                while (buff.Count > 0)
                {
                    var wnd = buff.Pop();
                    _openedWindows.Push(wnd);
                }
            }
            // Runs on every call, whether or not a window was removed.
            Resources.UnloadUnusedAssets();
        }

        protected void ShowOpeningInterface(Action callback)
        {
            // The fade-out starts first and runs while the new interface is built behind it.
            HideFader();

            // With no stored prefab, only the fader is hidden.
            if (_loadingInterfacePrefab == null)
            {
                return;
            }

            CloseLastInterface();

            Interface iface = Instantiate(_loadingInterfacePrefab);
            iface.transform.SetParent(transform);
            iface.transform.localScale = Vector3.one;

            // Both faders are moved above the new interface so later fades cover it.
            _fader.GetComponent<RectTransform>().SetAsLastSibling();
            _faderAnimals.GetComponent<RectTransform>().SetAsLastSibling();

            var rect = iface.GetComponent<RectTransform>();
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            if (iface is GameplayInterface)
            {
                // With windows still open, each window's Closing re-checks the count through
                // AllWindowsClosed and unblocks input at zero. Otherwise input is unblocked now.
                if (OpenedWindowsCnt > 0)
                {
                    foreach (var w in _openedWindows)
                    {
                        w.Closing += AllWindowsClosed;
                    }
                }
                else
                {
                    BlockInput(false);
                }
            }

            // Runs only when moving from a minigame to gameplay and the RattingDialogShow key
            // exists. The first time it initializes the banner manager; later times it shows a
            // banner if possible.
            if (_lastLoadedInterface is MiniGameInterface 
                && iface is GameplayInterface
                && PlayerPrefs.HasKey("RattingDialogShow"))
            {
                if(!BannerManager.Inited)
                {
                    BannerManager.Init();
                }
                else
                {
                    BannerManager.ShowBannerIfPossible();
                }
            }

            // Remembered so the next ShowOpeningInterface closes and destroys it.
            _lastLoadedInterface = iface;

            Debug.Log("Showing interface " + iface.name);
            iface.Open();
            OnInterfaceOpened(iface);
            // Set after the InterfaceOpened handlers run, so they still see the previous value.
            OpenedInterface = iface;

            // Looks up an object named Camera so the canvas renders with it. If none is found, the
            // canvas camera stays unchanged.
            var camera = GameObject.Find("Camera");

            if (camera)
            {
                GetComponent<Canvas>().worldCamera = camera.GetComponent<Camera>();
            }

            if (callback != null)
            {
                callback();
            }
        }

        private void AllWindowsClosed()
        {
            if (OpenedWindowsCnt == 0)
            {
                BlockInput(false);
            }
        }

        private Fader _currentFader;
        public Tweener ShowFader(bool isAnimals = true)
        {
            // Remembered so HideFader fades out the same one. The returned tween is the one-second
            // fade-in.
            _currentFader = isAnimals ? _faderAnimals : _fader;
            _currentFader.gameObject.SetActive(true);
            return _currentFader.Show();
        }

        public void HideFader()
        {
            // Nothing to hide before the first ShowFader call.
            if (_currentFader == null) return;
            // The fader being hidden is kept: another may be shown before this hide completes.
            var fader = _currentFader;
            fader.Hide().OnComplete(
                () => fader.gameObject.SetActive(false)
            );
        }

        public void ShowLoadingCircle()
        {
            // Moved last so it draws above everything else. The circle itself is created in Start.
            _loadingCircle.GetComponent<RectTransform>().SetAsLastSibling();
            _loadingCircle.SetActive(true);
        }

        public void HideLoadingCircle()
        {
            _loadingCircle.SetActive(false);
        }

        protected virtual void Init()
        {
            // Runs in Awake before Concat subscribes. Overrides can add further steps after
            // calling this.
            InitializationSequence.Add(Observable.FromCoroutine(ShowLoadingCoroutine));
        }

        private IEnumerator LoadLocalAssetCoroutine()
        {
            // The coroutine waits for the load request; then BundleUi is set and
            // UiAssetBundlesLoaded fires.
            var req = AssetBundle.LoadFromFileAsync(Application.streamingAssetsPath + "/AssetBundles/ui");
            yield return req;

            BundleUi = req.assetBundle;

            _isAssetBundlesLoaded = true;

            OnUiAssetBundlesLoaded();
        }

        public bool IsInitialized { get; private set; }

        public override void Awake()
        {
            base.Awake();

            // Created in Awake so fades requested during initialization have them. They are
            // parented and hidden in Start.
            _fader = Instantiate(_faderPrefab);
            _faderAnimals = Instantiate(_faderAnimalsPrefab);

            Init();

            // IsInitialized is set on the first value the concatenated sequence emits. Each
            // FromCoroutine entry emits one when its coroutine ends.
            Observable.Concat(InitializationSequence).Subscribe(_ => IsInitialized = true);
        }

        private void Start()
        {
            // The controller and its children persist across scene loads.
            DontDestroyOnLoad(gameObject);
            _loadingCircle = Instantiate(_loadingCirclePrefab);

            PrepareFader(_fader);
            PrepareFader(_faderAnimals);

            _loadingCircle.transform.SetParent(transform);
            _loadingCircle.transform.localScale = Vector3.one;
            var rect = _loadingCircle.GetComponent<RectTransform>();
            rect.offsetMax = rect.offsetMin = Vector2.zero;
            _loadingCircle.SetActive(false);
        }

        private void PrepareFader(Fader fader)
        {
            fader.transform.SetParent(transform);
            fader.transform.localScale = Vector3.one;
            var rect = fader.GetComponent<RectTransform>();
            rect.offsetMax = rect.offsetMin = Vector2.zero;
            fader.gameObject.SetActive(false);
        }

        public virtual void Update()
        {
            // Escape goes to the top window first, then to a running minigame, and quits the app
            // only when neither exists.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                var minigame = FindObjectOfType<MinigameBase>();
                if (_openedWindows.Count > 0)
                {
                    Window wnd = _openedWindows.First();
                    // The character selection window, and any window open during a minigame, is
                    // not closed by Escape. Instead, an EndBriefWindow is cancelled if one exists.
                    if (!wnd.name.Contains("SelectCharacterWindow") && minigame == null)
                    {
                        // These windows ignore Escape entirely.
                        if (wnd.name.Contains("OpenChestWindow") || wnd.name.Contains("MotherCalling"))
                        {
                            return;
                        }
                        CloseLastWindow();
                    }
                    else
                    {
                        var endBrief = FindObjectOfType<EndBriefWindow>();
                        if (endBrief != null)
                            endBrief.Cancel();
                    }
                }
                else
                {
                    if (minigame != null)
                    {
                        minigame.Done();
                    }
                    else
                    {
                        Application.Quit();
                    }
                }
            }

            // Moved last every frame so the blocker, when active, covers all other UI, including
            // windows opened since.
            _blockUI.transform.SetAsLastSibling();
        }

        private string wndAfterParentControl = string.Empty;
        /// <summary>
        /// Opens the window directly; wndAfterParentControl is not set here.
        /// </summary>
        public void ShowWithParentControl(string wndName)
        {
            OpenWindow(wndName);
        }

        private void IsAgeConfirmed()
        {
            _isAgeConfirmed = true;
        }

        private void ParentControlWndClosed(Window wnd)
        {
            // The age flag is one-shot: it is cleared before the stored window opens.
            if (_isAgeConfirmed)
            {
                _isAgeConfirmed = false;
                OpenWindow(wndAfterParentControl);
            }
        }

        public IEnumerator ShowLoadingCoroutine()
        {

            // Data is copied from resources to persistent storage before localization and configs
            // are read.
            RemoteConfigSystem.CopyDataFromResourcesToPersistent();
            yield return RemoteConfigSystem.LoadLocalization();
            
            // With _skipLoading set, configs and the UI bundle load without splash screens.
            // Otherwise the splash, logo and headphones screens are shown around the same loads.
            if (_skipLoading)
            {
                yield return RemoteConfigSystem.LoadConfigsCoroutine();
                yield return LoadUiAssetBundles();
            }
            else
            {
                // These opens by name run before the UI bundle is loaded, so both splash
                // interfaces must be in _localInterfaces.
                OpenInterface("ObbevioInterface", false);

                yield return new WaitForSeconds(5f);

                // Fades over the splash with the plain fader, not the animals one.
                OpenInterface("GameLogoInterface", true, false);

                yield return RemoteConfigSystem.LoadConfigsCoroutine();

                yield return LoadUiAssetBundles();

                // Opened after the bundle load, so this interface may come from BundleUi.
                OpenInterface("Headphones_Advise", true, false);

                yield return new WaitForSeconds(2f);

            }

        }

        private void LoadAssetBundlesFromFtp(string url)
        {
            _loadingCirclePrefab.SetActive(true);
            int version = 0;
            string url_version = url + "_version.txt";
            // Reads a version number from url plus _version.txt, then loads the bundle through the
            // cache keyed by that version. A failure at either step falls back to the local
            // bundle.
            ObservableWWW.Get(url_version).DoOnError((System.Exception error)=>
            {
                StartCoroutine(LoadLocalAssetCoroutine());
            }).Subscribe(s =>
            {
                version = Int32.Parse(s);
                Debug.Log(string.Format("Version of asset {0} is {1}", url, version));
                ObservableWWW.LoadFromCacheOrDownload(url, version).  
                DoOnError((System.Exception error)=>
                {
                    StartCoroutine(LoadLocalAssetCoroutine());
                }).Subscribe(asset =>
                {
                    BundleUi = asset;
                    _isAssetBundlesLoaded = true;
                    OnUiAssetBundlesLoaded();
                });
            });
        }

        private IEnumerator LoadUiAssetBundles()
        {
            float time = Time.time;

            yield return LoadLocalAssetCoroutine();
            
            // Elapsed seconds of the load. With _showLogoTime 3, a 1.2 s load leaves 1.8 s to wait
            // and a 4 s load leaves none.
            time = Time.time - time;
            // Pads loading so the logo shows for at least _showLogoTime; the time the load took is
            // subtracted.
            yield return new WaitForSeconds(Mathf.Max(0f, _showLogoTime - time));
        }
    }
}
