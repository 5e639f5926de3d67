/*
 * Plays the game through text commands to check character switching, touch movement, relocation
 * between locations and device-quality rules. Each test begins with StartGame, which resets the
 * world, starts the player on the game's data path, optionally changes device info, and then waits
 * until a location with an active character view exists. Steps go through Run, time moves with
 * Engine.Advance and Engine.Frames, and results are read from the GameModel held by the shared
 * container. Purchases are reported to FakeStore directly, so no store window is involved.
 */
using System;
using System.IO;
using System.Linq;
using DormeNoPlayer;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.UI;
using DRARITEC.DormeNo.View;
using DRARITEC.Model;
using UnityDI;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Purchasing;
using UnityEngine.Rendering;
using Xunit;
using Object = UnityEngine.Object;

// J6 character choice, J7 moving, J8 relocation, J24 device quality, played through the player.
public class CharactersTests
{
    /// <summary>
    /// Expression-bodied, so it is never cached: each read resolves from whatever the container
    /// holds at that moment, including after a reset.
    /// </summary>
    static GameModel Model => ContainerHolder.Container.Resolve<GameModel>();

    static void StartGame(Action device = null)
    {
        TestWorld.Fresh();
        Player.Start(TestWorld.DataPath);
        // Runs after Player.Start but before WaitForLocation steps any frame, so device changes
        // such as the processor count in J24 are already set when the first frames play.
        device?.Invoke();
        WaitForLocation();
    }

    static void WaitForLocation()
    {
        // Two frames first, then up to 120 half-second steps (60 seconds of game time) until the
        // view and its active character view exist, and one more second to settle. A timeout is
        // not asserted here, so a test that times out fails on its later checks.
        Engine.Frames(2);
        for (int i = 0; i < 120 && (Object.FindObjectOfType<LocationView>() == null || Object.FindObjectOfType<LocationView>().ActiveCharacterView == null); i++)
            Engine.Advance(0.5f);
        Engine.Advance(1f);
    }

    /// <summary>
    /// Commands run in the given order, each one fully through Player.Run before the next.
    /// </summary>
    static void Run(params string[] lines) { foreach (var l in lines) Player.Run(l); }

    // The active character's energy runs out: it falls asleep by itself.
    static void TireOut()
    {
        var character = Model.ActiveCharacter;
        // Energy is lowered and nothing else is done, so the assert checks that the model put the
        // character to sleep on its own within two frames.
        character.Energy.Add(-1f);
        Engine.Frames(2);
        Assert.True(character.IsSleeping);
    }

    /// <summary>
    /// If the child path is missing, transform.Find returns null and .gameObject throws, so the
    /// test fails with an exception rather than an assert.
    /// </summary>
    static GameObject Child(string root, string path) => Player.Find(root).transform.Find(path).gameObject;

    static Vector3 At(string name) => Player.Find(name).transform.position;

    // The active character falls asleep and runs off; a bought, awake one is tapped, confirmed and runs in.
    [Fact]
    public void J6_TappingARestingCharacterConfirmsAndTheNewOneRunsIn()
    {
        StartGame();
        var leoWasAt = At("Leo(Clone)");
        FakeStore.TestReportPurchase("com.draritec.dormeno.tig");
        TireOut();
        // Six seconds for the sleeping Leo to run off before Tig is tapped.
        Engine.Advance(6f);
        Run("click Tig(Clone)/InteractiveZone");
        Assert.NotNull(Object.FindObjectOfType<ConfimWindow>());
        Run("click ConfimCharacterWindow(Clone)/Content/ConfimButton");
        Engine.Advance(6f);
        Assert.Equal(CharacterType.Tig, Model.ActiveCharacter.CharacterType);
        Assert.False(Child("Leo(Clone)", "Graphics").activeSelf);
        Assert.True(Vector3.Distance(leoWasAt, At("Tig(Clone)")) < 1f);
    }

    [Fact]
    public void J7_TouchMovesTheActiveCharacterAndTheCameraFollows()
    {
        StartGame();
        var start = At("Leo(Clone)");
        // Touch down, drag and release, one second apart; the assert below needs both x and z to
        // have grown by more than 2 units.
        Run("touch 1920 540", "wait 1");
        Run("touch-move 960 1080", "wait 1", "touch-up", "wait 1");
        var end = At("Leo(Clone)");
        Assert.True(end.x - start.x > 2f && end.z - start.z > 2f, end.ToString());
        Assert.True(Vector3.Distance(Model.ActiveCharacter.Position, end) < 1f);
        Assert.True(Vector3.Distance(At("Camera"), end) < 1f);
        // Tig idles on a rest point: the point is an obstacle and Tig does not steer.
        var tig = Model.GetCharacterModelByType(CharacterType.Tig);
        // Single throws unless exactly one rest point sits on Tig's position, and Vector3 ==
        // compares positions, so Tig must stand on the point itself.
        var point = Object.FindObjectsOfType<HomePosition>().Single(p => p.transform.position == tig.Position);
        Assert.True(point.GetComponent<NavMeshObstacle>().enabled);
        Assert.False(Player.Find("Tig(Clone)").GetComponent<DRARITEC.Interactivity.Character.PlayerAgent>().enabled);
        // Switched to, Tig leaves the point free and steers; the camera follows him.
        FakeStore.TestReportPurchase("com.draritec.dormeno.tig");
        Run("click Tig(Clone)/InteractiveZone", "click ConfimCharacterWindow(Clone)/Content/ConfimButton", "wait 6");
        start = At("Tig(Clone)");
        Run("touch 960 1080", "wait 1", "touch-up", "wait 1");
        Assert.False(point.GetComponent<NavMeshObstacle>().enabled);
        Assert.True(At("Tig(Clone)").z - start.z > 2f, At("Tig(Clone)").ToString());
        Assert.True(Vector3.Distance(At("Camera"), At("Tig(Clone)")) < 1f);
    }

