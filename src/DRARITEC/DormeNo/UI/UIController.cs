/*
 * Runs scene transitions for the last opened location, minigames and the album scene, each behind
 * a fader and paired with an interface prefab from BundleUi. Transitions are built with
 * Observable.Create, so nothing starts until Subscribe. Each completes after its scene and
 * follow-up work, and returns Disposable.Empty, so unsubscribing cancels nothing. After a location
 * loads, LoadLastLocation settles the active character, then fetches that location's quest UI
 * asset bundle and initializes the quest system. It prefers a versioned download and falls back to
 * a local copy. A debug mode logs the UI objects under each touch or click.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DRARITEC.DormeNo.InAppPurchase;
using DRARITEC.DormeNo.Quest;
using UnityDI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using DRARITEC.Model;
using System.Linq;
using UniRx;

using DRARITEC.DormeNo.Model;
using DRARITEC.UI;

namespace DRARITEC.DormeNo.UI
{
	public class UIController : BaseUiController
	{
	    #region Dependencies

        [Dependency]
        public GameModel GameModel { get; set; }
	    
        [Dependency]
        public QuestSystem QuestSystem { get; set; }

        [Dependency]
        public IInAppPurchases InAppPurchases { get; set; }

	    #endregion
		
	    #region Fields and Properties

	    public Action OnCompleteLoadScene;

		
		/// <summary>
	    /// The bundle with quests UI
	    /// </summary>
	    public AssetBundle BundleQuestsUi;

        public bool DebugTouch = false;

	    #endregion

	    // Use this for initialization
	    protected override void Init()
	    {
	        base.Init();

	        // Only the observable is added here; the load begins when the sequence subscribes to
	        // it.
	        this.InitializationSequence.Add(this.LoadLastLocation());
	    }

		/// <summary>
		/// One-shot handler that removes itself on the first Closed event.
		/// </summary>
		void Wnd_Closed(Window wnd)
		{
			wnd.Closed -= this.Wnd_Closed;
		}

		public override void OpenAlbum()
		{
			base.OpenAlbum();
			// The fader is hidden only after the album window has opened.
			this.ShowFaderAndLoadAlbum("AlbumScene")
				.DoOnCompleted(HideFader)
				.Subscribe();
		}

		/// <summary>
		/// Unlike ShowFaderAndLoadScene, this leaves _loadingInterfacePrefab null and completes
		/// after OpenAlbumCoroutine, not after the scene load.
		/// </summary>
		IObservable<Unit> ShowFaderAndLoadAlbum(string sceneName)
		{
			// Completes once the album window is open.
			return Observable.Create<Unit> (obs =>
			{
				this.CloseLastInterface();

				var prefab = this.BundleUi.LoadAsset<GameObject>("AlbumInterface");

				var ui = prefab.GetComponent<Interface>();

				this.OnInterfaceLoadingStarted(ui);

				this._loadingInterfacePrefab = ui;

				this._loadingInterfacePrefab = null;

				// Scene loading starts only once the fader is fully shown.
				this.ShowFader (true).OnComplete(() =>
				{
					SceneManager.LoadSceneAsync (sceneName)
						.AsObservable ()
						.DoOnCompleted(() => 
						{
							Observable.FromCoroutine(this.OpenAlbumCoroutine).DoOnCompleted(obs.OnCompleted).Subscribe();
						})
						.Subscribe ();
				});
				return Disposable.Empty;
			});
		}

        IObservable<Unit> ShowFaderAndLoadScene(string sceneName, string interfaceName)
	    {
	        // Completes once the scene is loaded and its interface shown.
	        return Observable.Create<Unit>(obs =>
	        {
				this.CloseLastInterface();

				var prefab = this.BundleUi.LoadAsset<GameObject>(interfaceName);

				var ui = prefab.GetComponent<Interface>();

                this.OnInterfaceLoadingStarted(ui);
	            
                this._loadingInterfacePrefab = ui;

                // The fader is left shown; completion comes after ShowOpeningInterface displays
                // the interface set above.
                this.ShowFader(true).OnComplete(() =>
                {
                    SceneManager.LoadSceneAsync(sceneName)
                        .AsObservable()
				    	.DoOnCompleted(() => 
				    	{
						    this.ShowOpeningInterface(null);
						    obs.OnCompleted();
				    	})
                        .Subscribe();
                });
	            return Disposable.Empty;
	        });
	    }

	    public override void LoadMinigame(string minigameName)
	    {
	        base.LoadMinigame(minigameName);

	        // OnMinigameLoaded runs once the minigame scene is loaded and its interface shown.
	        this.ShowFaderAndLoadScene(minigameName, "MinigameInterface").DoOnCompleted(OnMinigameLoaded).Subscribe();
	    }

	    public override void LoadLocation(string locationName)
	    {
            base.LoadLocation(locationName);

            // Enum.Parse throws ArgumentException for a name that is not a Locations member,
            // before any load starts.
            this.GameModel.GameState.LastOpenedLocation = (Locations)Enum.Parse(typeof(Locations), locationName);
            this.LoadLastOpenedLocation();
	    }

	    public void LoadLastOpenedLocation()
	    {
            this.LoadLastLocation().Subscribe();
	    }

        public IObservable<Unit> LoadLastLocation()
        {
            return Observable.Create<Unit>(obs =>
            {
                // Which characters are unlocked is fixed at subscription. Their sleep and active
                // flags are read only after the scene loads.
                var locName = GameModel.GameState.LastOpenedLocation.ToString();

                // Leo always counts as unlocked; other characters count only once purchased.
                var notLockCharacters =
                    this.GameModel.GameState.Characters
                        .Where(character => character.CharacterType == CharacterType.Leo ||
                                            this.InAppPurchases.IsPurchasedCharacter(character.CharacterType))
                        .ToList();

                // The playlist switches before the fader and scene load start.
                this.SwitchPlayList(locName);

                this.ShowFaderAndLoadScene(locName, "GameplayInterface")
                    .DoOnCompleted(() =>
                    {
                        // Unused assets are freed after the scene change, before listeners and the
                        // loading flag are updated.
                        Resources.UnloadUnusedAssets();

                        if (this.OnCompleteLoadScene != null)
                        {
                            this.OnCompleteLoadScene();
                        }
                        this.IsSceneLoading = false;

                        // An empty unlocked list also opens the window, since All is true on an
                        // empty list. Otherwise, with nobody active, the last active character is
                        // taken. If it is asleep, the first awake one replaces it through
                        // ChangeCharacter; if it is awake, it is just marked active. Single throws
                        // unless exactly one unlocked character has that type.
                        if (notLockCharacters.All(ch => ch.IsSleeping))
                        {
                            this.OpenWindow("SelectCharacterWindow");
                        }
                        else if (notLockCharacters.Any(ch => !ch.IsSleeping))
                        {
                            if (notLockCharacters.All(ch => !ch.IsActive))
                            {
                                CharacterModel target =
                                    notLockCharacters
                                        .Single(ch => ch.CharacterType == GameModel.GameState.LastActiveCharacter);

                                if (target.IsSleeping)
                                {
                                    target = notLockCharacters.First(cha => !cha.IsSleeping);
                                    GameModel.ChangeCharacter(target.CharacterType);
                                }
                                else
                                {
                                    target.IsActive = true;
                                }

                            }

                        }

                        // Unloading with true also destroys objects loaded from the previous
                        // location's bundle.
                        if (BundleQuestsUi != null) BundleQuestsUi.Unload(true);

                        // The bundle URL is _uiAssetBundlesPath plus the lower-cased location name
                        // and "_questsui"; the version file adds "_version.txt".
                        var url = string.Format("{0}{1}_questsui", _uiAssetBundlesPath, locName.ToLower());
                        var version = 0;
                        var pathToVersion = url + "_version.txt";
                        ObservableWWW.Get(pathToVersion)
                            .Subscribe(s =>
                            {
                                // Text "3" gives version 3; unparseable text gives 0. A version
                                // different from the cached one makes LoadFromCacheOrDownload
                                // fetch again.
                                var isConverted = int.TryParse(s, out version);
                                if (!isConverted) version = 0;
                                print(String.Format("Version of asset {0} is {1}", url, version));
                                ObservableWWW.LoadFromCacheOrDownload(url, version)
                                    .Subscribe(asset =>
                                    {
                                        //если не удалось подгрузить бандл с апдейта
                                        if (asset == null)
                                        {
                                            this.LoadLocalAssets(locName);
                                        }
                                        //иначе подгружаем бандл с апдейта
                                        else
                                        {
                                            this.BundleQuestsUi = asset;
                                        }

                                        // All four outcomes end by initializing quests and
                                        // completing the observable: a bundle, a null result, a
                                        // download error or a version-file error.
                                        this.QuestSystem.Init(locName);
                                        obs.OnCompleted();
                                    },
                                        error =>
                                        {
                                            //если не удалось получить ассетбандл с обновлений подгружаем из пути где лежат локальные ассетбандлы
                                            this.LoadLocalAssets(locName);

                                            this.QuestSystem.Init(locName);
                                            obs.OnCompleted();
                                        });
                            },
                                exception =>
                                {
                                    //если не удалось получить проверочный файл с обновлений подгружаем из пути где лежат локальные ассетбандлы
                                    this.LoadLocalAssets(locName);

                                    this.QuestSystem.Init(locName);
                                    obs.OnCompleted();
                                });
                    })
                    .Subscribe();
                return Disposable.Empty;

            });
        }

        private void LoadLocalAssets(string locName)
        {
            // Builds StreamingAssets/AssetBundles/<location>_questsui, where {1} is the streaming
            // assets path and {0} the lower-cased location name.
            var path = string.Format("{1}/AssetBundles/{0}_questsui", locName.ToLower(),
                Application.streamingAssetsPath);
            print("Loading local asset bundles from " + path);
            // Any previous bundle is unloaded, with its objects, before the new one is loaded.
            if (BundleQuestsUi != null) BundleQuestsUi.Unload(true);
            BundleQuestsUi = AssetBundle.LoadFromFile(path);
        }


        // Update is called once per frame
	    public override void Update()
	    {
	        base.Update();

	        // base.Update always runs; touch and click logging needs DebugTouch.
	        if (this.DebugTouch == false)
	        {
	            return;
	        }

	        if (Input.touchCount > 0)
	        {
                // Only the first touch is read, and it is read on every frame it is held, while
                // the mouse path logs only on the press frame.
                var touch = Input.GetTouch(0);	            

	            this.OnPointerDown(touch.position);
	        }

	        if (Input.GetMouseButtonDown(0))
	        {
                var pos = (Vector2)Input.mousePosition;	            

	            this.OnPointerDown(pos);
	        }
	    }

	    public void OnPointerDown(Vector2 position)
	    {
            // Raycasts all UI under the point through the current EventSystem.
            PointerEventData pointerEvent = new PointerEventData(UnityEngine.EventSystems.EventSystem.current)
            {
                position = position
            };
            List<RaycastResult> results = new List<RaycastResult>();
            UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointerEvent, results);

            var objects = string.Empty;

            // Hits are joined as one line; for example, two hits give "Touch=>A:Touch=>B:". No
            // hits means no log.
            results.ForEach(hit => { objects += "Touch=>" + hit.gameObject.name + ":"; });

            if (!string.IsNullOrEmpty(objects))
            {
                Debug.Log(objects);
            }	        
	    }
	}
}
