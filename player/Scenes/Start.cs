// The game's start scenes as the Unity editor held them: _Preload, _Start (the UI controller and the composition
// root), the "ui" bundle and the five LOC_* locations. Other scene files add their parts through StartParts,
// UiBundle and LocationParts in their own Register().
using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Config;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.UI;
using DRARITEC.DormeNo.View;
using DRARITEC.UI;
using DRARITEC.UserInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using static DormeNoPlayer.Build;

namespace DormeNoPlayer
{
    /// <summary>
    /// Builds _Preload, _Start and the location scenes, registers the ui bundle and one empty
    /// quests bundle per location, and adds the energy command; other files add to the three
    /// dictionaries before the scenes are built.
    /// </summary>
    public static class StartScenes
    {
        /// <summary>
        /// Each of the five names is registered as a scene and gives a bundle name, as "LOC_Glade"
        /// gives "loc_glade_questsui".
        /// </summary>
        public static readonly string[] LocationScenes = { "LOC_Glade", "LOC_Forest", "LOC_Cave2", "LOC_Hills", "LOC_Cliffs" };

        // Prefabs of the "ui" bundle by asset name.
        public static readonly Dictionary<string, Func<GameObject>> UiBundle = new Dictionary<string, Func<GameObject>>();

        // Builders of more _Start objects by contributor (the UI canvas is "UI").
        public static readonly Dictionary<string, Action> StartParts = new Dictionary<string, Action>();

        // Builders of a location's own objects by contributor, called with the scene name.
        public static readonly Dictionary<string, Action<string>> LocationParts = new Dictionary<string, Action<string>>();

        /// <summary>
        /// Registers the scenes and bundles and adds the energy command; parts added to StartParts,
        /// LocationParts or UiBundle later still reach the builders, because these read the
        /// dictionaries only when they run.
        /// </summary>
        public static void Register()
        {
            SceneManager.Register("_Preload", () =>
            {
                // _Preload holds just these two objects.
                Go("AndroidAlert", null, typeof(AndroidAlertMain));
                Go("PreloadPermission", null, typeof(PreloadPermission));
            });
            SceneManager.Register("_Start", BuildStart);
            // Since C# 5 a foreach variable is new on each pass, so each lambda keeps its own
            // scene name.
            foreach (var loc in LocationScenes) SceneManager.Register(loc, () => BuildLocation(loc));

            UiBundle["GameplayInterface"] = GameplayInterface;
            UiBundle["MinigameInterface"] = () => Prefab("MinigameInterface", null, typeof(RectTransform), typeof(MiniGameInterface));
            // UiBundle is walked inside the factory, so entries added after this line are
            // included, and each call of the factory runs every builder again and makes new
            // prefabs.
            AssetBundle.Register("ui", () => UiBundle.ToDictionary(kv => kv.Key, kv => (Object)kv.Value()));
            // Each location's quest UI bundle (nothing in src/ loads assets from it yet).
            foreach (var loc in LocationScenes) AssetBundle.Register(loc.ToLower() + "_questsui", () => new Dictionary<string, Object>());
            // Prints each EnergyDebugView's slider value; " disabled" is added unless the private
            // _enabledIndicator is an Image whose colour is exactly green, so a missing indicator
            // also reads as disabled.
            Player.Commands["energy"] = a =>
            {
                foreach (var v in Object.FindObjectsOfType<EnergyDebugView>())
                    Console.WriteLine(v.name + " " + v.GetComponentInChildren<Slider>().value.ToString("0.00") + (Get(v, "_enabledIndicator") is Image i && i.color.Equals(Color.green) ? "" : " disabled"));
            };
        }

