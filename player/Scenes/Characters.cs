// The characters' part of the game's assets as the Unity editor held them: the five character prefabs, each
// location's rest points, guarded exits and shadow receivers, the "fx_graphics" bundle, and the character and
// relocation windows of the "ui" bundle (BuyMeWindow is the album's).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DRARITEC.Animation;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.Data;
using DRARITEC.DormeNo.UI;
using DRARITEC.DormeNo.UI.HUD;
using DRARITEC.DormeNo.View;
using DRARITEC.Interactivity.Character;
using DRARITEC.UI;
using DRARITEC.UserInput;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using static DormeNoPlayer.Build;

namespace DormeNoPlayer
{
    public static class Characters
    {
        /// <summary>
        /// The enum's values in declaration order. ExitObject maps pics[0] to pics[4] onto _leo,
        /// _tig, _yara, _mila and _cuba, so it needs five values in that order.
        /// </summary>
        static readonly CharacterType[] Types = (CharacterType[])Enum.GetValues(typeof(CharacterType));

        // An exit of a location: where it stands, where it leads, and what guards it (no guard: free).
        class ExitInfo
        {
            public Locations From, To;
            public Vector3 Position;
            public TestZoneExit.TransitionBetweenLocations? Transition;
            public MiniGame MiniGame;
            public Comics Comics;
        }

        // Each link both ways, 4 units beyond the arrival point of its portal so an arrival does not leave again.
        static readonly List<ExitInfo> Exits = new List<ExitInfo>();

        /// <summary>
        /// Glade's exit to Forest sits at (24,0,0), and Forest's exit back at (-24,0,0). Both
        /// directions share one guard, game and comic.
        /// </summary>
        static void Link(Locations a, Locations b, TestZoneExit.TransitionBetweenLocations? transition, MiniGame game, Comics comics)
        {
            Exits.Add(new ExitInfo { From = a, To = b, Position = new Vector3(24f, 0f, 0f), Transition = transition, MiniGame = game, Comics = comics });
            Exits.Add(new ExitInfo { From = b, To = a, Position = new Vector3(-24f, 0f, 0f), Transition = transition, MiniGame = game, Comics = comics });
        }

        /// <summary>
        /// Runs once per process, and Start does not clear Exits. Together the links chain Glade,
        /// Forest, Cave2, Hills and Cliffs.
        /// </summary>
        static Characters()
        {
            Link(Locations.LOC_Glade, Locations.LOC_Forest, TestZoneExit.TransitionBetweenLocations.BetweenGladeAndForest, MiniGame.Empty, Comics.Comics_Leo);
            // A null transition makes an unguarded exit with no TestZoneExit.
            Link(Locations.LOC_Forest, Locations.LOC_Cave2, null, MiniGame.Empty, Comics.Empty);
            Link(Locations.LOC_Cave2, Locations.LOC_Hills, TestZoneExit.TransitionBetweenLocations.BetweenHillsAndCave, MiniGame.Simon_Mila, Comics.Empty);
            Link(Locations.LOC_Hills, Locations.LOC_Cliffs, TestZoneExit.TransitionBetweenLocations.BetweenHillsAndCliffs, MiniGame.Runner_Yara, Comics.Empty);
        }

