// The objects the quest data of each location names, as the location scenes held them (under a "QuestObjects" root),
// and the quest windows and content prefabs of the "ui" bundle that quest steps open by name.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.View;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.UI;
using DRARITEC.Interactivity.Character;
using DRARITEC.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using static DormeNoPlayer.Build;

namespace DormeNoPlayer
{
    /// <summary>
    /// Builds in code the interactive objects that each location's quest data names, and the quest
    /// windows and content prefabs of the ui bundle. Register hooks AddTo into
    /// StartScenes.LocationParts under "quests", copies every UiPrefabs factory into
    /// StartScenes.UiBundle, and adds the drop and quests commands. AddTo switches on the scene
    /// name, runs that location's builder and adds the exits to neighbouring locations, all under
    /// one QuestObjects root inside Engine.Building. The location builders share the Clickable,
    /// Zone and Exit helpers. Most objects carry a SceneInteractiveObjects id, which is how quest
    /// steps address them.
    /// </summary>
    public static class QuestObjects
    {
        // Content prefabs CustomContentWindow and NpcWindow load by name, with the text they show.
        static readonly Dictionary<string, string> Contents = new Dictionary<string, string>
        {
            { "Glade_Briefing", "Leo: the old tree blocks the path. Tap it until it falls!" },
            { "Glade_Intro", "Cut the tree, then bring water to the dry ground." },
            { "Glade_Berries", "Leo: pick all the berries." },
            { "Glade_Reward", "Well done! A sticker pack for you." },
            { "Forest_Briefing", "Tig: something shines in the forest." },
            { "Forest_Map", "Tap the stones in order: 1, 2, 3." },
            { "Forest_Nest", "Tig: rock the nest to wake the birds." },
            { "Forest_Reward", "The birds sing for you!" },
            { "Forest_Thanks", "Thank you for visiting the forest." },
            { "Cave_Briefing", "Yara: light the lantern and go into the cave." },
            { "Cave_Reward", "You found the cave's treasure!" },
            { "Hills_Briefing", "Mila: help Pandiga up the hill." },
            { "Hills_Simon", "Mila: play Simon with me!" },
            { "Hills_Cliffs", "Mila: go and see the cliffs." },
            { "Hills_Reward", "Two stickers from the hills." },
            { "Cliffs_Briefing", "Kuba: look at the view!" },
            { "Cliffs_View", "The sea is far below the cliffs." },
            { "Cliffs_Flowers", "Kuba: pick the cliff flowers." },
            { "Cliffs_Reward", "Flowers for your album!" },
        };

        public static void Register()
        {
            // AddTo creates a QuestObjects root for any scene, so a scene with no case in the
            // switch gets an empty root.
            StartScenes.LocationParts["quests"] = AddTo;
            // Entries with the same name already in the bundle are overwritten by these builders.
            foreach (var kv in UiPrefabs()) StartScenes.UiBundle[kv.Key] = kv.Value;
            // drop <object> <target>: drags the object onto the target and lets go there.
            if (!Player.Commands.ContainsKey("drop")) Player.Commands["drop"] = a =>
            {
                // Player.Find resolves both names. The drag delta is the target's screen position
                // minus the source's, so the pointer ends over the target.
                GameObject from = Player.Find(a[0]), to = Player.Find(a[1]);
                PointerInput.Drag(from, PointerInput.ScreenPosition(to) - PointerInput.ScreenPosition(from), to);
            };
            // quests: opens the debug panel of the location's quests; quests <n>: taps its button n.
            Player.Commands["quests"] = a =>
            {
                // With no argument, the panel opens and Engine.Frame runs once. With an argument,
                // a button is picked only when its child Text equals a[0] exactly, and First
                // throws when none does.
                if (a.Length == 0) { ContainerHolder.Container.Resolve<BaseUiController>().OpenWindow("RandomQuestsWindow"); Engine.Frame(); }
                else PointerInput.Click(Object.FindObjectsOfType<Button>().First(b => b.name.StartsWith("QuestButton") && b.GetComponentInChildren<Text>().text == a[0]).gameObject);
            };
        }

