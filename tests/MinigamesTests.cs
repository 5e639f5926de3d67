/*
 * Plays the game through the player harness to check the mini-games end to end: Simon, where the
 * player repeats a note sequence, the runner with its parsed track, rival and tutorial, and what
 * happens when a mini-game ends. Boot seeds fresh PlayerPrefs, starts the game and waits for the
 * location's interface with no fader or scene load showing, then can run the "minigame" command
 * and wait for that scene. Helpers read state through scene lookups, the container's GameModel and
 * reflection on private fields. Every wait runs on the engine's advanced clock, so timings in
 * seconds are exact.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DormeNoPlayer;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.Minigames;
using DRARITEC.DormeNo.Minigames.Runner;
using DRARITEC.DormeNo.Model;
using DRARITEC.DormeNo.Quest;
using DRARITEC.DormeNo.UI;
using DRARITEC.Model;
using DRARITEC.UI;
using Newtonsoft.Json;
using UnityDI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using Xunit;
using static TestWorld;
using Object = UnityEngine.Object;

public class MinigamesTests
{
    /// <summary>
    /// Looked up on each use because scene loads replace the UI objects.
    /// </summary>
    static UIController Ui => Object.FindObjectOfType<UIController>();

    // Starts the game on fresh PlayerPrefs and waits for the location; then loads the mini-game.
    static void Boot(string minigame, params string[] prefsKeys)
    {
        // Each listed key is stored as 1; a "...TutorialComplete" key makes that mini-game skip
        // its tutorial, and leaving it out runs the tutorial.
        TestWorld.Fresh(prefsKeys.ToDictionary(k => k, k => (object)1));
        Player.Start(TestWorld.DataPath);
        // The flag is static, so it is set here to keep a value left over from an earlier test
        // from reading as Simon's turn in PlayRound.
        Simon.IsStoped = true;
        Until(() => Object.FindObjectOfType<GameplayInterface>() != null && !Ui.FaderIsVisible && !Ui.IsSceneLoading);
        if (minigame == null) return;
        Player.Run("minigame " + minigame);
        Until(() => Object.FindObjectOfType<MinigameBase>() != null && !Ui.FaderIsVisible);
    }

    static T One<T>() where T : Object => Object.FindObjectOfType<T>();
    /// <summary>
    /// Single throws if the game state holds no model, or more than one, for that mini-game.
    /// </summary>
    static MiniGameModel Model(MiniGame game) => ContainerHolder.Container.Resolve<GameModel>().GameState.Games.Single(g => g.MiniGameType == game);
    static string Label(string path) => Player.Find(path).GetComponent<Text>().text;
    static RunnerPlayerAgent Agent => One<RunnerPlayerAgent>();

    // Waits for Simon's turn, then taps the whole sequence (a wrong note in place of the one at index `wrongAt`).
    static void PlayRound(int wrongAt = -1)
    {
        var simon = One<Simon>();
        // IsStoped turns false when Simon has finished playing the sequence and waits for taps.
        Until(() => !Simon.IsStoped);
        var notes = simon.NeedTapNote.ToList();
        for (int i = 0; i < notes.Count; i++)
        {
            // A wrong note is the next one round, (note + 1) % 4, so note 3 becomes Note0 and it
            // can never match by chance.
            Player.Run("click Note" + (i == wrongAt ? (notes[i] + 1) % 4 : notes[i]));
            Engine.Advance(0.1f);
        }
        // After a right round Simon stops again to play the next, longer sequence; after a wrong
        // tap there is no next round to wait for.
        if (wrongAt < 0) Until(() => Simon.IsStoped);
    }

    /// <summary>
    /// Back means the mini-game object is gone, the active scene is a "LOC_" location and the fader
    /// has cleared.
    /// </summary>
    static void BackInLocation() =>
        Until(() => One<MinigameBase>() == null && SceneManager.GetActiveScene().name.StartsWith("LOC_") && !Ui.FaderIsVisible);

    [Fact]
    public void J12_SimonScoresEachLevelLengthensTheSequenceAndEndsOnAWrongTap()
    {
        Boot("Simon_Mila", "Simon_MilaTutorialComplete");
        var simon = One<Simon>();
        // Round one adds 1 and round two adds 2, so the labels read score/level 1/1 and then 3/2,
        // and the third sequence holds three notes.
        PlayRound();
        Assert.Equal(new[] { "1", "1" }, new[] { Label("Simon/Score"), Label("Simon/Level") });
        PlayRound();
        Assert.Equal(new[] { "3", "2" }, new[] { Label("Simon/Score"), Label("Simon/Level") });
        Until(() => !Simon.IsStoped);
        Assert.Equal(3, simon.NeedTapNote.Count);

        // Tapping wrong at index 1 ends the game: half a second later the character is in its
        // "mis" animation state, the score stays 3, and back in the location the model has stored
        // it.
        PlayRound(wrongAt: 1);
        Engine.Advance(0.5f);
        Assert.Equal("Base Layer.mis", Player.Find("Simon/Character").GetComponent<ControllerSpineAnimation>().CurrentState);
        Assert.Equal(3, One<MinigameBase>().CurrentScore);
        BackInLocation();
        Assert.Equal(3, Model(MiniGame.Simon_Mila).Score);
    }

    [Fact]
    public void SimonTutorialTakesOnlyTheRightNoteAfterItsSoundForThreeRoundsThenRecordsItself()
    {
        // No completion key is seeded, so the tutorial runs: a tap on the right note is ignored
        // while its sound still plays, and once 3 s have passed a wrong note is ignored too, while
        // the right one counts and hides the "Target" marker.
        Boot("Simon_Tig");
        var simon = One<Simon>();
        Until(() => !Simon.IsStoped);
        var right = simon.NeedTapNote[0];
        Assert.True(Player.Find("Target").activeSelf);
        Player.Run("click Note" + right);
        Assert.Equal(0, simon.TapCount);
        Engine.Advance(3f);
        Player.Run("click Note" + (right + 1) % 4);
        Assert.Equal(0, simon.TapCount);
        Player.Run("click Note" + right);
        Assert.Equal(1, simon.TapCount);
        Assert.False(Player.Find("Target").activeSelf);
        Until(() => Simon.IsStoped);
        // The tutorial covers three rounds: the key is absent after the second and stored as 1
        // after the third, when the score is 1 + 2 + 3 = 6 at level 3.
        PlayRound();
        Assert.False(PlayerPrefs.HasKey("Simon_TigTutorialComplete"));
        PlayRound();
        Assert.Equal(1, PlayerPrefs.GetInt("Simon_TigTutorialComplete"));
        Assert.Equal(new[] { "6", "3" }, new[] { Label("Simon/Score"), Label("Simon/Level") });
        PlayRound(wrongAt: 0);
        BackInLocation();
    }

    /// <summary>
    /// Reads the parser's private list of segments laid ahead on the track, through reflection.
    /// </summary>
    static List<Segment> Track => ((List<Segment>)Build.Get(One<ParserRunner>(), "_segments"));

    [Fact]
    public void J13_RunnerLoadsSegmentsSwipesCollectsClimbsAndEndsASecondAfterACrash()
    {
        Boot("Runner_Yara", "Runner_YaraTutorialComplete");
        // Three segments are laid 36 apart at x 36, 72 and 108, all active, and the first is of
        // difficulty 0.
        Assert.Equal(3, Track.Count);
        Assert.True(Track.All(s => s.gameObject.activeSelf && (s.name.StartsWith("Meadow") || s.name.StartsWith("Birch"))));
        Assert.Equal(0, Track[0].Difficulty);
        Assert.Equal(new[] { 36f, 72f, 108f }, Track.Select(s => s.PositonX));
        Engine.Advance(3.2f);
        // After the 3.2 s start, the MovedObjects body travels at 8 units per second along x.
        Assert.Equal(8f, Player.Find("Runner/MovedObjects").GetComponent<Rigidbody>().velocity.x);

        // Lanes lie 2 apart on z, so one left swipe takes the character from 0 to 2; a jump rises
        // above 1 and is back on the ground within a second.
        Player.Run("swipe left");
        Engine.Advance(0.5f);
        Assert.Equal(2f, Agent.transform.position.z, 3);
        Player.Run("swipe up");
        Engine.Advance(0.3f);
        Assert.True(Agent.transform.position.y > 1f);
        Engine.Advance(0.7f);
        Assert.Equal(0f, Agent.transform.position.y, 3);

        Player.Run("hit Coin");
        // One coin is worth 10 points.
        Assert.Equal(10, Player.Find("RunnerUI/Score").GetComponent<RunnerScore>().AddValue);
        // A ramp just ahead lifts the character to its top.
        var ramp = new GameObject("Ramp", typeof(BoxCollider)) { tag = "Hill" };
        ramp.GetComponent<BoxCollider>().size = new Vector3(6f, 1.5f, 1.8f);
        ramp.transform.position = Agent.transform.position + new Vector3(3f, 0.75f, 0f);
        Player.Run("hit Ramp");
        Engine.Advance(0.5f);
        Assert.True(Agent.transform.position.y > 0.5f);
        Player.Run("unhit Ramp");
        Engine.Advance(1.5f);
        Assert.Equal(0f, Agent.transform.position.y, 3);
        // A jump begun at a ramp's foot and ended off it lands.
        var foot = new GameObject("Foot", typeof(BoxCollider)) { tag = "Hill" };
        foot.GetComponent<BoxCollider>().size = ramp.GetComponent<BoxCollider>().size;
        foot.transform.position = Agent.transform.position + new Vector3(3.5f, 0.75f, 0f);
        Player.Run("hit Foot");
        Engine.Frame();
        Player.Run("swipe up");
        Player.Run("unhit Foot");
        Engine.Advance(1.5f);
        Assert.Equal(0f, Agent.transform.position.y, 3);

        // The track runs ahead: passed segments are replaced and the rival takes the next segment's path.
        Until(() => Agent.transform.position.x > 190f);
        Assert.Equal(3, Track.Count);
        Assert.True(Track[0].PositonX > 180f);
        var rival = One<AIRunner>();
        int followed = 0;
        // Over 300 frames the rival is sampled only mid-cell: its cell is its distance from _posX
        // over 3-unit cells, taken between cells 2 and 12 with a fraction of at least 0.5, and
        // only where that cell and the two before it share one lane.
        for (int f = 0; f < 300; f++)
        {
            Engine.Frame();
            var path = (PathRunner)Build.Get(rival, "_path");
            var cell = (rival.transform.position.x - (int)Build.Get(rival, "_posX")) / 3f;
            if (path == null || cell < 2f || cell >= 12f || cell % 1f < 0.5f) continue;
            var lanes = new[] { 0, 1, 2 }.Select(i => path.GetCellPath((int)cell - i).path).Distinct().ToList();
            if (lanes.Count > 1) continue;
            // Lane 0 maps to z 2, lane 1 to 0 and lane 2 to -2; more than 20 matching samples are
            // required.
            Assert.Equal(-(lanes[0] - 1) * 2f, rival.transform.localPosition.z, 3);
            followed++;
        }
        Assert.True(followed > 20);

        // The score is read before the crash; the crash sets IsCrash and stops the movement, the
        // game is still up 0.9 s later, and back in the location the model holds that same score.
        var score = One<RunnerUi>().GetScore();
        Player.Run("hit Stone");
        Assert.True(Agent.GetComponent<Animator>().GetBool("IsCrash"));
        Assert.Equal(Vector3.zero, Player.Find("Runner/MovedObjects").GetComponent<Rigidbody>().velocity);
        Engine.Advance(0.9f);
        Assert.NotNull(One<MinigameBase>());
        BackInLocation();
        Assert.Equal(score, Model(MiniGame.Runner_Yara).Score);
    }

    [Fact]
    public void RunnerWithoutATutorialLoadsItsTrackJumpsAndKeepsTheScoreOfItsCrash()
    {
        Boot(null);
        // Destroys the tutorial component as soon as the runner scene loads, so the runner plays
        // without it although no completion key was seeded.
        SceneManager.sceneLoaded += (scene, mode) => { if (One<RunnerTutorial>()) Object.DestroyImmediate(One<RunnerTutorial>()); };
        Player.Run("minigame Runner_Yara");
        Until(() => One<MinigameBase>() != null && !Ui.FaderIsVisible);
        Assert.Equal(3, Track.Count);
        Engine.Advance(3.2f);
        Player.Run("swipe up");
        Engine.Advance(0.3f);
        Assert.True(Agent.transform.position.y > 1f);
        Engine.Advance(0.7f);
        var score = One<RunnerUi>().GetScore();
        Player.Run("hit Stone");
        BackInLocation();
        Assert.Equal(score, Model(MiniGame.Runner_Yara).Score);
    }

    [Fact]
    public void J14_MinigameEndKeepsScoreGivesTheChestRunsTheAfterPassActionAndTellsTheQuest()
    {
        Boot(null, "Simon_MilaTutorialComplete");
        var album = ContainerHolder.Container.Resolve<DRARITEC.Album.AlbumState>();
        var packs = album.Data.StickerPacksStack.Count;
        // The quest step's logic is built up by the container, given the step and subscribed, so
        // it is already watching when Simon_Mila finishes.
        var step = new WaitForMinigameToCompleteStep { Minigame = MiniGame.Simon_Mila };
        var logic = new WaitForMinigameToCompleteStepLogic();
        ContainerHolder.Container.BuildUp(logic);
        logic.Init(step);
        logic.RunStep().Subscribe();
        bool passed = false;
        // The callback passed here runs after the game is passed; "passed" turning true marks the
        // end of the whole flow.
        ContainerHolder.Container.Resolve<RelocationController>().GoToMinigame(MiniGame.Simon_Mila, () => passed = true, null, true);
        Until(() => Open("MinigameResultScreen"));
        // The result screen opens before play and shows 10 at that point.
        Assert.Equal("10", Label("MinigameResultScreen(Clone)/Content/Score"));
        Player.Run("click PlayButton");
        Until(() => One<MinigameBase>() != null && !Ui.FaderIsVisible);
        // Four right rounds score 1 + 2 + 3 + 4 = 10, then a wrong tap ends the game; the step
        // completes, the chest step moves to 1 and one sticker pack is added.
        PlayRound();
        PlayRound();
        PlayRound();
        PlayRound();
        PlayRound(wrongAt: 0);
        Until(() => passed);
        Assert.True(step.IsCompleted);
        Assert.Equal(10, Model(MiniGame.Simon_Mila).Score);
        Assert.Equal(1, Model(MiniGame.Simon_Mila).ChestStep);
        Assert.Equal(packs + 1, album.Data.StickerPacksStack.Count);
    }

    /// <summary>
    /// Matched by prefix because instantiated windows are named with a "(Clone)" suffix.
    /// </summary>
    static bool Open(string window) => Object.FindObjectsOfType<Window>().Any(w => w.name.StartsWith(window));

    [Fact]
    public void EndWithoutAfterPassGoesBackKeepsTheBestScoreAndTheLastChestStepStaysAndReplayIsHeard()
    {
        Boot("Simon_Mila", "Simon_MilaTutorialComplete");
        var model = Model(MiniGame.Simon_Mila);
        // The stored best score of 50 and chest step 2 are preset, and this run's score is set
        // lower, to 30.
        model.Score = 50;
        model.ChestStep = 2;
        var album = ContainerHolder.Container.Resolve<DRARITEC.Album.AlbumState>();
        var packs = album.Data.StickerPacksStack.Count;
        var game = One<MinigameBase>();
        game.CurrentScore = 30;
        MinigameBase completed = null;
        game.MinigameCompleted += g => completed = g;
        Until(() => !Simon.IsStoped);
        // Escape during Simon's turn ends the game within the next frame and raises
        // MinigameCompleted with this game. The stored score stays 50 since 30 is lower, the chest
        // step stays 2, and a Premium pack is still added.
        Input.TapKey(KeyCode.Escape);
        Engine.Frame();
        Assert.Same(game, completed);
        BackInLocation();
        Assert.Equal(50, model.Score);
        Assert.Equal(2, model.ChestStep);
        Assert.Equal(StickerPackTypes.Premium, album.Data.StickerPacksStack.Last().Type);
        Assert.Equal(packs + 1, album.Data.StickerPacksStack.Count);

        // Left during the player's turn: the next game takes no tap until its sequence has played.
        Player.Run("minigame Simon_Tig");
        Until(() => One<Simon>() != null);
        // IsStoped is already true as soon as the new Simon exists, so no tap is taken before its
        // sequence has played.
        Assert.True(Simon.IsStoped);
        Until(() => One<MinigameBase>() != null && !Ui.FaderIsVisible);
        MinigameBase replied = null;
        One<MinigameBase>().MinigameReplied += g => replied = g;
        // The replay button raises MinigameReplied with the current game before a new instance of
        // it is loaded.
        Player.Run("click ReplayButton");
        Assert.Equal(MiniGame.Simon_Tig, replied.CurrentGame);
        Until(() => One<MinigameBase>() != null && One<MinigameBase>() != replied && !Ui.FaderIsVisible);
    }

    [Fact]
    public void ParserReadsLevelsSegmentsObstaclesCoinsHeightsAndPaths()
    {
        Boot("Runner_Tig", "Runner_TigTutorialComplete");
        // Runner_Tig's difficulty levels 0 to 2 last 30, 40 and 60 s with speed factors 0.9, 1 and
        // 1.15; level 0 holds the three tutorial segments, and nine segments are built in the
        // scene in all.
        var difficulty = One<DifficultyRunner>().Difficulty;
        Assert.Equal(new[] { 0, 1, 2 }, difficulty.Keys.OrderBy(k => k));
        Assert.Equal(new[] { 30f, 40f, 60f }, difficulty.Values.Select(d => d.time));
        Assert.Equal(new[] { 0.9f, 1f, 1.15f }, difficulty.Values.Select(d => d.koeffSpeed));
        Assert.Equal(new[] { "Crystal_Tutorial_1", "Crystal_Tutorial_2", "Crystal_Tutorial_3" }, difficulty[0].segments.Keys);
        var scene = (Dictionary<string, GameObject>)Build.Get(One<ParserRunner>(), "_segmentsScene");
        Assert.Equal(9, scene.Count);

        var terraces = scene["Crystal_2"].GetComponent<Segment>();
        Assert.Equal("DecorCrystal", terraces.Decor);
        // Obstacles come in this order with positions in 3-unit cells along x, and z -2 as a side
        // lane.
        var obstacles = terraces.obstacles.transform.Cast<Transform>().Select(t => t.name + t.localPosition).ToList();
        Assert.Equal(new[] { "TerraceUp1_4(Clone)" + new Vector3(6f, 0f, 0f), "Terrace1_2(Clone)" + new Vector3(18f, 0f, 0f),
            "Stone(Clone)" + new Vector3(12f, 0f, -2f), "Stone(Clone)" + new Vector3(27f, 0f, -2f) }, obstacles);
        // Coins over the terraces sit on them: the ramp's first cell at 1.8, its top and the terrace at 2.5.
        var heights = terraces.coins.transform.Cast<Transform>().Where(c => c.localPosition.z == 0f).ToDictionary(c => (int)(c.localPosition.x / 3f), c => c.localPosition.y);
        Assert.Equal(new Dictionary<int, float> { { 3, 1.8f }, { 4, 2.5f }, { 5, 2.5f } }, heights);
        Assert.True(terraces.coins.transform.Cast<Transform>().Where(c => c.localPosition.z == 2f).All(c => c.localPosition.y == 1f));

        // An arc has one coin more than its count, rising to the curve's top; a coin before one in the next lane gets a connector.
        var first = scene["Crystal_1"].GetComponent<Segment>().coins.transform.Cast<Transform>().Select(t => t.localPosition).ToList();
        // Lane-0 coins from x 27 on form the arc: seven coins peaking at height 2.
        var arc = first.Where(p => p.x >= 27f && p.z == 0f).ToList();
        Assert.Equal(7, arc.Count);
        Assert.Equal(2f, arc.Max(p => p.y), 3);
        // The connector sits at x 10.5 and z -1, half a lane between lanes 0 and -2; the segment
        // has 12 coins in all.
        Assert.Contains(new Vector3(10.5f, 1f, -1f), first);
        Assert.Equal(12, first.Count);
        // A level 2 arc is stretched to one and a half cells.
        var wide = scene["Moss_2"].GetComponent<Segment>().coins.transform.Cast<Transform>().Where(c => c.localPosition.z == 0f && c.localPosition.x >= 18f).Select(c => c.localPosition.x).ToList();
        // 4.5 along x is one and a half 3-unit cells.
        Assert.Equal(4.5f, wide.Max() - wide.Min(), 3);

        // Each path cell gives a type letter and a lane: cell 7 of Crystal_Tutorial_2 is 'J' in
        // lane 1, and cell 5 of Crystal_Tutorial_3 lies in lane 0.
        var path = scene["Crystal_Tutorial_2"].GetComponent<Segment>().GetPath();
        Assert.Equal('J', path.GetCellPath(7).type);
        Assert.Equal(1, path.GetCellPath(7).path);
        Assert.Equal(0, scene["Crystal_Tutorial_3"].GetComponent<Segment>().GetPath().GetCellPath(5).path);
    }

    [Fact]
    public void RunnerLanesStopAtTheEdgesSideHitsPushBackAndResetAndResumeWork()
    {
        Boot("Runner_Yara", "Runner_YaraTutorialComplete");
        Engine.Advance(3.2f);
        // Lanes stop at the edges: a second left at z 2 stays at 2, and the rights go 0, -2, then
        // stay at -2.
        foreach (var (swipe, z) in new[] { ("left", 2f), ("left", 2f), ("right", 0f), ("right", -2f), ("right", -2f) })
        {
            Player.Run("swipe " + swipe);
            Engine.Advance(0.5f);
            Assert.Equal(z, Agent.transform.position.z, 3);
        }

        // A box just beside the character on its left pushes it back one lane to the right.
        Player.Run("swipe left");
        Engine.Advance(0.5f);
        var box = new GameObject("SideRock", typeof(BoxCollider));
        box.transform.position = Agent.transform.position + new Vector3(0f, 0f, 0.9f);
        One<CollisionChar>().SendMessage("OnTriggerEnter", box.GetComponent<Collider>());
        Engine.Advance(0.5f);
        Assert.Equal(-2f, Agent.transform.position.z, 3);
        One<CollisionChar>().SendMessage("OnTriggerExit", box.GetComponent<Collider>());
        Assert.False(Agent.GetComponent<Animator>().GetBool("IsCrash"));

        // Distance scores a point per 3 units; a coin adds its price.
        var ui = One<RunnerUi>();
        var moved = Player.Find("Runner/MovedObjects").transform;
        Player.Run("hit Coin");
        Engine.Advance(1.5f);
        // The point count may trail the position by one, so the range allows x / 3 minus one up to
        // x / 3 on top of the coin's 10.
        Assert.InRange(ui.GetScore() - 10, (int)(Agent.transform.position.x / 3f) - 1, (int)(Agent.transform.position.x / 3f));

        // Reset moves the world back to x 0, lays the track again from 36 and clears the rival's
        // path, and running continues at once.
        Player.Run("click ResetButton");
        Assert.Equal(0f, moved.position.x);
        Assert.Equal(36f, Track[0].PositonX);
        Assert.Null(Build.Get(One<AIRunner>(), "_path"));
        Engine.Advance(0.5f);
        Assert.True(moved.position.x > 3f);

        // A stone stops the movement; resuming hides the first segment's obstacles and restores
        // speed 8 and the run animation, and the speed holds afterwards.
        Player.Run("hit Stone");
        Assert.Equal(Vector3.zero, moved.GetComponent<Rigidbody>().velocity);
        Player.Run("click ResumeButton");
        Assert.True(Track[0].obstacles.transform.Cast<Transform>().All(o => !o.gameObject.activeSelf));
        Assert.Equal(8f, moved.GetComponent<Rigidbody>().velocity.x);
        Assert.True(Agent.GetComponent<Animator>().GetBool("IsRun"));
        Engine.Advance(1.5f);
        Assert.Equal(8f, moved.GetComponent<Rigidbody>().velocity.x);

        // More segments ahead than a level has: a copy of one laid fills the track.
        Build.Set(One<ParserRunner>(), "_countLoadSegment", 5);
        Player.Run("click ResetButton");
        Assert.Equal(new[] { 36f, 72f, 108f, 144f, 180f }, Track.Select(s => s.PositonX));
        Until(() => Agent.transform.position.x > 120f);
        Assert.Equal(new[] { 144f, 180f, 216f, 252f, 288f }, Track.Select(s => s.PositonX));
    }

    [Fact]
    public void RunnerTutorialSlowsTimeAtItsCellsAndResumesOnlyOnTheAskedSwipe()
    {
        Boot("Runner_Yara");
        // Only the three tutorial segments are laid, all of difficulty 0.
        Assert.Equal(new[] { "Meadow_Tutorial_1", "Meadow_Tutorial_2", "Meadow_Tutorial_3" }, Track.Select(s => s.name));
        Assert.Equal(new[] { 0, 0, 0 }, Track.Select(s => s.Difficulty));
        // Time stops at the first tutorial cell, between x 54 and 57, with the arrow shown; a left
        // swipe there is not the asked one, so time stays stopped and the lane stays 0.
        Until(() => Time.timeScale == 0f);
        Assert.True(Player.Find("Arrow").activeSelf);
        var x = Agent.transform.position.x;
        Assert.InRange(x, 54f, 57f);
        Player.Run("swipe left");
        Engine.Advance(0.5f);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(0f, Agent.transform.position.z, 3);
        // The asked swipe, up, restores the time scale to 1, hides the arrow and starts the jump.
        Player.Run("swipe up");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Player.Find("Arrow").activeSelf);
        Engine.Advance(0.2f);
        Assert.True(Agent.transform.position.y > 0.5f);

        // Two more stops ask for left and then right; after them the completion key is stored and
        // the tutorial is no longer active.
        foreach (var swipe in new[] { "left", "right" })
        {
            Until(() => Time.timeScale == 0f);
            Player.Run("swipe " + swipe);
            Assert.Equal(1f, Time.timeScale);
        }
        Assert.Equal(1, PlayerPrefs.GetInt("Runner_YaraTutorialComplete"));
        Assert.False(One<RunnerTutorial>().Active());
    }
}