        public static void Register()
        {
            // Unlike the album's factories, each prefab is built once here and the same object is
            // returned on every load.
            foreach (var kv in UiPrefabs()) { var prefab = (GameObject)kv.Value; StartScenes.UiBundle[kv.Key] = () => prefab; }
            StartScenes.LocationParts["characters"] = LocationObjects;
            AssetBundle.Register("fx_graphics", FxBundle);
            // The finger on the gameplay screen's touch surface, at a screen point (the centre is 960 540).
            Player.Commands["touch"] = a => PointerInput.Press(Object.FindObjectOfType<TouchGameInput>().gameObject, Point(a));
            Player.Commands["touch-move"] = a => PointerInput.Move(Object.FindObjectOfType<TouchGameInput>().gameObject, Point(a));
            // The device QualityManager reads when the first location loads: cores, RAM in MB, graphics API.
            Player.Commands["device"] = a =>
            {
                // Must run before the first location loads for QualityManager to see it. The
                // arguments are cores, RAM in MB, and a GraphicsDeviceType name.
                SystemInfo.processorCount = int.Parse(a[0]);
                SystemInfo.systemMemorySize = int.Parse(a[1]);
                SystemInfo.graphicsDeviceType = (UnityEngine.Rendering.GraphicsDeviceType)Enum.Parse(typeof(UnityEngine.Rendering.GraphicsDeviceType), a[2]);
            };
            Player.Commands["touch-up"] = a => PointerInput.Release(Object.FindObjectOfType<TouchGameInput>().gameObject);
        }

        /// <summary>
        /// Invariant culture, so "960.5" parses the same under any locale.
        /// </summary>
        static Vector2 Point(string[] a) => new Vector2(float.Parse(a[0], CultureInfo.InvariantCulture), float.Parse(a[1], CultureInfo.InvariantCulture));

        // Root motion of the characters' controller: "Forward" runs 4 units/s, the angle to the wanted heading turns it.
        public static CharacterView CharacterPrefab(CharacterType type) => Prefab(type.ToString(), go =>
        {
            var zone = Go("InteractiveZone", go.transform, typeof(SphereCollider));
            zone.GetComponent<SphereCollider>().radius = 1.5f;
            zone.GetComponent<SphereCollider>().isTrigger = true;
            // Each CharacterType name must also exist in SceneInteractiveObjects, or Enum.Parse
            // throws.
            Add<RestCharacterInteractive>(zone, "_interactiveObjectId", Enum.Parse(typeof(SceneInteractiveObjects), type.ToString()));
            var model = Go("Graphics", go.transform, typeof(SkinnedMeshRenderer), typeof(Projector));
            // Each character gets its own material, e.g. "TigBody".
            model.GetComponent<SkinnedMeshRenderer>().sharedMaterial = new Material(Shader.Find("DormeNo/Character")) { name = type + "Body" };
            go.GetComponent<NavMeshAgent>().enabled = false;
            go.GetComponent<Animator>().rootMotion = new[]
            {
                new Animator.RootMotionTerm { parameter = "Forward", velocity = new Vector3(0f, 0f, 4f) },
                new Animator.RootMotionTerm { parameter = "NonLockableAngle", turn = 6f }
            };
            Add<CharacterView>(go, "CharacterType", type);
        }, typeof(CapsuleCollider), typeof(NavMeshAgent), typeof(Animator), typeof(PlayerAgent), typeof(BaseAnimationController)).GetComponent<CharacterView>();

        // A location's own character objects: rest points at the settings' positions, exits, shadow
        // receivers, what low quality switches off, and the device info panel.
        public static void LocationObjects(string scene)
        {
            // The scene name must be a Locations member, e.g. "LOC_Forest", or Enum.Parse throws.
            var location = (Locations)Enum.Parse(typeof(Locations), scene);
            // A location without settings gets an empty RestPoints object.
            var points = Resources.Load<GameSettings>("GameSettings").CharacterLocPoints.FirstOrDefault(p => p.Location == location);
            var rest = Go("RestPoints");
            if (points != null)
                for (int i = 0; i < points.Positions.Count; i++)
                {
                    var point = Go("RestPoint" + i, rest.transform, typeof(NavMeshObstacle), typeof(HomePosition));
                    point.transform.position = points.Positions[i];
                    point.GetComponent<NavMeshObstacle>().enabled = false;
                }

            // Only exits that leave this location are built.
            foreach (var exit in Exits.Where(e => e.From == location)) ExitObject(exit);

            // Builds one root-level shadow receiver per character type.
            foreach (var type in Types)
            {
                var shadow = Go("Shadow_" + type, null, typeof(FastShadowReceiver.MeshShadowReceiver));
                Add<CharacterShadow>(shadow, "_charactersType", type, "_shadowReciver", shadow.GetComponent<FastShadowReceiver.MeshShadowReceiver>());
            }

            var water = Go("WaterReflection", null, typeof(Projector));
            // The water projector is what the graphics switch turns off.
            Add<DisableComponentsByGraphics>(Go("GraphicsSwitch"), "_components", new Behaviour[] { water.GetComponent<Projector>() });

            var info = Go("DeviceSystemInfo", null, typeof(RectTransform));
            Add<DeviceSystemInfo>(info, "Ram", Label(info, "Ram"), "GraphicsApi", Label(info, "GraphicsApi"), "Cores", Label(info, "Cores"));
        }

