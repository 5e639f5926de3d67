// The mini-game scenes as the Unity editor held them: Simon_Mila and Simon_Tig (four notes, score and level labels,
// the tutorial's target, the singing character), Runner_Tig and Runner_Yara (the track parser with its segment, coin,
// obstacle and decor prefabs, the moving rig with the camera, the character, the rival and the touch surface).
// Commands: minigame NAME (UIController.LoadMinigame), swipe left|right|up (on the runner's touch surface),
// hit NAME / unhit NAME (the runner character's trigger meets the nearest object named NAME...).
using System.Collections.Generic;
using System.Linq;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.Minigames;
using DRARITEC.DormeNo.Minigames.Runner;
using DRARITEC.UI;
using DRARITEC.UserInput;
using UnityDI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static DormeNoPlayer.Build;

namespace DormeNoPlayer
{
    /// <summary>
    /// Builds the Simon and runner mini-game scenes in code and wires the player commands that
    /// drive them. Register maps each of the four MiniGame values to a builder through
    /// SceneManager.Register, so a scene is assembled only when that name is loaded. It also adds
    /// the minigame, swipe, hit and unhit commands to Player.Commands. BuildSimon and BuildRunner
    /// compose GameObjects with the Build helpers Go, Add, Prefab and Set, passing each component
    /// its references as name and value pairs. The small helpers Spine, State, Label, Button, Step
    /// and the prefab factories supply the repeated pieces. Swipe and Touch look up objects that
    /// the runner scene creates, so they need that scene to be built first.
    /// </summary>
    public static class MinigameScenes
    {
        public static void Register()
        {
            // A foreach variable is fresh on each iteration, so each registered lambda keeps its
            // own game value rather than the last one.
            foreach (var game in new[] { MiniGame.Simon_Mila, MiniGame.Simon_Tig })
                SceneManager.Register(game.ToString(), () => BuildSimon(game));
            foreach (var game in new[] { MiniGame.Runner_Tig, MiniGame.Runner_Yara })
                SceneManager.Register(game.ToString(), () => BuildRunner(game));

            // The UI controller is resolved from the container when the command runs, not at
            // registration, and a[0] is passed as the mini-game name.
            Player.Commands["minigame"] = a => ContainerHolder.Container.Resolve<BaseUiController>().LoadMinigame(a[0]);
            Player.Commands["swipe"] = a => Swipe(a[0]);
            // hit and unhit share the same lookup and differ only in which trigger message they
            // send, so contact is imitated without moving anything.
            Player.Commands["hit"] = a => Touch(a[0], "OnTriggerEnter");
            Player.Commands["unhit"] = a => Touch(a[0], "OnTriggerExit");
        }

        public static void Swipe(string direction)
        {
            // Any direction other than left or right becomes an upward drag of 100 units; "swipe
            // down", for example, drags up.
            var delta = direction == "left" ? new Vector2(-100f, 0f) : direction == "right" ? new Vector2(100f, 0f) : new Vector2(0f, 100f);
            // StartsWith also matches instance names that carry a suffix such as "(Clone)". First
            // throws when no live TouchGameInput has such a name.
            PointerInput.Drag(Object.FindObjectsOfType<TouchGameInput>().First(i => i.name.StartsWith("GameInput")).gameObject, delta);
        }

        // The runner character's trigger meets (or leaves) the nearest active collider whose object is named NAME...
        public static void Touch(string name, string message)
        {
            // Takes the first CollisionChar found, which is the trigger body on the runner
            // character's Body child.
            var body = Object.FindObjectOfType<CollisionChar>();
            // Disabled colliders and the body's own collider are skipped, and squared distance
            // orders the candidates the same way distance would, without a square root. For
            // example, colliders 2 and 3 units away give 4 and 9, so the 2-unit one is chosen.
            // First throws when no name matches.
            var target = Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.name.StartsWith(name) && c.gameObject != body.gameObject)
                .OrderBy(c => (c.transform.position - body.transform.position).sqrMagnitude).First();
            // SendMessage passes the collider to that method on every component of the body's
            // object, and DontRequireReceiver keeps it silent when none defines it.
            body.gameObject.SendMessage(message, target, SendMessageOptions.DontRequireReceiver);
        }