        // The ui bundle's quest window, rating window and content prefabs by asset name.
        public static Dictionary<string, Func<GameObject>> UiPrefabs()
        {
            // Each entry's key and text are captured in its own lambda, and no content prefab is
            // built until its factory is called.
            var result = Contents.ToDictionary(kv => kv.Key, kv => (Func<GameObject>)(() => Content(kv.Key, kv.Value)));
            result["QuestWindow"] = QuestWindow;
            // The key is spelled RattingWindow, as the component is; any other spelling finds no
            // entry.
            result["RattingWindow"] = RattingWindow;
            // The QuestButton child is RandomQuestsPanel's button pattern, and the quests n
            // command later finds buttons by that name prefix and their child Text.
            result["RandomQuestsWindow"] = () => Prefab("RandomQuestsWindow", go =>
            {
                var grid = Go("Grid", go.transform, typeof(RectTransform), typeof(GridLayoutGroup));
                var button = Go("QuestButton", go.transform, typeof(RectTransform), typeof(Image), typeof(Button));
                Go("Text", button.transform, typeof(RectTransform), typeof(Text));
                Add<Window>(go, "_appearingPart", grid);
                Add<RandomQuestsPanel>(go, "_buttonPattern", button);
            }, typeof(RectTransform));
            return result;
        }

