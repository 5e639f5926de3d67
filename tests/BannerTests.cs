/*
 * Tests the cross-promo banner code and the ads and banner policy against the simulated engine and
 * checks the result through logs, PlayerPrefs keys, the picture cache, opened URLs and what the
 * view was given. Each NormeNo test calls Fresh, which maps banner host names onto the local data
 * folder, then advances frames or seconds so downloads and timers run. TestView and TestGate
 * record what NormeNoMain asks of the view and the parental gate. The J20 test instead boots the
 * whole game through Player and returns from a minigame again and again to watch ads and banners
 * take turns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DormeNoPlayer;
using DRARITEC.AppodealAds;
using DRARITEC.Banner;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.UI;
using Newtonsoft.Json;
using NormeNo;
using UnityDI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityUi.Localization;
using Xunit;
using static TestWorld;
using Object = UnityEngine.Object;

// J19 cross-promo banners (NormeNo) and J20 the ads and banner policy, through the first commit's code.
public class BannerTests : IDisposable
{
    /// <summary>
    /// Holds the sink that was set when the test class was built, so Dispose can put it back after
    /// Capture has redirected logging into _logs.
    /// </summary>
    readonly Action<string> _sink = Engine.LogSink;
    readonly List<string> _logs = new List<string>();

    public void Dispose() { Engine.LogSink = _sink; }

    /// <summary>
    /// Every engine log line goes into _logs, and Logged matches by substring, so asserts only need
    /// a fragment of a message.
    /// </summary>
    void Capture() { Engine.LogSink = _logs.Add; }

    bool Logged(string text) => _logs.Any(l => l.Contains(text));

    static readonly string Banners = Path.Combine(TestWorld.Repo, "tests", "data", "banners");
    /// <summary>
    /// The config test maps cdn.promo-banners.example alone and the rotation test maps
    /// ads.promo-banners.example alone, so mapping all three lets config, metadata and pictures all
    /// load.
    /// </summary>
    static readonly string[] BannerHosts = { "cdn.example", "cdn.promo-banners.example", "ads.promo-banners.example" };

    

    // A fresh world whose persistent folder is new and whose given hosts serve the folder.
    static void Fresh(string folder, params string[] hosts)
    {
        // The reset comes first so the new persistent path and host mappings below are set on the
        // reset world and not wiped by it.
        Engine.ResetAll();
        Application.persistentDataPath = TestWorld.TempDir();
        foreach (var h in hosts) WWW.Hosts[h] = folder;
    }

    /// <summary>
    /// Show keeps the texture and Hide clears it, so asserts read Shown to see whether a banner is
    /// up. Tap and CloseTap raise the events without a null check, so they need NormeNoMain to have
    /// subscribed first.
    /// </summary>
    class TestView : MonoBehaviour, IBannerView
    {
        public event Action BannerClicked;
        public event Action CloseClicked;
        public Texture2D Shown;
        public void Show(Texture2D texture) { Shown = texture; }
        public void Hide() { Shown = null; }
        public void Tap() { BannerClicked(); }
        public void CloseTap() { CloseClicked(); }
    }

    /// <summary>
    /// Asked counts how often the gate was requested, and Confirm raises AgeConfirmed, which in J19
    /// is what finally opens the store link.
    /// </summary>
    class TestGate : IParentalControl
    {
        public event Action AgeConfirmed;
        public int Asked;
        public void ShowParentalControl() { Asked++; }
        public void Confirm() { AgeConfirmed(); }
    }

    static NormeNoMain InitNormeNo(TestView view)
    {
        var main = new GameObject("NormeNoMain").AddComponent<NormeNoMain>();
        // The view's GameObject is handed over rather than the component. ShowTimesOfAnyIdAreKept
        // calls Init a second time on the same instance to load metadata again.
        main.Init("dormeno_android", view.gameObject, false);
        return main;
    }

    [Fact]
    public void J19_NormeNoLoadsCachesRotatesAndOpensTheLinkBehindTheGate()
    {
        Fresh(Banners, BannerHosts);
        Capture();
        var view = new GameObject("View").AddComponent<TestView>();
        var main = InitNormeNo(view);
        Engine.Frames(20);
        Assert.True(Logged("New interval: 1 minutes"));
        // The served metadata includes a banner with an unusable click URL, an item that fails to
        // parse and a picture that returns 404. The run logs each of these and still continues.
        Assert.True(Logged("CURL is not valid") && Logged("Invalid banner item") && Logged("Can't download picture: 404"));
        Assert.NotNull(PictureCache.GetPathByFilename("mila.png"));

        var gate = new TestGate();
        Assert.Equal("101", main.ShowBannerIfPossible(gate));
        Engine.Frames(3);
        // A height of 2 identifies banner 101's picture in the test data. Banner 102's picture has
        // a height of 4 in the rotation test.
        Assert.Equal(2, view.Shown.height);
        Assert.True(Logged("Sending tracking request: https://ads.promo-banners.example/track/show?bid=101"));
        view.Tap();
        view.Tap();
        // Each tap asks the gate again: two taps make two requests, and no URL opens until
        // Confirm.
        Assert.Equal(2, gate.Asked);
        Assert.Empty(Application.OpenedURLs);
        gate.Confirm();
        Engine.Frames(2);
        Assert.Equal("https://play.example/store/apps/details?id=com.example.leo", Application.OpenedURLs.Single());
        Assert.True(Logged("track/click?bid=101") && !Logged("Error sending tracking request"));
        // Confirming opens the click URL exactly once, sends the click tracking request and hides
        // the banner.
        Assert.Null(view.Shown);

        // Within the interval nothing shows; the countdown is saved on pause, and on a quit without one, and holds
        // after a restart.
        Assert.Null(main.ShowBannerIfPossible(gate));
        Engine.Pause(true);
        // The remaining countdown is saved in seconds, so a 1 minute interval with a few frames
        // spent gives 55 to 60.
        Assert.InRange(PlayerPrefs.GetInt("normeno.timeout"), 55, 60);
        // Deleting the key makes the next assert prove that the quit alone writes it again.
        PlayerPrefs.DeleteKey("normeno.timeout");
        Engine.Quit();
        Assert.InRange(PlayerPrefs.GetInt("normeno.timeout"), 55, 60);
        // A new timer built from the saved prefs still sees the interval running, so the countdown
        // survives a restart.
        Assert.False(new BannerTimer(new Config()).TimeToShowBanner());
    }

    [Fact]
    public void OfflineNormeNoRetriesReachabilityShowsNothingAndReportsATap()
    {
        Fresh(Banners, BannerHosts);
        Capture();
        Application.SetReachability(false);
        var view = new GameObject("View").AddComponent<TestView>();
        var main = InitNormeNo(view);
        // Offline, the reachability check repeats, logging four times over 95 seconds, and no
        // banner can be shown.
        Engine.Advance(95);
        Assert.Equal(4, _logs.Count(l => l.Contains("Internet is not reachable")));
        Assert.Null(main.ShowBannerIfPossible(null));

        Application.SetReachability(true);
        Engine.Advance(60);
        // Once the network is back, the next check loads everything, and a banner shows even with
        // a null gate.
        Assert.Equal("101", main.ShowBannerIfPossible(null));
        Engine.Frames(2);
        var offlineTaps = 0;
        main.InternetNotReachable += () => offlineTaps++;
        Application.SetReachability(false);
        // A tap while offline raises InternetNotReachable once, leaves the banner on screen and
        // opens nothing.
        view.Tap();
        Assert.Equal(1, offlineTaps);
        Assert.NotNull(view.Shown);
        Assert.Empty(Application.OpenedURLs);
    }

    /// <summary>
    /// All five keys are present and valid by default, so each call changes only the one field
    /// under test.
    /// </summary>
    static Dictionary<string, object> Item(string curl = "https://play.example/a", string pic = "https://cdn.example/p/a.png", string id = "7") =>
        new Dictionary<string, object> { { "curl", curl }, { "turl", "https://t.example/c" }, { "surl", "http://t.example/s" }, { "pic", pic }, { "bid", id } };

    [Fact]
    public void BannerInfoAcceptsOnlyWebOrStoreLinksAndAnId()
    {
        Engine.ResetAll();
        Assert.True(new BannerInfo(Item()).IsValid());
        Assert.True(new BannerInfo(Item(curl: "itms-apps://itunes.apple.com/app/id1")).IsValid());
        Assert.False(new BannerInfo(Item(curl: "ftp://play.example/a")).IsValid());
        Assert.False(new BannerInfo(Item(curl: "")).IsValid());
        // Pictures must also use a web scheme, so a file URL makes the item invalid.
        Assert.False(new BannerInfo(Item(pic: "file:///a.png")).IsValid());
        Assert.False(new BannerInfo(Item(id: "")).IsValid());
        // Filename is the last path segment of the picture URL.
        Assert.Equal("a.png", new BannerInfo(Item()).Filename);
        var missing = Item();
        missing.Remove("turl");
        // A missing key throws from the constructor rather than yielding an invalid item.
        Assert.Throws<KeyNotFoundException>(() => new BannerInfo(missing));
    }

    [Fact]
    public void MetadataParsingSkipsBadItemsAndFailsSoftOnBadPayloads()
    {
        Engine.ResetAll();
        var served = File.ReadAllText(Path.Combine(Banners, "www", "delivery", "jzbl.php"));
        // Of the served items, only 101, 102 and 105 parse, and they keep their served order.
        Assert.Equal(new[] { "101", "102", "105" }, BannerMetadataParser.ParseBannerInfos(served).Select(b => b.Id).ToArray());
        Assert.Empty(BannerMetadataParser.ParseBannerInfos("{not json"));
        Assert.Empty(BannerMetadataParser.ParseBannerInfos("null"));
        // Malformed JSON, a JSON null and an empty array all give an empty list instead of an
        // exception.
        Assert.Empty(BannerMetadataParser.ParseBannerInfos("[]"));
    }

    [Fact]
    public void RotationShowsTheLeastRecentlyShownBannerWhosePictureIsCached()
    {
        // The config host is unmapped, so the stored interval (0: always due) stays.
        Fresh(Banners, "ads.promo-banners.example");
        PlayerPrefs.SetInt("normeno.show_banner_interval", 0);
        // The counters are show times per id, with lower meaning shown longer ago. 105 (1) is the
        // oldest, but its picture is missing, so 102 (40) wins over 101 (50).
        PlayerPrefs.SetString("normeno.show_counters", "{\"101\":50,\"102\":40,\"105\":1}");
        var view = new GameObject("View").AddComponent<TestView>();
        var main = InitNormeNo(view);
        Engine.Frames(20);

        Assert.NotNull(PictureCache.GetPathByFilename("leo.png"));
        Assert.Null(PictureCache.GetPathByFilename("missing.png"));
        Assert.Equal("102", main.ShowBannerIfPossible(null));
        Engine.Frames(2);
        Assert.Equal(4, view.Shown.height);
        // Closing records a new, larger time for 102, which leaves 101 at 50 as the oldest for the
        // next pick.
        view.CloseTap();
        Assert.Equal("101", main.ShowBannerIfPossible(null));
        Assert.Contains("\"102\":", PlayerPrefs.GetString("normeno.show_counters"));
        Assert.DoesNotContain("\"102\":40", PlayerPrefs.GetString("normeno.show_counters"));
    }

    // An id that is no plain name keeps its show time when the next metadata arrives; an older save that wrote it
    // unquoted starts again from 0.
    [Fact]
    public void ShowTimesOfAnyIdAreKept()
    {
        var root = TestWorld.TempDir();
        Fresh(root, "ads.promo-banners.example");
        WWW.Hosts["cdn.example"] = Banners;
        Directory.CreateDirectory(Path.Combine(root, "www", "delivery"));
        // The copied metadata renames 101 to leo-1 and points its URLs at cdn.example, which
        // serves the banner folder.
        File.WriteAllText(Path.Combine(root, "www", "delivery", "jzbl.php"), File.ReadAllText(Path.Combine(Banners, "www", "delivery", "jzbl.php"))
            .Replace("\"101\"", "\"leo-1\"").Replace("ads.promo-banners", "cdn"));
        PlayerPrefs.SetInt("normeno.show_banner_interval", 0);
        // This unquoted key is the old save format that no longer parses, so every banner starts
        // from time 0 and leo-1 comes first.
        PlayerPrefs.SetString("normeno.show_counters", "{leo-1:5}");
        var view = new GameObject("View").AddComponent<TestView>();
        var main = InitNormeNo(view);
        Engine.Frames(20);
        Assert.Equal("leo-1", main.ShowBannerIfPossible(null));
        // Init runs again so fresh metadata arrives. leo-1 keeps the time of the show above, so
        // 102, still at 0, is chosen.
        main.Init("dormeno_android", view.gameObject, false);
        Engine.Frames(20);
        Assert.Equal("102", main.ShowBannerIfPossible(null));
    }

    [Fact]
    public void TimerKeepsTheRemainingIntervalAcrossRestarts()
    {
        Fresh(Banners);
        // The interval is stored in minutes: 1 gives the 59 to 60 seconds checked below.
        PlayerPrefs.SetInt("normeno.show_banner_interval", 1);
        var timer = new BannerTimer(new Config());
        Assert.True(timer.TimeToShowBanner());
        timer.Reset();
        Assert.False(timer.TimeToShowBanner());
        // OnDeactivate writes the remaining seconds, and a new timer then reads them back.
        timer.OnDeactivate();
        Assert.InRange(PlayerPrefs.GetInt("normeno.timeout"), 59, 60);
        Assert.False(new BannerTimer(new Config()).TimeToShowBanner());

        // Saved two minutes ago with a minute left: due. Saved in the future: charged, so due as well.
        PlayerPrefs.SetInt("normeno.last_check_time", DateTime.Now.ToUnixTimestamp() - 120);
        Assert.True(new BannerTimer(new Config()).TimeToShowBanner());
        // A save time in the future still counts as elapsed, so the banner is due.
        PlayerPrefs.SetInt("normeno.last_check_time", DateTime.Now.ToUnixTimestamp() + 120);
        Assert.True(new BannerTimer(new Config()).TimeToShowBanner());
    }

    [Fact]
    public void ConfigTakesTheMostSpecificUsableTemplate()
    {
        var root = TestWorld.TempDir();
        Fresh(root, "cdn.promo-banners.example");
        Directory.CreateDirectory(Path.Combine(root, "com.example.game", "android"));
        Directory.CreateDirectory(Path.Combine(root, "dormeno"));
        File.WriteAllText(Path.Combine(root, "com.example.game", "android", "banner_config.json"), "{\"enabled\": true}");
        File.WriteAllText(Path.Combine(root, "dormeno", "banner_config.json"), "{\"show_banner_interval\": 7, \"enabled\": false}");
        File.WriteAllText(Path.Combine(root, "banner_config.json"), "{\"show_banner_interval\": 9}");
        // Going from the game-specific folder up to the root, the first template that sets an
        // interval wins. The android file has none, so the dormeno file gives both 7 minutes and
        // enabled false.
        File.WriteAllText(Path.Combine(root, "banner_config_paid.json"), "{\"show_banner_interval\": 30}");
        var host = new GameObject("host").AddComponent<TestView>();

        var config = new Config();
        // Before any download the interval is one day.
        Assert.Equal(TimeSpan.FromDays(1), config.ShowBannerInterval);
        config.UpdateConfig(host, false);
        Engine.Frames(10);
        Assert.Equal(TimeSpan.FromMinutes(7), config.ShowBannerInterval);
        Assert.False(config.ShowBannerEnabled);
        Assert.True(config.ShowBannerFirstTime);
        // The chosen interval is stored in minutes, which is why a new Config below starts at 7.
        Assert.Equal(7, PlayerPrefs.GetInt("normeno.show_banner_interval"));

        var paid = new Config();
        Assert.Equal(TimeSpan.FromMinutes(7), paid.ShowBannerInterval);
        // The paid flag selects banner_config_paid.json. It sets 30 minutes and no enabled key,
        // and ShowBannerEnabled comes out true.
        paid.UpdateConfig(host, true);
        Engine.Frames(10);
        Assert.Equal(TimeSpan.FromMinutes(30), paid.ShowBannerInterval);
        Assert.True(paid.ShowBannerEnabled);
    }

    // J20 through the player: the game's own joins from the return to a location down to the banner's link.
    static UIController Ui => Object.FindObjectOfType<UIController>();

    static void Click(string name) => Assert.True(PointerInput.Click(Player.Find(name)));

    static bool InLocation() => Object.FindObjectOfType<GameplayInterface>() != null && !Ui.FaderIsVisible && !Ui.IsSceneLoading;

    static void Boot(Dictionary<string, object> prefs)
    {
        TestWorld.Fresh(prefs);
        // Each banner host is mapped to the data folder as host=folder, with entries joined by
        // semicolons. The finally clears the variable even if startup throws.
        Environment.SetEnvironmentVariable("DORMENO_HOSTS", string.Join(";", BannerHosts.Select(h => h + "=" + Banners).ToArray()));
        try { Player.Start(TestWorld.DataPath); }
        finally { Environment.SetEnvironmentVariable("DORMENO_HOSTS", null); }
        Until(InLocation);
    }

    static void ReturnFromMinigame()
    {
        Player.Run("minigame Simon_Mila");
        // Waits until the minigame exists and the fader is gone, then ends it and waits to be back
        // in a playable location.
        Until(() => Object.FindObjectOfType<MinigameBase>() != null && !Ui.FaderIsVisible);
        Object.FindObjectOfType<MinigameBase>().Done();
        Until(InLocation);
    }

    [Fact]
    public void J20_ReturnsFromMinigamesInitialiseThenShowAdAndBannerByTurns()
    {
        Boot(new Dictionary<string, object> { { "RattingDialogShow", 1 } });
        Capture();
        var system = ContainerHolder.Container.Resolve<NormeNoSystem>();
        ReturnFromMinigame();
        // The first return only initialises the banner manager and shows neither an ad nor a
        // banner.
        Assert.True(ContainerHolder.Container.Resolve<BannerManager>().Inited);
        Assert.False(AdsSdk.Showing || system.BannerVisible);
        Until(() => PictureCache.GetPathByFilename("leo.png") != null);

        ReturnFromMinigame();
        // The second return shows the ad and the banner together and sets AppPause. Closing the ad
        // clears both.
        Assert.True(AdsSdk.Showing && system.BannerVisible && NormeNoSystem.AppPause);
        Player.Run("ad-close");
        Assert.False(system.BannerVisible || NormeNoSystem.AppPause);

        ReturnFromMinigame();
        Assert.True(system.BannerVisible && NormeNoSystem.AppPause);
        // The close button is hidden when the picture first appears and becomes active within 3.5
        // seconds.
        Until(() => Player.Find("BannerPicture").activeInHierarchy);
        Assert.False(Player.Find("BannerClose").activeInHierarchy);
        Engine.Advance(3.5f);
        Assert.True(Player.Find("BannerClose").activeInHierarchy);

        Player.Run("offline");
        Click("BannerPicture");
        // Tapping while offline shows the localized no-internet alert instead of the gate.
        Assert.Equal(Localization.Get("MESSAGE_NO_INTERNET"), Player.Find("AlertMessage").GetComponent<Text>().text);
        Click("AlertOk");
        Player.Run("online");
        Click("BannerPicture");
        // Entering the digits and OK on the parental window passes the gate, opens the leo store
        // link and clears the banner and AppPause.
        foreach (var digit in "1980") Click("Digit" + digit);
        Click("ParentOk");
        Engine.Frames(2);
        Assert.Equal("https://play.example/store/apps/details?id=com.example.leo", Application.OpenedURLs.Single());
        Assert.False(system.BannerVisible || NormeNoSystem.AppPause);
        Assert.Null(Object.FindObjectOfType<BannerView>());
        // A banner hidden before any interface opens leaves no handler on the UI controller.
        var view = Object.Instantiate(NormeNoMain.Instance.BannerPrefab).GetComponent<BannerView>();
        view.Show(new Texture2D(2, 2));
        view.Hide();
        // Reads the controller's private InterfaceOpened delegate by reflection so the assert can
        // look for handlers left behind by a BannerView.
        var opened = (Delegate)typeof(DRARITEC.UI.BaseUiController).GetField("InterfaceOpened", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Ui);
        Assert.DoesNotContain(opened?.GetInvocationList() ?? new Delegate[0], d => d.Target is BannerView);

        ReturnFromMinigame();
        Assert.True(AdsSdk.Showing);
        Player.Run("ad-close");

        // A paying player gets only banners, at the paid interval.
        FakeStore.TestReportPurchase("com.draritec.dormeno.allchars");
        ReturnFromMinigame();
        Assert.False(AdsSdk.Showing);
        // After the purchase no ad shows, and the banner timer is set to the paid 30 minutes.
        Assert.True(Logged("addTime: 00:30:00"));
        ReturnFromMinigame();
        // The next return falls inside that interval, so the banner is skipped.
        Assert.True(Logged("[BannerSystem] Skip banner - show time not exceeded"));
    }
}