        static void BuildStart()
        {
            // Built first, so it wakes before the UI controller.
            Go("GameStarter", null, typeof(LocalizationInitializer), typeof(GameStarter));
            // The tag lets Camera.main find this camera.
            Go("Camera", null, typeof(Camera)).tag = "MainCamera";
            Banners.AddToStart(null);
            SoundScenes.SoundController();
            // The MediaPlayer gets a Video object with a MediaPlayerCtrl as m_objVideo.
            Add<MediaPlayerFullScreenCtrl>(Go("MediaPlayer"), "m_objVideo", Go("Video", null, typeof(MediaPlayerCtrl)));

            var ui = Go("UI", null, typeof(RectTransform), typeof(Canvas));
            // The EventSystem sits under the UI object.
            Go("EventSystem", ui.transform, typeof(EventSystem));
            Add<UIController>(ui,
                "_showLogoTime", 3f,
                "_localInterfaces", new[]
                {
                    Interface<Interface>("ObbevioInterface"),
                    Interface<LoadingInterface>("GameLogoInterface"),
                    Interface<Interface>("Headphones_Advise")
                },
                "_faderPrefab", Fader("Fader", false),
                "_faderAnimalsPrefab", Fader("FaderAnimals", true),
                "_loadingCirclePrefab", Prefab("LoadingCircle", go => Add<AnimatedProgress>(go, "_progressIcon", Go("Icon", go.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>()), typeof(RectTransform), typeof(Image)),
                "_blockUI", Go("InputBlocker", ui.transform, typeof(RectTransform), typeof(Image)));
            // Contributed parts run after the UI controller exists; Dictionary enumeration order
            // is unspecified, so no part may rely on running before another.
            foreach (var part in StartParts.Values) part();
        }

        /// <summary>
        /// Adds a component of type T but returns it as the base Interface, so one array can hold
        /// the different interface types.
        /// </summary>
        static Interface Interface<T>(string name) where T : Interface =>
            Prefab(name, null, typeof(RectTransform), typeof(T)).GetComponent<Interface>();

        // A full-screen cover faded in and out by its canvas group; the animals one fills a progress slider.
        static Fader Fader(string name, bool withProgress) => Prefab(name, go =>
        {
            // The fader starts fully transparent.
            go.GetComponent<CanvasGroup>().alpha = 0f;
            if (withProgress) Go("Progress", go.transform, typeof(RectTransform), typeof(Slider));
        }, typeof(RectTransform), typeof(CanvasGroup), typeof(Image), typeof(Fader)).GetComponent<Fader>();

        static GameObject GameplayInterface() => Prefab("GameplayInterface", go =>
        {
            Go("TouchInput", go.transform, typeof(RectTransform), typeof(Image), typeof(TouchGameInput));
            var npc = Go("NpcWindow", go.transform, typeof(RectTransform));
            var briefing = Go("Briefing", npc.transform, typeof(RectTransform), typeof(Image));
            briefing.SetActive(false);
            // One icon per Npcs name, such as "Icon_" plus the name, all under NpcWindow.
            var icons = Enum.GetNames(typeof(Npcs)).Select(n => Go("Icon_" + n, npc.transform, typeof(RectTransform), typeof(Image))).ToArray();
            // Every icon and the briefing start hidden.
            foreach (var icon in icons) icon.SetActive(false);
            AlbumScenes.AddAlbumButton(go);
            // NpcWindow is given the briefing as _appearingPart and the icons, then becomes
            // GameplayInterface's _npcWindow.
            Add<GameplayInterface>(go, "_npcWindow", Add<NpcWindow>(npc, "_appearingPart", briefing, "_npcIcons", icons));
        }, typeof(RectTransform));

        static void BuildLocation(string scene)
        {
            var camera = Go("Camera", null, typeof(Camera), typeof(FollowTargetAutoOffset));
            camera.tag = "MainCamera";
            // The camera starts 10 up and 10 back from the origin.
            camera.transform.position = new Vector3(0f, 10f, -10f);
            var ground = Go("Ground", null, typeof(BoxCollider));
            ground.layer = LayerMask.NameToLayer("Ground");
            // The ground box is 200 by 200 and 1 thick, centred at y -0.5, so its top face lies at
            // y 0.
            ground.GetComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            // One character prefab per CharacterType goes into LocationView; Kuba's goes into the
            // field _cubaPrefab.
            Add<LocationView>(Go("LocationView"),
                "_leoPrefab", Characters.CharacterPrefab(CharacterType.Leo),
                "_tigPrefab", Characters.CharacterPrefab(CharacterType.Tig),
                "_milaPrefab", Characters.CharacterPrefab(CharacterType.Mila),
                "_yaraPrefab", Characters.CharacterPrefab(CharacterType.Yara),
                "_cubaPrefab", Characters.CharacterPrefab(CharacterType.Kuba));
            EnergyDebug();
            // Contributed location parts run last and get the scene name, as "LOC_Cave2".
            foreach (var part in LocationParts.Values) part(scene);
        }

        // The debug panel: EnergyDebugTools' three buttons and an EnergyDebugView per character (see the "energy" command).
        static void EnergyDebug()
        {
            // The panel is a separate canvas with EnergyDebugTools.
            var tools = Go("EnergyDebug", null, typeof(RectTransform), typeof(Canvas), typeof(EnergyDebugTools)).GetComponent<EnergyDebugTools>();
            foreach (var m in new[] { "Remove", "RemoveAll", "Fill" })
                Go(m, tools.transform, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddPersistentListener(tools,
                    m == "Fill" ? "FillEnergyForCurrentCharacter" : m + "EnergyToCurrentCharacter");
            // One view per CharacterType, as Energy_Leo, each with its own slider and the Paused
            // and Enabled images as indicators.
            foreach (CharacterType t in Enum.GetValues(typeof(CharacterType)))
            {
                var view = Go("Energy_" + t, tools.transform, typeof(RectTransform));
                Go("Slider", view.transform, typeof(RectTransform), typeof(Slider));
                Add<EnergyDebugView>(view, "_characterType", t, "_activeIndicator", Go("Paused", view.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>(),
                    "_enabledIndicator", Go("Enabled", view.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            }
        }
    }
}
