/*
 * Boots the whole game through Player and checks startup order, language choice, remote config
 * downloads and character energy. Start is the common entry: it points the config host at a local
 * folder or leaves it unmapped for an offline run, then advances time until the gameplay interface
 * is up. With resume, the same persistent folder is kept, so a quit or pause followed by Start
 * acts as a restart. The constructor sends logs to _log. Dispose clears the environment variables
 * and reloads the shipped localization, because Localization is static and would otherwise carry
 * texts into the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DormeNoPlayer;
using DRARITEC.Config;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.Minigames;
using DRARITEC.DormeNo.Quest;
using DRARITEC.DormeNo.UI;
using DRARITEC.Model;
using DRARITEC.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Localization = UnityUi.Localization.Localization;
using Object = UnityEngine.Object;

// J2 startup, J3 localization, J4 remote config, J5 energy, played through the player.
public class CoreTests : IDisposable
{
    static readonly string Server = Path.Combine(TestWorld.Repo, "tests", "data", "remote-config");
    /// <summary>
    /// Update1 holds the server's files for the game. OnlyNewerOrUnknownVersionsAreDownloaded
    /// copies it so it can be edited.
    /// </summary>
    static readonly string Update1 = Path.Combine(Server, "com.publisher.dormeno", "Update1");
    readonly List<string> _log = new List<string>();
    /// <summary>
    /// Set by Start or by tests that create a fresh world. Saved reads files relative to it.
    /// </summary>
    string _persistent;

    public CoreTests() { Engine.LogSink = _log.Add; }

    // Settings go back to their defaults, and so do the localization texts the static Localization keeps.
    public void Dispose()
    {
        // Resets to console output rather than the sink that was active before the constructor.
        Engine.LogSink = Console.WriteLine;
        foreach (var v in new[] { "DORMENO_HOSTS", "DORMENO_LANGUAGE", "DORMENO_LOCALE" }) Environment.SetEnvironmentVariable(v, null);
        Localization.UpdateLocalizationFile(File.ReadAllBytes(Path.Combine(TestWorld.DataPath, "Resources", "Localization", "Localization.csv")));
    }

    static GameModel Model => ContainerHolder.Container.Resolve<GameModel>();
    static UIController Ui => (UIController)ContainerHolder.Container.Resolve<BaseUiController>();
    /// <summary>
    /// Checks every loaded scene, not only the active one.
    /// </summary>
    static bool InScene(string name) => Enumerable.Range(0, SceneManager.sceneCount).Any(i => SceneManager.GetSceneAt(i).name == name);
    string Saved(string path) => File.ReadAllText(Path.Combine(_persistent, path));

    // A fresh persistent folder (unless resuming), the config server mapped or not, then _Preload until the location plays.
    void Start(string server = null, bool resume = false)
    {
        // A null server clears the variable, so the run has no config server.
        Environment.SetEnvironmentVariable("DORMENO_HOSTS", server == null ? null : "cdn.studio.example=" + server);
        if (!resume) _persistent = TestWorld.Fresh();
        Player.Start(TestWorld.DataPath);
        // Waits at most 120 half-second steps, 60 simulated seconds, for an initialised UI showing
        // the gameplay interface. It does not fail on timeout; the caller's asserts do.
        for (int i = 0; i < 120 && !(Ui != null && Ui.OpenedInterface is GameplayInterface && Ui.IsInitialized); i++) Engine.Advance(0.5f);
        Engine.Advance(1f);
    }

    /// <summary>
    /// Two frames let the key press be handled before the caller checks the result.
    /// </summary>
    static void Escape() { Player.Run("key Escape"); Engine.Frames(2); }

    [Fact]
    public void J2_StartShowsTheIntroBehindTheFadersThenTheLastLocationAndASecondStartResumes()
    {
        var shown = new List<string>();
        // Strips the 18-character "Showing interface " prefix and "(Clone)", then adds +fader when
        // either fader is active at that moment.
        Engine.LogSink = l => { if (l.StartsWith("Showing interface")) shown.Add(l.Substring(18).Replace("(Clone)", "") + (Player.Find("Fader(Clone)").activeSelf || Player.Find("FaderAnimals(Clone)").activeSelf ? "+fader" : "")); };
        Start();
        Assert.Equal(new[] { "ObbevioInterface", "GameLogoInterface+fader", "Headphones_Advise+fader", "GameplayInterface+fader" }, shown);
        // The shipped quests are copied into the persistent folder on the first start.
        Assert.True(File.Exists(Path.Combine(_persistent, "Quests", "LOC_Glade", "0_Main.txt")));
        Assert.True(InScene("LOC_Glade"));
        Assert.NotNull(Ui.BundleUi);
        Assert.NotNull(Ui.BundleQuestsUi);
        Assert.Equal("LOC_Glade", ContainerHolder.Container.Resolve<QuestSystem>().LoadedLocationQuests);
        Assert.Equal(CharacterType.Leo, Model.ActiveCharacter.CharacterType);
        Assert.False(Player.Find("FaderAnimals(Clone)").activeSelf);

        // Leo, the only one not locked, falls asleep; the next start opens the picker on the saved state.
        Model.ActiveCharacter.Energy.Add(-1f);
        Engine.Frames(2);
        Player.Run("quit");
        Start(resume: true);
        Assert.True(Model.GetCharacterModelByType(CharacterType.Leo).IsSleeping);
        Assert.NotNull(Ui.GetOpenedWindowByName("SelectCharacterWindow"));
    }

    [Fact]
    public void OnLoadWithTheLastActiveAsleepTheFirstAwakeUnlockedOneTakesOver()
    {
        Start();
        // Buying Tig unlocks a second character. With Leo asleep at the next load, Tig takes over
        // and no picker window opens.
        FakeStore.TestReportPurchase("com.draritec.dormeno.tig");
        Model.ActiveCharacter.Energy.Add(-1f);
        Engine.Frames(2);
        Player.Run("quit");
        Start(resume: true);
        Assert.Equal(CharacterType.Tig, Model.ActiveCharacter.CharacterType);
        Assert.Equal(0, Ui.OpenedWindowsCnt);
    }

    [Fact]
    public void EscapeClosesTheTopWindowButNotProtectedOnesAndQuitsAtTheRoot()
    {
        Start();
        Ui.OpenWindow("Alert");
        Ui.OpenWindow("ParentControlWindow");
        // Escape closes the top window first: ParentControlWindow, then Alert on the next press.
        Escape();
        Assert.Null(Ui.GetOpenedWindowByName("ParentControlWindow"));
        Assert.NotNull(Ui.GetOpenedWindowByName("Alert"));
        Escape();
        Assert.Equal(0, Ui.OpenedWindowsCnt);
        Ui.OpenWindow("OpenChestWindow");
        // OpenChestWindow stays open on Escape, and only Escape with no window open quits.
        Escape();
        Assert.NotNull(Ui.GetOpenedWindowByName("OpenChestWindow"));
        Ui.CloseAllWindows();
        Assert.False(Engine.Quitted);
        Escape();
        Assert.True(Engine.Quitted);
    }

    [Fact]
    public void EscapeInAMiniGameCancelsTheEndBriefingOnlyThenEndsTheGame()
    {
        Start();
        Player.Run("minigame Simon_Mila");
        Engine.Advance(5f);
        Assert.NotNull(Object.FindObjectOfType<MinigameBase>());
        Ui.OpenWindow(Build.Prefab("EndBriefWindow", null, typeof(RectTransform), typeof(EndBriefWindow)).GetComponent<Window>());
        Ui.OpenWindow("Alert");
        // Escape closes the end briefing even though Alert was opened above it, and Alert stays.
        Escape();
        Assert.Null(Object.FindObjectOfType<EndBriefWindow>());
        Assert.NotNull(Ui.GetOpenedWindowByName("Alert"));
        Ui.CloseAllWindows();
        Engine.Frames(1);
        // With no window open, Escape ends the minigame and the location returns after 10 seconds,
        // without quitting.
        Escape();
        Engine.Advance(10f);
        Assert.Null(Object.FindObjectOfType<MinigameBase>());
        Assert.True(InScene("LOC_Glade"));
        Assert.IsType<GameplayInterface>(Ui.OpenedInterface);
        Assert.False(Engine.Quitted);
    }

    [Fact]
    public void J3_TheSystemLanguagePicksTheTextsGetAnswersIn()
    {
        // These variables set the device language and locale for the player.
        Environment.SetEnvironmentVariable("DORMENO_LANGUAGE", "Portuguese");
        Environment.SetEnvironmentVariable("DORMENO_LOCALE", "pt_BR");
        Start();
        Assert.Equal("Portuguese", Localization.language);
        Assert.Equal("Seus amigos sentem sua falta! Volte para jogar.", Localization.Get("PUSH_RETENTION"));
    }

    [Theory]
    [InlineData(SystemLanguage.Unknown, "hi_IN", "Hindi")]
    [InlineData(SystemLanguage.Unknown, "en_IN", "English")]
    [InlineData(SystemLanguage.Chinese, "zh_CN", "Chinese (Simplified)")]
    [InlineData(SystemLanguage.ChineseSimplified, "zh_CN", "Chinese (Simplified)")]
    [InlineData(SystemLanguage.Portuguese, "pt_PT", "English")]
    [InlineData(SystemLanguage.Portuguese, "pt_BR", "Portuguese")]
    [InlineData(SystemLanguage.Russian, "ru_RU", "Russian")]
    [InlineData(SystemLanguage.Japanese, "ja_JP", "English")]
    public void LanguageRulesForHindiChinesePortugueseAndTheEnglishFallback(SystemLanguage system, string locale, string expected)
    {
        _persistent = TestWorld.Fresh();
        // The header names the language columns that Localization.language is matched against.
        Localization.UpdateLocalizationFile(System.Text.Encoding.UTF8.GetBytes(
            "KEY,English,Russian,Portuguese,Hindi,Chinese (Simplified)\nHELLO,Hello,Privet,Ola,Namaste,Nihao\n"));
        Application.systemLanguage = system;
        AndroidDevice.Locale = locale;
        // Only creating the object is needed: the language is already set on the next line.
        new GameObject("Start", typeof(LocalizationInitializer));
        Assert.Equal(expected, Localization.language);
        Assert.Equal(new Dictionary<string, string> { ["English"] = "Hello", ["Russian"] = "Privet", ["Portuguese"] = "Ola", ["Hindi"] = "Namaste", ["Chinese (Simplified)"] = "Nihao" }[expected], Localization.Get("HELLO"));
    }

    [Fact]
    public void J4_WithTheServerNewerVersionsAreSavedAndSettingsApplied()
    {
        Start(Server);
        // The server's newer localization and quest versions are saved along with their files, and
        // its energy and discount settings replace the shipped ones.
        Assert.Contains("\"Localization\":2", Saved("Localization/LocalizationVersion.txt"));
        Assert.Equal("DormeNo!", Localization.Get("APP_NAME_BASE"));
        Assert.Contains("\"LOC_Glade/2_Bell\": 2", Saved("Quests/QuestsVersion.txt"));
        Assert.Equal(File.ReadAllText(Path.Combine(Update1, "Quests", "LOC_Glade", "2_Bell.txt")), Saved("Quests/LOC_Glade/2_Bell.txt"));
        Assert.Equal(1200f, Model.ActiveCharacter.Energy.TimeToEmpty);
        Assert.Equal(300f, Model.ActiveCharacter.Energy.TimeToFullRecover);
        Assert.Equal(3600f, Model.GameState.DiscountOfferInfo.Life);
        Assert.Equal(2, Model.GameState.DiscountOfferInfo.DaysToShow);
    }

    [Fact]
    public void OfflineTheShippedDataStays()
    {
        Start();
        Assert.Equal(File.ReadAllText(Path.Combine(TestWorld.DataPath, "Resources", "Localization", "LocalizationVersion.txt")), Saved("Localization/LocalizationVersion.txt"));
        Assert.Equal(File.ReadAllText(Path.Combine(TestWorld.DataPath, "Resources", "Quests", "LOC_Glade", "2_Bell.txt")), Saved("Quests/LOC_Glade/2_Bell.txt"));
        Assert.Equal("DormeNo", Localization.Get("APP_NAME_BASE"));
        // Without a server, the shipped 1800 s drain time and 7200 s offer life stay in effect.
        Assert.Equal(1800f, Model.ActiveCharacter.Energy.TimeToEmpty);
        Assert.Equal(7200f, Model.GameState.DiscountOfferInfo.Life);
        Assert.IsType<GameplayInterface>(Ui.OpenedInterface);
    }

    // Only a newer server version is fetched: same or older ones are not, unknown quests are added, unreadable ones not saved.
    [Fact]
    public void OnlyNewerOrUnknownVersionsAreDownloaded()
    {
        var server = TestWorld.TempDir();
        var update = Path.Combine(server, "com.publisher.dormeno", "Update1");
        foreach (var f in Directory.GetFiles(Update1, "*", SearchOption.AllDirectories))
        {
            var to = Path.Combine(update, Path.GetRelativePath(Update1, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        Start(server);
        Player.Run("quit");

        // The text changes but the version does not, so the old "DormeNo!" stays.
        File.WriteAllText(Path.Combine(update, "Localization.txt"), "KEY,English\nAPP_NAME_BASE,Same version\n");
        // 2_Bell at 1 is older than the saved 2, so it is not fetched. 3_Fresh is unknown and is
        // added, and 4_Broken's content does not parse, so it is neither saved nor versioned.
        File.WriteAllText(Path.Combine(update, "Quests", "QuestsVersion.txt"), "{\"Versions\":{\"LOC_Glade/2_Bell\":1,\"LOC_Glade/3_Fresh\":1,\"LOC_Glade/4_Broken\":1}}");
        File.WriteAllText(Path.Combine(update, "Quests", "LOC_Glade", "2_Bell.txt"), "[]");
        File.WriteAllText(Path.Combine(update, "Quests", "LOC_Glade", "3_Fresh.txt"), "[{\"$type\": \"DRARITEC.DormeNo.Quest.WaitForQuestSystemInitialized, Assembly-CSharp\"}]");
        File.WriteAllText(Path.Combine(update, "Quests", "LOC_Glade", "4_Broken.txt"), "not json");
        Start(server, resume: true);
        Assert.Equal("DormeNo!", Localization.Get("APP_NAME_BASE"));
        Assert.Contains("HoldTime", Saved("Quests/LOC_Glade/2_Bell.txt"));
        Assert.Contains("\"LOC_Glade/2_Bell\": 2", Saved("Quests/QuestsVersion.txt"));
        Assert.Contains("WaitForQuestSystemInitialized", Saved("Quests/LOC_Glade/3_Fresh.txt"));
        Assert.False(File.Exists(Path.Combine(_persistent, "Quests", "LOC_Glade", "4_Broken.txt")));
        Assert.DoesNotContain("4_Broken", Saved("Quests/QuestsVersion.txt"));

        // A localization file that can't be had leaves its version, so the next start fetches it.
        File.WriteAllText(Path.Combine(update, "Localization", "LocalizationVersionUnicode.txt"), "{\"VersionsData\":{\"Localization\":3}}");
        // Version 3 is announced while its file is missing: that start fails the fetch and keeps
        // version 2, so the start after the file returns fetches it.
        File.Move(Path.Combine(update, "Localization.txt"), Path.Combine(update, "Later.txt"));
        Player.Run("quit");
        Start(server, resume: true);
        File.Move(Path.Combine(update, "Later.txt"), Path.Combine(update, "Localization.txt"));
        Player.Run("quit");
        Start(server, resume: true);
        Assert.Equal("Same version", Localization.Get("APP_NAME_BASE"));
    }

    // A server that takes a second to answer (an ordinary mobile connection) is still read.
    [Fact]
    public void ASlowAnswerIsStillRead()
    {
        // Binding port 0 picks a free port, which is released so HttpListener can take it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        using var http = new HttpListener();
        http.Prefixes.Add(url);
        http.Start();
        var asked = http.BeginGetContext(null, null);
        Environment.SetEnvironmentVariable("DORMENO_HOSTS", "cdn.studio.example=" + url);
        _persistent = TestWorld.Fresh();
        Player.Start(TestWorld.DataPath);
        // Waits up to 10 real seconds for the game to ask, then lets one simulated second pass
        // before answering.
        Assert.True(asked.AsyncWaitHandle.WaitOne(10000));
        Engine.Advance(1f);
        var answer = File.ReadAllBytes(Path.Combine(Update1, "Localization", "LocalizationVersionUnicode.txt"));
        http.EndGetContext(asked).Response.Close(answer, false);
        // Polls for about a second of real time, running frames so the game can handle the late
        // reply.
        for (int i = 0; i < 100 && !_log.Any(l => l.Contains("{Localization:2}")); i++) { Thread.Sleep(10); Engine.Frame(); }
        Assert.Contains(_log, l => l.Contains("Server localization version: {Localization:2}"));
    }

    static void Near(float expected, float actual) => Assert.InRange(actual, expected - 0.01f, expected + 0.01f);

    [Fact]
    public void J5_TheActiveCharacterDrainsSleepsAndRecoversOnTheDebugPanel()
    {
        Start();
        // What is spent stays after a quit, and after a pause and a killed process (a new start without a quit).
        Engine.Advance(450f);
        Player.Run("quit");
        Start(resume: true);
        Near(0.75f, Model.ActiveCharacter.Energy.Amount);
        Engine.Advance(450f);
        Player.Run("pause");
        Start(resume: true);
        var leo = Model.ActiveCharacter;
        Near(0.5f, leo.Energy.Amount);
        // Remove takes 0.1, Fill returns to 1 and RemoveAll puts Leo to sleep. The slider follows
        // the amount.
        Player.Run("click EnergyDebug/Remove");
        Engine.Frames(2);
        Near(0.4f, leo.Energy.Amount);
        Near(leo.Energy.Amount, Player.Find("Energy_Leo/Slider").GetComponent<Slider>().value);
        Player.Run("click EnergyDebug/Fill");
        Engine.Frames(2);
        Near(1f, leo.Energy.Amount);
        Player.Run("click EnergyDebug/RemoveAll");
        Engine.Frames(2);
        Assert.True(leo.IsSleeping);
        // Just over 600 s of sleep recovers fully and wakes Leo.
        Engine.Advance(601f);
        Assert.False(leo.IsSleeping);
        Assert.Equal(1f, Player.Find("Energy_Leo/Slider").GetComponent<Slider>().value);
        Assert.Equal(Color.green, Player.Find("Energy_Leo/Enabled").GetComponent<Image>().color);
    }

    // Settings kept across starts; drain to the 0.01 threshold, recovery while away or asleep up to 1, no change while paused.
    [Fact]
    public void EnergyThresholdsSettingsAndPause()
    {
        Start();
        // 100 s to empty and 50 s to recover, so drain is 0.01 per second and recovery 0.02 per
        // second.
        Model.OnEnergySettingsLoaded("<EnergySettings TimeToSleep=\"100\" TimeToRecover=\"50\" />");
        Player.Run("quit");
        Start(resume: true);
        var leo = Model.ActiveCharacter;
        var tig = Model.GetCharacterModelByType(CharacterType.Tig);
        Assert.Equal(100f, leo.Energy.TimeToEmpty);
        Assert.Equal(50f, leo.Energy.TimeToFullRecover);
        Model.Pause();
        Model.Play();
        leo.Energy.Add(1f);

        Engine.Advance(50f);
        Model.Pause();
        // Paused for 30 s, energy stays at the 0.5 reached after 50 s.
        Engine.Advance(30f);
        Near(0.5f, leo.Energy.Amount);
        Model.Play();
        Engine.Advance(48f);
        Assert.False(leo.IsSleeping);
        Assert.Equal(1f, tig.Energy.Amount);
        // After 48 s more, energy is 0.02 and Leo is awake. 1.2 s later it is 0.008, below the
        // 0.01 threshold, so Leo sleeps.
        Engine.Advance(1.2f);
        Assert.True(leo.IsSleeping);

        // Asleep, Leo recovers 25/50, to 0.5, and wakes once full.
        Engine.Advance(25f);
        Near(0.5f, leo.Energy.Amount);
        Assert.True(leo.IsSleeping);
        Engine.Advance(26f);
        Assert.False(leo.IsSleeping);

        Model.ChangeCharacter(CharacterType.Tig);
        // Tig drains 25/100 to 0.75. Then, while Leo is active for 10 s, Tig recovers 10/50 to
        // 0.95 and Leo drains from 1 to 0.9.
        Engine.Advance(25f);
        Near(0.75f, tig.Energy.Amount);
        Model.ChangeCharacter(CharacterType.Leo);
        Engine.Advance(10f);
        Near(0.95f, tig.Energy.Amount);
        Near(0.9f, leo.Energy.Amount);
    }
}