    [Fact]
    public void J8_AComicGuardsTheExitOnceThenTheCharacterArrivesAtThePortal()
    {
        StartGame();
        // Entering the passage zone is asserted to show no buddy pop-up here, unlike
        // Zone_BetweenHillsAndCave in ExitRules.
        Run("trigger-enter Zone_BetweenGladeAndForest Leo(Clone)");
        Assert.Null(Object.FindObjectOfType<BuddyPopUp>());
        Run("trigger-enter Exit_Forest Leo(Clone)");
        Assert.NotNull(Object.FindObjectOfType<ChallengeWindow>());
        Run("click Challenge_PopUp(Clone)/Content/ConfimButton");
        WaitForLocation();
        Assert.Equal(Locations.LOC_Forest, Model.CurrentLocation);
        // Exact equality: after the comic is confirmed and the forest loads, Leo must stand
        // exactly at (-20, 0, 0).
        Assert.Equal(new Vector3(-20, 0, 0), At("Leo(Clone)"));
        // The stored 1 is what lets Exit_Glade below pass without a challenge window.
        Assert.Equal(1, PlayerPrefs.GetInt("BetweenGladeAndForestIsPassed"));
        // Hidden Kuba keeps the spot he stands on: the others are shown on three other points.
        var idle = new[] { "Tig(Clone)", "Yara(Clone)", "Mila(Clone)" };
        Assert.All(idle, n => Assert.True(Child(n, "Graphics").activeSelf));
        Assert.False(Child("Kuba(Clone)", "Graphics").activeSelf);
        // Four characters on four distinct positions; a shared point would make this count
        // smaller.
        Assert.Equal(4, idle.Concat(new[] { "Kuba(Clone)" }).Select(At).Distinct().Count());
        // Passed: the way back is free.
        Run("trigger-enter Exit_Glade Leo(Clone)");
        Assert.Null(Object.FindObjectOfType<ChallengeWindow>());
        WaitForLocation();
        Assert.Equal(Locations.LOC_Glade, Model.CurrentLocation);
        // A comic of Tig, bought, passes once on confirm.
        FakeStore.TestReportPurchase("com.draritec.dormeno.tig");
        var passes = 0;
        // GoToComics is called directly with a callback that counts passes; one confirm click must
        // run it exactly once.
        ContainerHolder.Container.Resolve<RelocationController>().GoToComics(Comics.Comics_Tig, Comics.Comics_Tig, () => passes++);
        Run("click Challenge_PopUp(Clone)/Content/ConfimButton");
        Assert.Equal(1, passes);
    }

    [Fact]
    public void J24_LowQualityDeviceGetsNoFxAndDisabledComponents()
    {
        // Two cores alone makes the device low quality, matching the first QualityThresholds row.
        StartGame(() => SystemInfo.processorCount = 2);
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Null(GameObject.Find("FX_Glade(Clone)"));
        Assert.False(Player.Find("WaterReflection").GetComponent<Projector>().enabled);
        Assert.Equal("2 cores", Player.Find("DeviceSystemInfo/Cores").GetComponent<UnityEngine.UI.Text>().text);
        // Restarting without the device action expects level 0 again, so the reset in StartGame
        // has to clear the processor count set above.
        StartGame();
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.NotNull(GameObject.Find("FX_Glade(Clone)"));
        Assert.True(Player.Find("WaterReflection").GetComponent<Projector>().enabled);
    }

