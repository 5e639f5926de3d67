/*
 * Drives quest lines through the player by saving them as JSON in PlayerPrefs under a location's
 * Quests key, starting the game and feeding it clicks, drags, triggers, key presses and waits. It
 * then checks which windows are shown, where objects stand and which prefs were written. S and
 * Line build the step JSON, Start and StartAt prepare the prefs and boot, and StartAt then walks
 * the fixed route of exits to the wanted location. Marker steps show a named window so a test can
 * see how far a line got, and Restart reuses the current persistent folder to check progress
 * across runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DormeNoPlayer;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.Quest;
using UnityDI;
using UnityEngine;
using Xunit;

// J9 quest lines, J10 window steps, J11 world steps: quest lines fed as saved progress, played through the player.
public class QuestTests
{
    /// <summary>
    /// Route and Exits are parallel: Exits[i] is the trigger that leads from Route[i] to
    /// Route[i+1], so Exits has one entry fewer.
    /// </summary>
    static readonly string[] Route = { "LOC_Glade", "LOC_Forest", "LOC_Cave2", "LOC_Hills" };
    static readonly string[] Exits = { "ExitToForest", "ExitToCave", "ExitToHills" };

    /// <summary>
    /// Builds one step object whose $type names a class in the DRARITEC.DormeNo.Quest namespace.
    /// For example, type SaveStep with fields "LocationName":"LOC_Glade" gives
    /// {"$type":"DRARITEC.DormeNo.Quest.SaveStep, Assembly-CSharp","LocationName":"LOC_Glade"}. An
    /// empty field string leaves only the $type.
    /// </summary>
    static string S(string type, string fields = "") =>
        "{\"$type\":\"DRARITEC.DormeNo.Quest." + type + ", Assembly-CSharp\"" + (fields.Length > 0 ? "," + fields : "") + "}";

    /// <summary>
    /// Wraps the given steps in a JSON array whose first step is always
    /// WaitForQuestSystemInitialized. Lines that need another first step are written by hand in the
    /// tests below.
    /// </summary>
    static string Line(params string[] steps) => "[" + S("WaitForQuestSystemInitialized") + "," + string.Join(",", steps) + "]";

    /// <summary>
    /// Formats the moment that many hours before now with the default format of the culture current
    /// at the call, which the culture test relies on.
    /// </summary>
    static string Ago(double hours) => DateTime.UtcNow.AddHours(-hours).ToString();

    // A fresh game whose prefs hold the given keys; it plays until the first location's quests have started.
    static List<string> Start(Dictionary<string, object> prefs)
    {
        TestWorld.Fresh();
        // Integers go through SetInt and everything else is cast to string for SetString, so a
        // value of any other type throws at the cast.
        foreach (var kv in prefs)
            if (kv.Value is int i) PlayerPrefs.SetInt(kv.Key, i); else PlayerPrefs.SetString(kv.Key, (string)kv.Value);
        return Restart();
    }

    static List<string> Restart()
    {
        // Starts the game without resetting the persistent folder, so the prefs and quest files
        // left by the previous run are read again.
        Player.Start(TestWorld.DataPath);
        var log = new List<string>();
        // The list collects only what is written after this assignment. Each call replaces the
        // sink, so a list returned earlier stops growing.
        Engine.LogSink = log.Add;
        Run("wait 20");
        return log;
    }

    // Quest lines saved for the locations on the way; the ones passed through have a finished main line.
    static List<string> StartAt(string location, params (string loc, string line)[] lines)
    {
        var prefs = new Dictionary<string, object>();
        // Every location before the target on the route is marked completed with a load time of
        // now, so none of them is within reach of the four-hour random-quest limit while passed
        // through. For LOC_Cave2 that is LOC_Glade and LOC_Forest.
        foreach (var loc in Route.TakeWhile(l => l != location))
        {
            prefs[loc + "QuestsCompleted"] = 1;
            prefs[loc + "QuestsLastLoadTime"] = Ago(0);
        }
        // A later entry for the same location overwrites an earlier one.
        foreach (var l in lines) prefs[l.loc + "Quests"] = l.line;
        var log = Start(prefs);
        // Walks the exits in order until the target is reached, waiting ten seconds after each;
        // for LOC_Cave2 it enters ExitToForest then ExitToCave. A location not on the route would
        // run past the end of Route and throw.
        for (int i = 0; Route[i] != location; i++) Run("trigger-enter " + Exits[i] + " Leo(Clone)", "wait 10");
        return log;
    }

    static void Run(params string[] lines) { foreach (var l in lines) Player.Run(l); }

    /// <summary>
    /// Only active objects with exactly this name count, so a window that was created and later
    /// closed or hidden reads as not shown.
    /// </summary>
    static bool Shown(string name) => Engine.AllObjects.Any(g => g.activeInHierarchy && g.name == name);

    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.15f, actual.ToString());

    /// <summary>
    /// The invariant culture keeps a dot as the decimal mark, so 0.5 is written 0.5 and the JSON
    /// stays valid under a culture that would write 0,5.
    /// </summary>
    static string Wait(float s) => S("WaitForSecondsStep", "\"SecondsToWait\":" + s.ToString(System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>
    /// Resolved at each access rather than stored, so the test holds no instance from an earlier
    /// run.
    /// </summary>
    static QuestSystem Quests => ContainerHolder.Container.Resolve<QuestSystem>();

    /// <summary>
    /// Shows the named content in QuestWindow; a test looks for the content name followed by
    /// (Clone) to tell that the line has reached this step.
    /// </summary>
    static string Marker(string content) => S("UiShowStep", "\"WindowName\":\"QuestWindow\",\"WindowContent\":\"" + content + "\"");

    [Fact]
    public void J9_MainLineRunsStepByStepAndItsEndSetsTheCompletedFlag()
    {
        TestWorld.Fresh();
        Restart();
        // With no saved line, the Glade main line starts by itself and shows its briefing.
        Assert.True(Shown("Glade_Briefing(Clone)"));
        // Clicks on the tree while the line still waits at the briefing open no window and do not
        // fell it.
        Run("click FallTree", "click FallTree", "click FallTree");
        Assert.False(Shown("QuestWindow(Clone)"));
        Assert.False((bool)Build.Get(Player.Find("FallTree").GetComponent<FallTreeUserInputClickInteractiveObject>(), "_isFallen"));
        Run("click NpcWindow", "frames 2");
        Assert.True(Shown("Glade_Intro(Clone)"));
        Run("key Escape", "frames 2", "click FallTree", "click FallTree", "click FallTree", "drop Water WaterGround", "frames 2");
        Assert.True(Shown("Glade_Reward(Clone)"));
        // Reaching the reward is not enough: the completed flag is written only once Leo walks
        // through the exit, and the saved line is removed at the same time.
        Assert.False(PlayerPrefs.HasKey("LOC_GladeQuestsCompleted"));
        Run("click OkButton", "frames 2", "trigger-enter ExitToForest Leo(Clone)", "wait 10");
        Assert.Equal(1, PlayerPrefs.GetInt("LOC_GladeQuestsCompleted"));
        Assert.False(PlayerPrefs.HasKey("LOC_GladeQuests"));
        Assert.True(Shown("Forest_Briefing(Clone)"));
    }

    [Fact]
    public void J9_ProgressIsSavedAndResumedAfterARestart()
    {
        TestWorld.Fresh();
        Restart();
        // Quitting after the tree is felled but before the water drop means the restart has to
        // resume from the drop.
        Run("click NpcWindow", "frames 2", "key Escape", "frames 2", "click FallTree", "click FallTree", "click FallTree", "frames 2", "quit");
        Restart();
        Assert.False(Shown("Glade_Briefing(Clone)"));
        // The felled rotation of 90 degrees about z comes back with the saved progress.
        Near(new Vector3(0f, 0f, 90f), Player.Find("FallTree").transform.eulerAngles);
        Run("drop Water WaterGround", "frames 2");
        Assert.True(Shown("Glade_Reward(Clone)"));
    }

    [Fact]
    public void J9_ARandomQuestComesNoSoonerThanFourHoursAfterTheLastLoad()
    {
        // 3.9 hours since the last load is under the four-hour limit, so no random quest starts
        // even though three are available.
        Start(new Dictionary<string, object> { { "LOC_GladeQuestsCompleted", 1 }, { "LOC_GladeQuestsLastLoadTime", Ago(3.9) } });
        Assert.False(Quests.HasActiveQuest());
        Assert.Equal(3, Quests.GetNumberOfRandomQuests());
        Run("quit");
        // 4.1 hours crosses the limit; this string is written in the culture that is current
        // before the switch below.
        PlayerPrefs.SetString("LOC_GladeQuestsLastLoadTime", Ago(4.1));
        // The device's region changes between the two runs: the time saved before still reads.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        // The finally restores the culture so later tests run with the usual one.
        try { Restart(); } finally { CultureInfo.CurrentCulture = culture; }
        Assert.True(Quests.HasActiveQuest());
        var picked = PlayerPrefs.GetString("LOC_Glade_PrevRandomQuest");
        Assert.True(picked.Contains("Bell") || picked.Contains("Glade_Berries"), picked);
        // The game rewrote the load time in a form the invariant culture parses, and it lies
        // within five minutes of now.
        Assert.True((DateTime.UtcNow - DateTime.Parse(PlayerPrefs.GetString("LOC_GladeQuestsLastLoadTime"), CultureInfo.InvariantCulture)).TotalMinutes < 5);
    }

    [Fact]
    public void J9_RandomQuestsPanelStartsTheChosenQuest()
    {
        Start(new Dictionary<string, object> { { "LOC_GladeQuestsCompleted", 1 }, { "LOC_GladeQuestsLastLoadTime", Ago(0) } });
        Assert.False(Quests.HasActiveQuest());
        // The panel opens while no quest runs and lists two entries; choosing entry 1 starts the
        // berries quest.
        Run("quests");
        Assert.Equal(2, Player.Find("RandomQuestsWindow(Clone)/Grid").transform.childCount);
        Run("quests 1", "key Escape", "frames 2");
        Assert.True(Shown("Glade_Berries(Clone)"));
        Run("click NpcWindow", "click Berry1", "click Berry2", "click Berry3", "frames 2");
        Assert.True(Shown("Glade_Reward(Clone)"));
    }

    [Fact]
    public void J9_ALoneSideQuestIsPickedAgainAndNoSideQuestLoadsNothing()
    {
        Start(new Dictionary<string, object> { { "LOC_GladeQuestsCompleted", 1 }, { "LOC_GladeQuestsLastLoadTime", Ago(0) } });
        var dir = Application.persistentDataPath + "/Quests/LOC_Glade/";
        Run("quit");
        File.Delete(dir + "2_Bell.txt");
        // With the bell file deleted and the berries text stored as the previous pick, berries is
        // the only choice and also the last one. A load time five hours back passes the limit, and
        // berries is picked again.
        PlayerPrefs.SetString("LOC_Glade_PrevRandomQuest", File.ReadAllText(dir + "1_Berries.txt"));
        PlayerPrefs.SetString("LOC_GladeQuestsLastLoadTime", Ago(5));
        Restart();
        Assert.True(Shown("Glade_Berries(Clone)"));
        Run("quit");
        File.Delete(dir + "1_Berries.txt");
        // Once the saved line and the last side-quest file are gone, nothing is left to choose.
        // The start must neither raise an out-of-range error nor begin a quest.
        PlayerPrefs.DeleteKey("LOC_GladeQuests");
        PlayerPrefs.SetString("LOC_GladeQuestsLastLoadTime", Ago(5));
        Restart();
        Assert.DoesNotContain(Engine.Errors, e => e != null && e.Contains("OutOfRange"));
        Assert.False(Quests.HasActiveQuest());
    }

    [Fact]
    public void J9_ALineLeftBeforeItsFirstStepGivesWayToTheNextLocation()
    {
        // The Glade line is written without the usual first step and is left unfinished at its
        // briefing. Entering the forest must still run the forest line on to its marker.
        StartAt("LOC_Glade", ("LOC_Glade", "[" + S("WaitForBreafingIsHided", "\"Npc\":\"Leo\",\"WindowContent\":\"Glade_Briefing\"") + "]"),
            ("LOC_Forest", Line(S("ChangeObjectTransformStep", "\"ObjectToChange\":\"FallTree\""),
                S("ClickInteractableStep", "\"InteractableObjectId\":\"Berry\""), Marker("Forest_Map"))));
        Run("trigger-enter ExitToForest Leo(Clone)", "wait 10");
        Assert.True(Shown("Forest_Map(Clone)"));
    }

    [Fact]
    public void J9_ALineWaitingPastALoadedInterfaceGoesOnAtALaterListedExit()
    {
        var exit = S("ExitFromLocationStep", "\"Locations\":[\"LOC_Forest\"]");
        StartAt("LOC_Glade", ("LOC_Glade", Line(exit, S("WaitForInterfaceIsLoaded", "\"InterfaceName\":\"GameplayInterface\""), exit, Marker("Forest_Map"))));
        // The first exit step and the interface wait end on the first move to the forest. The
        // second exit step for LOC_Forest is then met on the return to the forest after the cave.
        Run("trigger-enter ExitToForest Leo(Clone)", "wait 10", "trigger-enter ExitToCave Leo(Clone)", "wait 10", "trigger-enter ExitToForest Leo(Clone)", "wait 10");
        Assert.True(Shown("Forest_Map(Clone)"));
    }

    [Fact]
    public void J9_SavedDataWithAnUnknownTypeIsRefused()
    {
        // The $type names a framework class that is not a quest step. The game must log an error,
        // show nothing from the line and leave the location not completed.
        var bad = "[{\"$type\":\"System.IO.DirectoryInfo, System.Private.CoreLib\",\"OriginalPath\":\"x\"}]";
        StartAt("LOC_Glade", ("LOC_Glade", bad));
        Assert.Contains(Engine.Errors, e => e != null && e.Contains("Unexpected type in quest data"));
        Assert.False(Shown("Glade_Briefing(Clone)"));
        Assert.False(PlayerPrefs.HasKey("LOC_GladeQuestsCompleted"));
    }

    [Fact]
    public void J10_WindowStepsCompleteFromThePlayersInput()
    {
        // The statistic step with category Quest, event Test and action Done shows up in this log
        // as Quest_Test_Done.
        var log = StartAt("LOC_Glade", ("LOC_Glade", Line(
            S("WaitForBreafingIsHided", "\"Npc\":\"Leo\",\"WindowContent\":\"Glade_Briefing\""),
            S("UiActionStep", "\"WindowName\":\"QuestWindow\",\"WindowContent\":\"Glade_Intro\""),
            Wait(0.5f), Marker("Forest_Map"), S("WaitForCustomContentWindowClose", "\"WindowContentName\":\"Forest_Map\""),
            S("ShowRatingStep"), Marker("Forest_Thanks"), S("WaitForWindowClose", "\"WindowName\":\"QuestWindow\""),
            Wait(0.5f), Marker("Cliffs_View"), Wait(2f), S("CloseWindowStep", "\"WindowName\":\"QuestWindow\""),
            S("WaitForMinigameToCompleteStep", "\"Minigame\":\"Simon_Mila\""), S("WaitForSceneIsLoaded", "\"SceneName\":\"LOC_Glade\""),
            S("WaitForInterfaceIsLoaded", "\"InterfaceName\":\"GameplayInterface\""),
            S("RewardStep", "\"PackType\":\"Simple\",\"RewardWindowContent\":\"Glade_Reward\""),
            S("StatisticStep", "\"Category\":\"Quest\",\"Event\":\"Test\",\"Action\":\"Done\""), S("SaveStep", "\"LocationName\":\"LOC_Glade\""))));
        Assert.True(Shown("Glade_Briefing(Clone)"));
        Run("click NpcWindow", "frames 2");
        Assert.True(Shown("Glade_Intro(Clone)"));
        Run("key Escape", "frames 2");
        // The half-second wait step holds back the map: it is absent right after Escape and shown
        // after 0.6 seconds.
        Assert.False(Shown("Forest_Map(Clone)"));
        Run("wait 0.6");
        Assert.True(Shown("Forest_Map(Clone)"));
        // Closing the map opens the rating window; one cancel click does not bring Forest_Thanks,
        // and a second one closes the rating window.
        Run("key Escape", "frames 2", "click RattingWindow(Clone)/Panel/CancelButton");
        Assert.False(Shown("Forest_Thanks(Clone)"));
        Run("click RattingWindow(Clone)/Panel/CancelButton", "frames 2");
        Assert.False(Shown("RattingWindow(Clone)"));
        // Escape closes the window holding Forest_Thanks and ends WaitForWindowClose. Cliffs_View
        // then appears at about 0.5 seconds and the close step removes it at about 2.5 seconds, so
        // it is seen at 1 second and gone at 2.6.
        Run("key Escape", "wait 1");
        Assert.True(Shown("Cliffs_View(Clone)"));
        Run("wait 1.6");
        Assert.False(Shown("Cliffs_View(Clone)"));
        Run("minigame Simon_Mila", "wait 10");
        // The Simon_Mila run alone does not bring the line to its statistic step. The Escape after
        // it does, and the line then runs through the reward and the save step, which sets the
        // completed flag.
        Assert.DoesNotContain(log, l => l.Contains("Quest_Test_Done"));
        Run("key Escape", "wait 10");
        Assert.Contains(log, l => l.Contains("Quest_Test_Done"));
        Assert.True(Shown("Glade_Reward(Clone)"));
        Assert.Equal(1, PlayerPrefs.GetInt("LOC_GladeQuestsCompleted"));
    }

    [Fact]
    public void J10_WaitingStepsOutlastOtherWindowsAndMinigames()
    {
        var loaded = S("WaitForInterfaceIsLoaded", "\"InterfaceName\":\"GameplayInterface\"");
        StartAt("LOC_Glade", ("LOC_Glade", Line(Marker("Forest_Map"), S("WaitForCustomContentWindowClose", "\"WindowContentName\":\"Forest_Map\""),
            loaded, S("WaitForMinigameToCompleteStep", "\"Minigame\":\"Simon_Mila\""), loaded,
            S("WaitForBreafingIsHided", "\"Npc\":\"Leo\",\"WindowContent\":\"Glade_Briefing\""), Marker("Glade_Intro"))));
        // Tig's window and the map are closed with Escape, and two Runner_Yara runs come before
        // Simon_Mila. With all of these in between, the line still reaches the briefing and then
        // the intro.
        Run("click Tig(Clone)/InteractiveZone", "wait 1", "key Escape", "wait 1", "key Escape", "wait 1");
        foreach (var game in new[] { "Runner_Yara", "Runner_Yara", "Simon_Mila" }) Run("minigame " + game, "wait 5", "key Escape", "wait 10");
        Assert.True(Shown("Glade_Briefing(Clone)"));
        Run("click NpcWindow", "frames 2");
        Assert.True(Shown("Glade_Intro(Clone)"));
    }

    [Fact]
    public void J11_WorldStepsCompleteFromThePlayersInput()
    {
        StartAt("LOC_Glade",
            ("LOC_Glade", Line(S("SetMaterialStep", "\"VisualObjectId\":\"FallTree\",\"MaterialPostfix\":\"Outline\""),
                S("ClickInteractableStep", "\"InteractableObjectId\":\"FallTree\",\"NumberToComplete\":0,\"DisableAfterInteraction\":true"),
                S("DroopInteractableStep", "\"ObjectToDrop\":\"Water\",\"ObjectToDropOn\":\"Ground\",\"NumberOfDropsToCompleteStep\":1"),
                S("PressInteractableStep", "\"InteractiveObject\":\"Bell\",\"HoldTime\":1.0"),
                S("ExitFromLocationStep", "\"Locations\":[\"LOC_Forest\"]"))),
            ("LOC_Forest", Line(S("OrderedClickInteractableStep", "\"InteractableObject1\":\"Stone1\",\"InteractableObject2\":\"Stone2\",\"InteractableObject3\":\"Stone3\""),
                S("ChangeObjectTransformStep", "\"ObjectToChange\":\"Crystal\",\"NewPosition\":{\"x\":2,\"y\":0,\"z\":6}"),
                S("EnableInteractableObjectTriggerStep", "\"InteractableObjectId\":\"Treasure\",\"IsEnabled\":true"),
                S("DragInteractableStep", "\"InteractiveObject\":\"Treasure\""),
                S("DragWithProgressStep", "\"InteractiveObject\":\"Nest\",\"DragCountToComplete\":1,\"RegressStep\":1,\"RegressStepPeriod\":9.0"),
                S("ExitFromLocationStep", "\"Locations\":[\"LOC_Cave2\"]"))),
            ("LOC_Cave2", Line(S("EnableVisualObjectStep", "\"InteractableObjectId\":\"Lantern\",\"IsEnabled\":true"),
                S("SetAnimatorBoolStep", "\"VisualObjectId\":\"Lantern\",\"VariableName\":\"IsLit\",\"Value\":true"),
                S("WaitForTriggerEnter", "\"InteractiveObjectId\":\"CaveZone\""), S("WaitForTriggerExit", "\"WorldObjectId\":\"Cave\""),
                S("ExitFromLocationStep", "\"Locations\":[\"LOC_Hills\"]"))),
            ("LOC_Hills", Line(S("MoveNavmeshObjectStep", "\"InteractableObjectId\":\"Pandiga\",\"MoveToPosition\":{\"x\":4,\"y\":0,\"z\":8}"),
                S("ChangeActiveCharacterPositionStep", "\"NewPosition\":{\"x\":3,\"y\":0,\"z\":6}"),
                S("EnterTriggerStep", "\"InteractableZoneId\":\"HillTopZone\""), S("SaveStep", "\"LocationName\":\"LOC_Hills\""))));
        // The material postfix Outline gives the tree the material named Tree_Outline.
        Assert.Equal("Tree_Outline", Player.Find("FallTree").GetComponent<MeshRenderer>().sharedMaterial.name);
        // Holding the bell for 1.5 seconds covers its 1.0-second hold time; after that, the tap
        // hint and the progress display are not shown.
        Run("click FallTree", "click FallTree", "click FallTree", "drop Water WaterGround", "press Bell", "wait 1.5", "release Bell");
        Assert.False(Shown("TapHint"));
        Assert.False(Shown("Progress"));
        Run("trigger-enter ExitToForest Leo(Clone)", "wait 10", "click Stone1", "click Stone2", "click Stone3");
        Near(new Vector3(2f, 0f, 6f), Player.Find("Crystal").transform.position);
        Run("drag Treasure 40 40", "drag Nest 10 0", "drag Nest 10 0", "trigger-enter ExitToCave Leo(Clone)", "wait 10");
        Assert.Equal(1, PlayerPrefs.GetInt("Treasure"));
        Assert.True(Player.Find("Lantern/Light").GetComponent<Animator>().GetBool("IsLit"));
        // Waits 15 seconds rather than the usual 10 before the positions of Pandiga and Leo are
        // checked.
        Run("trigger-enter CaveZone Leo(Clone)", "trigger-exit CaveMouth Leo(Clone)", "trigger-enter ExitToHills Leo(Clone)", "wait 15");
        Near(new Vector3(4f, 0f, 8f), Player.Find("Pandiga").transform.position);
        Near(new Vector3(3f, 0f, 6f), Player.Find("Leo(Clone)").transform.position);
        // The hills line marks the location completed only after its HillTopZone trigger step, not
        // on arrival.
        Assert.False(PlayerPrefs.HasKey("LOC_HillsQuestsCompleted"));
        Run("trigger-enter HillTopZone Leo(Clone)", "frames 2");
        Assert.Equal(1, PlayerPrefs.GetInt("LOC_HillsQuestsCompleted"));
    }

    [Fact]
    public void J10_J11_CompletedStepsAreSkippedOnResume()
    {
        // Each step is marked done as a save marks it. The first step has no other fields, so its
        // trailing comma is trimmed to keep the JSON valid.
        var done = "\"IsCompleted\":true,";
        StartAt("LOC_Glade", ("LOC_Glade", "[" + string.Join(",",
            S("WaitForQuestSystemInitialized", done.TrimEnd(',')),
            S("WaitForBreafingIsHided", done + "\"Npc\":\"Leo\",\"WindowContent\":\"Glade_Briefing\""),
            S("UiActionStep", done + "\"WindowName\":\"QuestWindow\",\"WindowContent\":\"Glade_Intro\""),
            S("ClickInteractableStep", done + "\"InteractableObjectId\":\"Berry\",\"NumberToComplete\":0,\"DisableAfterInteraction\":true"),
            S("DroopInteractableStep", done + "\"ObjectToDrop\":\"Water\",\"ObjectToDropOn\":\"Ground\",\"NumberOfDropsToCompleteStep\":1"),
            Marker("Glade_Reward")) + "]"));
        // On resume the done window steps show nothing again and the line goes straight to the
        // reward marker.
        Assert.False(Shown("Glade_Briefing(Clone)"));
        Assert.False(Shown("Glade_Intro(Clone)"));
        Assert.True(Shown("Glade_Reward(Clone)"));
        Assert.False(Shown("View"));
    }

    [Fact]
    public void ClickStepsCountEveryMatchingObjectAndOrderedClicksRestartOnAnEarlyLast()
    {
        StartAt("LOC_Forest", ("LOC_Forest", Line(
            S("OrderedClickInteractableStep", "\"InteractableObject1\":\"Stone1\",\"InteractableObject2\":\"Stone2\",\"InteractableObject3\":\"Stone3\""),
            Marker("Forest_Map"))));
        // After Stone2, Stone1, Stone3, the early Stone3 does not finish the step, and Stone2,
        // Stone3 without a fresh Stone1 does not either. Only a full Stone1, Stone2, Stone3 run
        // shows the marker.
        Run("click Stone2", "click Stone1", "click Stone3");
        Assert.False(Shown("Forest_Map(Clone)"));
        Run("click Stone2", "click Stone3");
        Assert.False(Shown("Forest_Map(Clone)"));
        Run("click Stone1", "click Stone2", "click Stone3");
        Assert.True(Shown("Forest_Map(Clone)"));
        // StartAt resets the world, so this second part runs in a fresh game in the Glade.
        StartAt("LOC_Glade", ("LOC_Glade", Line(
            S("ClickInteractableStep", "\"InteractableObjectId\":\"Berry\",\"NumberToComplete\":0,\"DisableAfterInteraction\":false"),
            Marker("Glade_Intro"))));
        // With NumberToComplete 0 the step waits for every berry: two of the three leave it open.
        // The clicked berries are still removed from the scene, even with DisableAfterInteraction
        // false.
        Run("click Berry1", "click Berry2", "frames 2");
        Assert.False(Shown("Glade_Intro(Clone)"));
        Assert.DoesNotContain(Engine.AllObjects, g => g.name == "Berry1" || g.name == "Berry2");
        Run("click Berry3", "frames 2");
        Assert.True(Shown("Glade_Intro(Clone)"));
    }

    [Fact]
    public void PressNeedsTheWholeHoldTimeAndDragProgressRegresses()
    {
        StartAt("LOC_Glade", ("LOC_Glade", Line(S("PressInteractableStep", "\"InteractiveObject\":\"Bell\",\"HoldTime\":2.0"), Marker("Glade_Intro"))));
        // Holds do not add up: 1.5 seconds and then 1 second each stay under the 2-second hold
        // time. The marker appears once the second hold reaches 2.2 seconds.
        Run("press Bell", "wait 1.5", "release Bell", "press Bell", "wait 1");
        Assert.False(Shown("Glade_Intro(Clone)"));
        Run("wait 1.2");
        Assert.True(Shown("Glade_Intro(Clone)"));
        StartAt("LOC_Forest", ("LOC_Forest", Line(
            S("DragWithProgressStep", "\"InteractiveObject\":\"Nest\",\"DragCountToComplete\":2,\"RegressStep\":2,\"RegressStepPeriod\":1.0"), Marker("Forest_Map"))));
        // With a regress period of 1 second, the 1.2-second pause takes back the first drag. The
        // second drag then leaves the count short of 2, and the third reaches it.
        Run("drag Nest 10 0", "wait 1.2", "drag Nest 10 0");
        Assert.False(Shown("Forest_Map(Clone)"));
        Run("drag Nest 10 0");
        Assert.True(Shown("Forest_Map(Clone)"));
    }

    [Fact]
    public void WindowStepsMatchNamesByPart()
    {
        StartAt("LOC_Glade", ("LOC_Glade", Line(
            Marker("Forest_Map"), S("WaitForCustomContentWindowClose", "\"WindowContentName\":\"Map\""),
            Wait(0.5f), Marker("Glade_Intro"), S("WaitForWindowClose", "\"WindowName\":\"Quest\""),
            Wait(0.5f), Marker("Forest_Thanks"), S("CloseWindowStep", "\"WindowName\":\"Quest\""), Wait(0.5f), Marker("Cliffs_View"))));
        // Map matches the content Forest_Map and Quest matches QuestWindow, so Escape on each
        // window ends its wait and the half-second wait shows the next marker.
        Run("key Escape", "wait 0.6");
        Assert.True(Shown("Glade_Intro(Clone)"));
        Run("key Escape", "wait 0.6");
        // CloseWindowStep with Quest closes the window right after Forest_Thanks appears, so it is
        // never seen, and the line goes on to Cliffs_View.
        Assert.False(Shown("Forest_Thanks(Clone)"));
        Run("wait 0.6");
        Assert.False(Shown("Forest_Thanks(Clone)"));
        Assert.True(Shown("Cliffs_View(Clone)"));
    }

    [Fact]
    public void SkipIfCompletedDecidesWhetherADoneStepActsAgainOnResume()
    {
        // The first step is written as a save writes it, its Vector3 with a $type.
        var done = "\"IsCompleted\":true,";
        StartAt("LOC_Glade", ("LOC_Glade", Line(
            S("ChangeObjectTransformStep", done + "\"ObjectToChange\":\"FallTree\",\"NewPosition\":{\"$type\":\"UnityEngine.Vector3, UnityStubs\",\"x\":1,\"y\":0,\"z\":1},\"SkipIfCompleted\":false"),
            S("ChangeObjectTransformStep", done + "\"ObjectToChange\":\"FallTree\",\"NewPosition\":{\"x\":9,\"y\":0,\"z\":9},\"SkipIfCompleted\":true"),
            S("EnableVisualObjectStep", done + "\"InteractableObjectId\":\"FallTree\",\"IsEnabled\":false,\"SkipIfCompleted\":false"),
            S("EnableVisualObjectStep", done + "\"InteractableObjectId\":\"FallTree\",\"IsEnabled\":true,\"SkipIfCompleted\":true"),
            S("EnableInteractableObjectTriggerStep", done + "\"InteractableObjectId\":\"Water\",\"IsEnabled\":false,\"SkipIfCompleted\":false"),
            S("EnableInteractableObjectTriggerStep", done + "\"InteractableObjectId\":\"Water\",\"IsEnabled\":true,\"SkipIfCompleted\":true"))));
        // Done steps with SkipIfCompleted false act again on resume, while those with true are
        // skipped, so the tree ends at (1, 0, 1), not (9, 0, 9).
        Near(new Vector3(1f, 0f, 1f), Player.Find("FallTree").transform.position);
        Assert.False(Shown("TapHint"));
        // The repeated step turns the Water trigger off and the step that would turn it on is
        // skipped. After the drop, Water is checked to stand at (0, 0, 3).
        Run("drop Water WaterGround");
        Near(new Vector3(0f, 0f, 3f), Player.Find("Water").transform.position);
    }
}