        static void BuildSimon(MiniGame game)
        {
            // The root carries a Canvas so the notes and labels, all RectTransforms, are drawn as
            // UI.
            var root = Go("Simon", null, typeof(RectTransform), typeof(Canvas));
            var board = Go("Board", root.transform, typeof(RectTransform));
            var notes = Enumerable.Range(0, 4).Select(i =>
            {
                var go = Go("Note" + i, board.transform, typeof(RectTransform), typeof(Image), typeof(Button));
                // Spreads the four notes along x: i = 0, 1, 2, 3 gives -3, -1, 1, 3, centred on
                // the board.
                go.transform.localPosition = new Vector3(i * 2f - 3f, 0f, 0f);
                // Each note animates with two 0.3-second states, triggered by the flags sing and
                // mis.
                var spine = Spine(go, State("Base Layer.sing", "sing"), State("Base Layer.sad", "mis"));
                // _number is the note's index from 0 to 3, the same as its position in the _notes
                // array Simon receives.
                var note = Add<Note>(go, "_number", i, "_spine", spine);
                go.GetComponent<Button>().onClick.AddPersistentListener(note, "OnTap");
                return note;
            }).ToArray();
            var target = Go("Target", board.transform, typeof(RectTransform), typeof(Image));
            target.SetActive(false);
            // ToArray above forces the Select, so all four notes exist before Simon gets them; a
            // lazy sequence would build them only when enumerated.
            Add<Simon>(board, "_notes", notes);
            Add<SimonTutorial>(board, "tutorialTarget", target.transform);

            var character = Go("Character", root.transform);
            Add<CharSpineController>(character, "_char", Spine(character, State("Base Layer.mis", "mis"), State("Base Layer.tap", "tap")));

            // Score and Level are both SimonScore components, each bound to its own Text child.
            Add<SimonUi>(root, "Score", Label<SimonScore>(root, "Score"), "Level", Label<SimonScore>(root, "Level"));
            // SimonMinigame is added to the root with the game value, and the ReplayButton's click
            // calls its Replay.
            Button(root, "ReplayButton", Add<SimonMinigame>(root, "_game", game), "Replay");
        }

        static ControllerSpineAnimation Spine(GameObject go, params ControllerSpineAnimation.State[] states) =>
            Add<ControllerSpineAnimation>(go, "_states", states);

        /// <summary>
        /// State names carry the "Base Layer." prefix, and every state lasts 0.3 seconds.
        /// </summary>
        static ControllerSpineAnimation.State State(string name, string flag) =>
            new ControllerSpineAnimation.State { Name = name, Flag = flag, Length = 0.3f };

        /// <summary>
        /// Creates a child with a Text and adds T there, handing it that Text as _label; both the
        /// Simon and the runner labels are built this way.
        /// </summary>
        static T Label<T>(GameObject parent, string name) where T : Component
        {
            var go = Go(name, parent.transform, typeof(RectTransform), typeof(Text));
            return Add<T>(go, "_label", go.GetComponent<Text>());
        }