    // Every unlocked character asleep: the picker opens with no way to close it; closing quits unless a bought
    // character is awake, which is then picked; a character not bought offers the purchase.
    [Fact]
    public void ChoiceRules_WhoMayBeChosenAndWhatClosingDoes()
    {
        StartGame();
        TireOut();
        Run("trigger-enter ExitToForest Leo(Clone)");
        // Up to 40 half-second steps (20 seconds) for the picker to open after the sleeping Leo
        // reaches the exit.
        for (int i = 0; i < 40 && Object.FindObjectOfType<SelectCharacterWindow>() == null; i++) Engine.Advance(0.5f);
        Engine.Advance(1f);
        var window = Object.FindObjectOfType<SelectCharacterWindow>();
        Assert.NotNull(window);
        Assert.False(Child("SelectCharacterWindow(Clone)", "Content/CloseButton").activeSelf);
        // Tig is not bought, so the picker offers Buy and hides Choose.
        Run("click Hud_Tig", "frames 2");
        Assert.True(Child("SelectCharacterWindow(Clone)", "Content/BuyButton").activeSelf);
        Assert.False(Child("SelectCharacterWindow(Clone)", "Content/ChooseButton").activeSelf);
        Run("click SelectCharacterWindow(Clone)/Content/BuyButton");
        Assert.NotNull(Object.FindObjectOfType<BuyCharacter>());

        FakeStore.TestReportPurchase("com.draritec.dormeno.mila");
        // Mila is bought and awake when the picker closes, so closing picks her instead of
        // quitting.
        window.Close();
        Assert.Equal(CharacterType.Mila, Model.ActiveCharacter.CharacterType);
        Assert.False(Engine.Quitted);

        TireOut();
        // The picker is opened directly through UIController; with Mila asleep too and no other
        // bought character awake, Escape quits.
        window = Object.FindObjectOfType<UIController>().OpenWindow("SelectCharacterWindow").GetComponent<SelectCharacterWindow>();
        Engine.Frames(2);
        Run("key Escape", "frames 1");
        Assert.True(Engine.Quitted);
    }

    // A passed, an unguarded and an already played exit are free; a mini-game exit of a character not bought asks
    // for the purchase (unpaid: nothing starts), one of a bought character shows the mini-game's brief. That
    // character's buddy shows while the active one is inside the passage's zone, unless it is bought.
    [Fact]
    public void ExitRules_WhichExitsAreFree()
    {
        StartGame();
        // Marks the passage as passed so Exit_Forest goes straight through without the comic.
        PlayerPrefs.SetInt("BetweenGladeAndForestIsPassed", 1);
        Run("trigger-enter Exit_Forest Leo(Clone)");
        WaitForLocation();
        Run("trigger-enter Exit_Cave2 Leo(Clone)");
        Assert.Null(Object.FindObjectOfType<ChallengeWindow>());
        WaitForLocation();
        Assert.Equal(Locations.LOC_Cave2, Model.CurrentLocation);
        Run("trigger-enter Zone_BetweenHillsAndCave Leo(Clone)");
        Assert.NotNull(Object.FindObjectOfType<BuddyPopUp>());
        Run("trigger-exit Zone_BetweenHillsAndCave Leo(Clone)", "frames 1");
        Assert.Null(Object.FindObjectOfType<BuddyPopUp>());

        // Mila is bought, so Exit_Hills shows the mini-game's brief, and the location stays Cave2
        // until the game is played or cancelled.
        UnityEngine.Purchasing.FakeStore.TestReportPurchase("com.draritec.dormeno.mila");
        Run("frames 1", "trigger-enter Exit_Hills Leo(Clone)", "click Challenge_PopUp(Clone)/Content/ConfimButton");
        Assert.NotNull(Object.FindObjectOfType<StartBriefWindow>());
        Assert.Equal(Locations.LOC_Cave2, Model.CurrentLocation);
        Run("click MinigameResultScreen(Clone)/Content/CancelButton", "frames 1");

        // A nonzero score counts the mini-game as already played, so the same exit is then free.
        Model.GameState.Games.Single(g => g.MiniGameType == MiniGame.Simon_Mila).Score = 5;
        Run("trigger-enter Exit_Hills Leo(Clone)");
        Assert.Null(Object.FindObjectOfType<ChallengeWindow>());
        WaitForLocation();
        Assert.Equal(Locations.LOC_Hills, Model.CurrentLocation);

        // This exit's mini-game belongs to a character not bought: confirming asks for the
        // purchase and no brief opens.
        Run("trigger-enter Exit_Cliffs Leo(Clone)", "click Challenge_PopUp(Clone)/Content/ConfimButton");
        Assert.NotNull(Object.FindObjectOfType<BuyCharacter>());
        Assert.Null(Object.FindObjectOfType<StartBriefWindow>());
    }

    /// <summary>
    /// In these rows 2 cores, or 3 cores with 1500 MB, or OpenGLES2 even with 8 cores means low
    /// quality, while 3 cores with 1501 MB does not, so 1500 MB still counts as low.
    /// </summary>
    [Theory]
    [InlineData(2, 4000, GraphicsDeviceType.OpenGLES3, true)]
    [InlineData(3, 1500, GraphicsDeviceType.OpenGLES3, true)]
    [InlineData(8, 4000, GraphicsDeviceType.OpenGLES2, true)]
    [InlineData(3, 1501, GraphicsDeviceType.OpenGLES3, false)]
    public void QualityThresholds(int cores, int ram, GraphicsDeviceType api, bool low)
    {
        // Only a reset with no player started: QualityManager is built by hand and OnInjected is
        // called directly, so it reads the SystemInfo values set just below.
        Engine.ResetAll();
        SystemInfo.processorCount = cores;
        SystemInfo.systemMemorySize = ram;
        SystemInfo.graphicsDeviceType = api;
        var quality = new QualityManager();
        quality.OnInjected();
        Assert.Equal(low, quality.IsLowGraphicsQuality);
        Assert.Equal(low ? 1 : 0, QualitySettings.GetQualityLevel());
    }
}