        static Text Label(GameObject parent, string name) => Go(name, parent.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>();

        // "Exit_<To>": the passage's trigger (a LocationExit) under its guard when it has one.
        static void ExitObject(ExitInfo e)
        {
            // The portal is named after the origin: an exit out of LOC_Cave2 uses Portals.Cave,
            // and one out of LOC_Forest uses Portals.Forest.
            var portal = (Portals)Enum.Parse(typeof(Portals), e.From.ToString().Replace("LOC_", "").Replace("Cave2", "Cave"));
            // E.g. "Exit_Cave2" for an exit leading to LOC_Cave2.
            var name = "Exit_" + e.To.ToString().Replace("LOC_", "");
            GameObject holder = null;
            if (e.Transition != null)
            {
                // The guard sits where the exit sits, e.g. "Zone_BetweenGladeAndForest" with a
                // radius of 2.
                holder = Go("Zone_" + e.Transition, null, typeof(SphereCollider));
                holder.transform.position = e.Position;
                holder.GetComponent<SphereCollider>().radius = 2f;
                holder.GetComponent<SphereCollider>().isTrigger = true;
                var pics = Types.Select(t => Go("Pic_" + t, holder.transform)).ToArray();
                var passed = Go("OpenPath", holder.transform);
                foreach (var p in pics) p.SetActive(false);
                // The same comic is used for both sides.
                Add<TestZoneExit>(holder, "_transition", new TestZoneExit.Transition { TransitionId = e.Transition.Value },
                    "_miniGame", e.MiniGame, "_comics", e.Comics, "_comicsOtherSide", e.Comics, "_gameGo", passed,
                    "_leo", pics[0], "_tig", pics[1], "_yara", pics[2], "_mila", pics[3], "_cuba", pics[4]);
            }
            // An unguarded exit is a root object. A guarded one is the guard's child.
            var exit = Go(name, holder != null ? holder.transform : null, typeof(SphereCollider));
            exit.transform.position = e.Position;
            exit.GetComponent<SphereCollider>().isTrigger = true;
            Add<LocationExit>(exit, "_targetLocation", e.To, "_targetPortal", portal);
        }

        // One effects object per location, named after FxLocationNames.
        static Dictionary<string, Object> FxBundle() =>
            Enum.GetNames(typeof(FxLocationNames)).ToDictionary(n => n, n => (Object)Prefab(n, null, typeof(ParticleSystem)));

        // The windows the character choice and the relocation open, by their names in the "ui" bundle.
        public static Dictionary<string, Object> UiPrefabs() => new Dictionary<string, Object>
        {
            ["SelectCharacterWindow"] = Window<SelectCharacterWindow>("SelectCharacterWindow", (go, w, part) =>
            {
                var panel = Go("CharacterPanel", part.transform, typeof(RectTransform));
                var huds = Types.Select(t => Hud(panel, t)).ToArray();
                Set(w, "_characterPanel", panel.transform);
                Set(w, "_charactersInfo", huds);
                Set(w, "_selectedCharacterSprite", Go("SelectedCharacter", part.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
                Set(w, "_closeButton", Button(part, "CloseButton", w, "Close"));
                Set(w, "_buybutton", Button(part, "BuyButton", w, "BuyCharacter").gameObject);
                Set(w, "_confimButton", Button(part, "ChooseButton", w, "ChooseCharacter").gameObject);
            }),
            ["ConfimCharacterWindow"] = Window<ConfimWindow>("ConfimCharacterWindow", (go, w, part) =>
            {
                Set(w, "_logo", Go("Logo", part.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
                Button(part, "ConfimButton", w, "Confim");
                Button(part, "CancelButton", w, "Close");
            }),
            ["Challenge_PopUp"] = Window<ChallengeWindow>("Challenge_PopUp", (go, w, part) =>
            {
                Set(w, "_character", Go("Character", part.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
                Set(w, "_back", Go("Back", part.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
                Set(w, "_text", Go("Text", part.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
                Button(part, "ConfimButton", w, "Confim");
                Button(part, "CancelButton", w, "Cancel");
            }),
            ["BuddyPopUp"] = Window<BuddyPopUp>("BuddyPopUp", (go, w, part) =>
            {
                go.AddComponent<Animator>();
                Set(w, "_challengeCharacter", Go("Character", part.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
                Button(part, "BuyButton", w, "BuyCharacter");
                Button(part, "CloseButton", w, "Close");
            }),
            ["MinigameResultScreen"] = Window<StartBriefWindow>("MinigameResultScreen", (go, w, part) =>
            {
                Set(w, "_name", Go("Name", part.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
                Set(w, "_scoreLabel", Go("Score", part.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
                Set(w, "_character", Go("Character", part.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
                Set(w, "_back", Go("Back", part.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
                Button(part, "PlayButton", w, "Confim");
                Button(part, "CancelButton", w, "Cancel");
            }),
        };

        // A window prefab: its root, the window script and the part that appears (children go there).
        static GameObject Window<T>(string name, Action<GameObject, T, GameObject> fill) where T : Window => Prefab(name, go =>
        {
            var part = Go("Content", go.transform, typeof(RectTransform), typeof(Image));
            var w = go.AddComponent<T>();
            // Set before fill runs, so the window has its part when the fill callback runs.
            Set(w, "_appearingPart", part);
            fill(go, w, part);
        }, typeof(RectTransform));

        static Button Button(GameObject parent, string name, Object target, string method)
        {
            var b = Go(name, parent.transform, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
            // Stored as a persistent call with no argument.
            b.onClick.AddPersistentListener(target, method);
            return b;
        }

        static GameObject Inactive(GameObject go) { go.SetActive(false); return go; }

        // "Hud_<Type>": a portrait with its lock, sleep fill and active mark; its sprites are named after the mood.
        static CharacterHUDInfo Hud(GameObject panel, CharacterType type)
        {
            var go = Go("Hud_" + type, panel.transform, typeof(RectTransform), typeof(Image), typeof(Animator));
            var hud = go.AddComponent<CharacterHUDInfo>();
            Set(hud, "_characterType", type);
            Set(hud, "_animator", go.GetComponent<Animator>());
            Set(hud, "_activeIcon", Inactive(Go("Active", go.transform, typeof(RectTransform), typeof(Image))));
            // Public fields are assigned directly, and private ones through Set.
            hud.LockIcon = Go("Lock", go.transform, typeof(RectTransform), typeof(Image));
            hud.SleepCharacterFill = Go("SleepFill", go.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            // Sprite names follow "<Type>_<mood>", e.g. "Tig_Choosen".
            hud.ChoosenSprite = Sprite(type + "_Choosen");
            hud.BuddySprite = Sprite(type + "_Buddy");
            hud.TroubledSprite = Sprite(type + "_Troubled");
            return hud;
        }

        static Sprite Sprite(string name)
        {
            // Has no texture and a 1×1 rect. Only the sprite's name is given a value.
            var s = UnityEngine.Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
            s.name = name;
            return s;
        }
    }
}