        /// <summary>
        /// Each content prefab is a RectTransform with one Text child that holds its line from
        /// Contents.
        /// </summary>
        static GameObject Content(string name, string text) => Prefab(name, go =>
            Go("Text", go.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>().text = text, typeof(RectTransform));

        /// <summary>
        /// CustomContentWindow receives the Panel child as its _appearingPart.
        /// </summary>
        static GameObject QuestWindow() => Prefab("QuestWindow", go =>
            Add<CustomContentWindow>(go, "_appearingPart", Go("Panel", go.transform, typeof(RectTransform), typeof(Image))), typeof(RectTransform));

        static GameObject RattingWindow() => Prefab("RattingWindow", go =>
        {
            var panel = Go("Panel", go.transform, typeof(RectTransform), typeof(Image));
            // Message, OkButton and CancelButton are children of Panel, the same object given as
            // _appearingPart.
            Add<RattingWindow>(go, "_appearingPart", panel,
                "_messageText", Go("Message", panel.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>(),
                "_okButton", Go("OkButton", panel.transform, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>(),
                "_cancelButton", Go("CancelButton", panel.transform, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>());
        }, typeof(RectTransform));

        // Adds the location's quest objects under a new "QuestObjects" root.
        public static void AddTo(string scene)
        {
            // Because of the using block, whatever Engine.Building returns is disposed at the end
            // even if a builder throws.
            using (Engine.Building())
            {
                // A new root is created on every call, so calling AddTo twice for one scene builds
                // two sets of objects.
                var root = Go("QuestObjects").transform;
                switch (scene)
                {
                    case "LOC_Glade":
                        Glade(root);
                        // Exits sit at x = -24 toward the previous location and x = 24 toward the
                        // next. The portal names the location being left; for example, Forest to
                        // Cave uses Portals.Forest.
                        Exit(root, "ExitToForest", Locations.LOC_Forest, Portals.Glade, 24f);
                        break;
                    case "LOC_Forest":
                        Forest(root);
                        Exit(root, "ExitToGlade", Locations.LOC_Glade, Portals.Forest, -24f);
                        Exit(root, "ExitToCave", Locations.LOC_Cave2, Portals.Forest, 24f);
                        break;
                    case "LOC_Cave2":
                        Cave(root);
                        Exit(root, "ExitToForest", Locations.LOC_Forest, Portals.Cave, -24f);
                        Exit(root, "ExitToHills", Locations.LOC_Hills, Portals.Cave, 24f);
                        break;
                    case "LOC_Hills":
                        Hills(root);
                        Exit(root, "ExitToCave", Locations.LOC_Cave2, Portals.Hills, -24f);
                        Exit(root, "ExitToCliffs", Locations.LOC_Cliffs, Portals.Hills, 24f);
                        break;
                    case "LOC_Cliffs":
                        // The Cliffs have no builder of their own: three flowers are placed at x =
                        // 2, 4, 6 and z = 4.
                        for (int i = 1; i <= 3; i++) Clickable<UserInputClickInteractiveObject>(root, "Flower" + i, SceneInteractiveObjects.Flower, new Vector3(i * 2f, 0f, 4f));
                        Exit(root, "ExitToHills", Locations.LOC_Hills, Portals.Cliffs, -24f);
                        break;
                }
            }
        }

        static void Glade(Transform root)
        {
            // Three taps fell the tree; its outline material comes from SetMaterialStep.
            var tree = Go("FallTree", root, typeof(MeshRenderer));
            tree.transform.position = new Vector3(-4f, 0f, 6f);
            tree.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Tree" };
            // TapHint is the single entry in the tree's _uiHelpers.
            var hint = Go("TapHint", tree.transform);
            // Taps count only once the quest asks for them: a tree felled early would never report its fall.
            Add<FallTreeUserInputClickInteractiveObject>(tree, "_interactiveObjectId", SceneInteractiveObjects.FallTree, "_isInteractable", false,
                "_clicksToComplete", 3, "_uiHelpers", new[] { hint }, "_fallenRotation", new Vector3(0f, 0f, 90f), "_tutorialObjects", new GameObject[0]);
            // The VisualObject carries the same FallTree id as the click component, so both belong
            // to one quest object.
            Add<VisualObject>(tree, "_interactiveObjectId", SceneInteractiveObjects.FallTree,
                "_highlightedMaterial", new Material((Shader)null) { name = "Tree_Outline" });

            // Water dragged onto the dry ground; dropped elsewhere it snaps back.
            var ground = Go("WaterGround", root, typeof(BoxCollider));
            ground.transform.position = new Vector3(4f, 0f, 6f);
            Go("DrySoil", ground.transform);
            // In this group, only WaterGround and Splash have colliders; the Water object itself
            // has none.
            Add<UserInputInteractiveObject>(ground, "_interactiveObjectId", SceneInteractiveObjects.Ground);
            var water = Go("Water", root);
            water.transform.position = new Vector3(0f, 0f, 3f);
            var splash = Go("Splash", water.transform, typeof(BoxCollider));
            // The splash collider is disabled at build time and is handed to DraggableWater as
            // _waterCollider.
            splash.GetComponent<BoxCollider>().enabled = false;
            Add<UserInputDragInteractiveObject>(water, "_interactiveObjectId", SceneInteractiveObjects.Water, "_followPointer", true);
            Add<DraggableWater>(water, "_waterCollider", splash.GetComponent<BoxCollider>());

            // Berries vanish when picked and fly into the progress bar's slots.
            for (int i = 1; i <= 3; i++)
                Clickable<UserInputClickInteractiveObject>(root, "Berry" + i, SceneInteractiveObjects.Berry, new Vector3(i * 2f, 0f, -4f)).gameObject.AddComponent<SelfDestroy>();
            var bar = Go("CollectItemsProgressBar", root, typeof(RectTransform));
            // There is one slot per berry: Item1 to Item3, inactive at build time, passed to the
            // bar in that order.
            var items = Enumerable.Range(1, 3).Select(i =>
            {
                var item = Go("Item" + i, bar.transform, typeof(RectTransform), typeof(Image));
                // Each slot's own transform is its _fxParent.
                Add<ClollectItemUi>(item, "_fxParent", item.transform);
                item.SetActive(false);
                return item.GetComponent<RectTransform>();
            }).ToArray();
            // Both flight curves are empty AnimationCurves, and only objects with the Berry id
            // count toward this bar.
            Add<CollectItemsProgressBar>(bar, "_xAnimationCurve", new AnimationCurve(), "_yAnimationCurve", new AnimationCurve(),
                "_collectableObjTypes", new[] { SceneInteractiveObjects.Berry }, "_items", items);

            // Held for the step's hold time; the fill shows how long.
            var bell = Go("Bell", root);
            bell.transform.position = new Vector3(-6f, 0f, 0f);
            // The bell's Progress image is its _progressImage.
            Add<UserInputReleaseInteractiveObject>(bell, "_interactiveObjectId", SceneInteractiveObjects.Bell,
                "_progressImage", Go("Progress", bell.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        }

        static void Forest(Transform root)
        {
            // Stone1 + 0, + 1 and + 2 give the three stone ids, which relies on those values
            // following one another in SceneInteractiveObjects.
            for (int i = 1; i <= 3; i++)
                Clickable<UserInputClickInteractiveObject>(root, "Stone" + i, SceneInteractiveObjects.Stone1 + (i - 1), new Vector3(i * 2f, 0f, 4f));
            var crystal = Go("Crystal", root);
            crystal.transform.position = new Vector3(-3f, 0f, 6f);
            Go("Shine", crystal.transform);
            // The crystal has a VisualObject but no input component.
            Add<VisualObject>(crystal, "_interactiveObjectId", SceneInteractiveObjects.Crystal);

            // Hidden under the leaves until the quest lets it be dragged out.
            var treasure = Go("Treasure", root);
            treasure.transform.position = new Vector3(6f, 0f, 8f);
            Go("Chest", treasure.transform);
            // The treasure gets the name "Treasure" along with its id.
            Add<CustomUserInputDragInteractiveObject>(treasure, "_interactiveObjectId", SceneInteractiveObjects.Treasure,
                "_isInteractable", false, "_name", "Treasure");

            var nest = Go("Nest", root);
            nest.transform.position = new Vector3(-6f, 2f, 4f);
            // The nest sits 2 units up and uses the drag component with a Progress fill image.
            Add<UserInputDragInteractiveObject>(nest, "_interactiveObjectId", SceneInteractiveObjects.Nest,
                "_progressImage", Go("Progress", nest.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        }

        static void Cave(Transform root)
        {
            // The lantern shows once the quest enables it; its animator gets IsLit.
            var lantern = Go("Lantern", root);
            lantern.transform.position = new Vector3(2f, 1f, 4f);
            Go("Light", lantern.transform, typeof(Animator)).SetActive(false);
            Add<VisualObject>(lantern, "_interactiveObjectId", SceneInteractiveObjects.Lantern);

            // CaveZone at x = 10 lies just before the cave-mouth trigger at x = 12.
            Zone(root, "CaveZone", SceneInteractiveObjects.CaveZone, new Vector3(10f, 0f, 0f));
            var mouth = Go("CaveMouth", root, typeof(BoxCollider));
            mouth.transform.position = new Vector3(12f, 0f, 0f);
            mouth.GetComponent<BoxCollider>().isTrigger = true;
            // The mouth uses a WorldInteractiveObject with a WorldInteractiveObjectTypes id, not a
            // scene id.
            Add<WorldInteractiveObject>(mouth, "_id", WorldInteractiveObjectTypes.Cave);

            for (int i = 1; i <= 2; i++)
                Clickable<UserInputClickInteractiveObject>(root, "Crystal" + i, SceneInteractiveObjects.Crystal, new Vector3(i * 2f, 0f, -4f));
        }

        static void Hills(Transform root)
        {
            // Clicked, then walks up the hill on the navmesh.
            var pandiga = Clickable<Pandiga>(root, "Pandiga", SceneInteractiveObjects.Pandiga, new Vector3(0f, 0f, 8f));
            // The agent and the obstacle are both disabled at build time, and NavmeshMovingObject
            // is added alongside them.
            pandiga.gameObject.AddComponent<NavMeshAgent>().enabled = false;
            pandiga.gameObject.AddComponent<NavMeshObstacle>().enabled = false;
            pandiga.gameObject.AddComponent<NavmeshMovingObject>();
            // HillTopZone at (4, 0, 10) lies beyond Pandiga's start at (0, 0, 8).
            Zone(root, "HillTopZone", SceneInteractiveObjects.HillTopZone, new Vector3(4f, 0f, 10f));
        }

        /// <summary>
        /// T must derive from UserInputClickInteractiveObject, as Pandiga does. Every clickable
        /// gets an empty View child and its id.
        /// </summary>
        static T Clickable<T>(Transform root, string name, SceneInteractiveObjects id, Vector3 position) where T : UserInputClickInteractiveObject
        {
            var go = Go(name, root);
            go.transform.position = position;
            Go("View", go.transform);
            return Add<T>(go, "_interactiveObjectId", id);
        }

        /// <summary>
        /// A trigger box carrying a SceneInteractiveZone; the box keeps its default size.
        /// </summary>
        static void Zone(Transform root, string name, SceneInteractiveObjects id, Vector3 position)
        {
            var go = Go(name, root, typeof(BoxCollider));
            go.transform.position = position;
            go.GetComponent<BoxCollider>().isTrigger = true;
            Add<SceneInteractiveZone>(go, "_interactiveObjectId", id);
        }

        /// <summary>
        /// Exits lie on the x axis at the given x, each with a trigger box, and LocationExit
        /// receives the target location and the portal.
        /// </summary>
        static void Exit(Transform root, string name, Locations target, Portals portal, float x)
        {
            var go = Go(name, root, typeof(BoxCollider));
            go.transform.position = new Vector3(x, 0f, 0f);
            go.GetComponent<BoxCollider>().isTrigger = true;
            Add<LocationExit>(go, "_targetLocation", target, "_targetPortal", portal);
        }
    }
}