        static void Button(GameObject parent, string name, Object target, string method) =>
            Go(name, parent.transform, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddPersistentListener(target, method);

        static void BuildRunner(MiniGame game)
        {
            // The runner root has no Canvas; its UI lives on the RunnerUI child.
            var root = Go("Runner");
            var difficulty = Add<DifficultyRunner>(Go("Difficulty", root.transform));
            var moved = Go("MovedObjects", root.transform, typeof(Rigidbody));
            var movedObjects = Add<ControllerMovedObjects>(moved, "_difficultyRunner", difficulty, "_rigidbody", moved.GetComponent<Rigidbody>());
            // The camera is a child of the MovedObjects rig, so it travels with the rig's
            // Rigidbody.
            var camera = Go("Camera", moved.transform, typeof(Camera));
            camera.transform.localPosition = new Vector3(-8f, 5f, 0f);

            var ui = Go("RunnerUI", root.transform, typeof(RectTransform), typeof(Canvas));
            var score = Label<RunnerScore>(ui, "Score");
            var arrow = Go("Arrow", ui.transform, typeof(RectTransform), typeof(Image));
            arrow.SetActive(false);
            // The score label's own transform is also _scoreScale, so the score text is what
            // RunnerUi scales to 1.2.
            Add<RunnerUi>(root, "Score", score, "Level", Label<RunnerScore>(ui, "Level"), "_scoreScale", score.transform, "_scale", Vector3.one * 1.2f);
            // Tutorial steps run in this order: up at cell 6, then left at cell 5, then right at
            // cell 5.
            Add<RunnerTutorial>(root, "_arrow", arrow, "_runnerSteps", new[] { Step(6, TypeStep.Up), Step(5, TypeStep.Left), Step(5, TypeStep.Right) });

            // Loaded once and shared by the character and the rival.
            var jump = Resources.Load<StorableAnimationCurve>("Minigames/JumpCurve");
            var track = Go("Track", root.transform);
            // The controller is created before the parser because the parser needs a reference to
            // it; the Set that follows hands the parser back to the controller, closing the
            // two-way link.
            var controller = Add<RunnerController>(root, "_game", game, "_controllerMovedObjects", movedObjects,
                "_shaking", Add<ShakingObject>(camera), "_camera", camera.transform,
                "_positionCamera", new Vector3(-6f, 4f, 0f), "_rotationCamera", new Vector3(20f, 90f, 0f),
                "_gameInput", Prefab("GameInput", null, typeof(RectTransform), typeof(Image), typeof(TouchGameInput)),
                "_char", Character(jump), "_ai", Rival(jump), "_difficultyRunner", difficulty);
            // Five obstacle prefabs with box colliders, two of them tagged Hill, and six decor
            // prefabs built with no configure step go to the parser.
            Set(controller, "_parserRunner", Add<ParserRunner>(track, "_countLoadSegment", 3, "_runnerController", controller,
                "_difficultyRunner", difficulty, "_procDecorSegment", 0.5f, "_segmentPrefab", Segment(), "_coinPrefab", CoinPrefab(),
                "_obstaclesGO", new List<GameObject>
                {
                    Obstacle("Stone", new Vector3(1.5f, 1.5f, 1.5f)), Obstacle("Log", new Vector3(1f, 0.6f, 1.6f)),
                    Obstacle("Hill", new Vector3(6f, 1.5f, 1.8f), "Hill"), Obstacle("TerraceUp1_4", new Vector3(6f, 2.5f, 1.8f), "Hill"),
                    Obstacle("Terrace1_2", new Vector3(6f, 2.5f, 1.8f))
                },
                "_segmentsGO", new[] { "DecorMeadow_1", "DecorMeadow_2", "DecorBirch_1", "DecorCrystal_1", "DecorCrystal_2", "DecorMoss_1" }
                    .Select(n => Prefab(n, null)).ToList(),
                "_moneyCurve", Resources.Load<StorableAnimationCurve>("Minigames/MoneyCurve")));

            // The three buttons call RunnerController's ResetGame, ResumeGame and Replay.
            Button(ui, "ResetButton", controller, "ResetGame");
            Button(ui, "ResumeButton", controller, "ResumeGame");
            Button(ui, "ReplayButton", controller, "Replay");
        }

        /// <summary>
        /// Begin is always zero. Up points End at (0, 90, 0), Left at (-90, 0, 0), and any other
        /// type, Right included, at (90, 0, 0).
        /// </summary>
        static RunnerTutorialSteps Step(int cell, TypeStep type) => new RunnerTutorialSteps
        {
            Cell = cell, TypeStep = type,
            Arrow = new ArrowSettingTutorial { Begin = Vector3.zero, End = type == TypeStep.Up ? new Vector3(0f, 90f, 0f) : new Vector3(type == TypeStep.Left ? -90f : 90f, 0f, 0f) }
        };

        // The runner character: its trigger (with the capsule a crash measures) sits on the child "Body".
        static GameObject Character(StorableAnimationCurve jump) => Prefab("RunnerChar", go =>
        {
            var body = Go("Body", go.transform, typeof(CapsuleCollider), typeof(CollisionChar));
            var capsule = body.GetComponent<CapsuleCollider>();
            capsule.isTrigger = true;
            // The 0.4-radius trigger capsule is centred 1 unit above the Body's origin.
            capsule.center = new Vector3(0f, 1f, 0f);
            capsule.radius = 0.4f;
            // The Rigidbody, Animator and ParticleSystem come from the type list passed to Prefab
            // below.
            Add<RunnerPlayerAgent>(go, "_rb", go.GetComponent<Rigidbody>(), "_animator", go.GetComponent<Animator>(), "_jumpCurve", jump,
                "_particle", go.GetComponent<ParticleSystem>(), "_speedAnimChar", 0.3f);
        }, typeof(Rigidbody), typeof(Animator), typeof(ParticleSystem));

        static GameObject Rival(StorableAnimationCurve jump) => Prefab("Rival", go =>
        {
            // The rival starts 2 units along x from its parent's origin.
            go.transform.localPosition = new Vector3(2f, 0f, 0f);
            Add<AIRunner>(go, "_animator", go.GetComponent<Animator>(), "_jumpCurve", jump);
        }, typeof(Animator));

        /// <summary>
        /// Decor, Obstacles and Coins are separate children that Segment receives by these field
        /// names.
        /// </summary>
        static GameObject Segment() => Prefab("Segment", go => Add<Segment>(go,
            "decorController", Add<DecorController>(Go("Decor", go.transform)),
            "obstacles", Go("Obstacles", go.transform), "coins", Go("Coins", go.transform)));

        static GameObject CoinPrefab() => Prefab("Coin", go =>
        {
            // The coin's SphereCollider is a trigger, so it reports contact without blocking the
            // character.
            go.GetComponent<SphereCollider>().isTrigger = true;
            Add<Coin>(go, "_view", Go("View", go.transform));
        }, typeof(SphereCollider));

        static GameObject Obstacle(string name, Vector3 size, string tag = "Untagged") => Prefab(name, go =>
        {
            go.tag = tag;
            var box = go.GetComponent<BoxCollider>();
            box.size = size;
            // The box is raised by half its height so its bottom sits at the object's origin: a
            // Stone 1.5 high gets centre y = 0.75.
            box.center = new Vector3(0f, size.y / 2f, 0f);
        }, typeof(BoxCollider));
    }
}
