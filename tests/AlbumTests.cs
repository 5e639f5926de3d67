/*
 * End-to-end tests drive the booted game through album, chest, daily reward and purchase flows
 * with PlayerPrefs seeded by Fresh, simulated pointer input and engine time advanced by hand. Rule
 * tests skip the game and build their own container around AlbumState (NewAlbum, ContainerOf), so
 * sticker packs, duplicates, progress and purchases are checked directly. Both kinds rely on
 * Engine.ResetAll or Fresh between steps, and several tests re-create the album to prove that
 * state was saved to PlayerPrefs and reloads. Sticker ids come from the shipped album pages, and
 * tests index them by position, with ids[39] the last of 40.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DormeNoPlayer;
using DRARITEC.Album;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.InAppPurchase;
using DRARITEC.DormeNo.UI;
using DRARITEC.UI;
using Newtonsoft.Json;
using UnityDI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestWorld;
using Object = UnityEngine.Object;

public class AlbumTests
{
    // A fresh persistent folder holding the given PlayerPrefs.
    static void Fresh(Dictionary<string, object> prefs = null) => TestWorld.Fresh(prefs);

    /// <summary>
    /// Builds the JSON stored under the "AlbumState" pref: an empty pack stack, the given stuck and
    /// unstuck ids, and the duplicate counter.
    /// </summary>
    static string AlbumPrefs(IEnumerable<string> stuck, IEnumerable<string> unstuck, int duplicates = 0) =>
        JsonConvert.SerializeObject(new { StickerPacksStack = new object[0], Stuck = stuck, Unstuck = unstuck, Duplicates = duplicates });

    // Read before Fresh() sets the resources path, so it sets it itself.
    static IEnumerable<string> Ids
    {
        get { Engine.DataPath = TestWorld.DataPath; return AlbumPages.Load().Stickers.Select(s => s.Id); }
    }

    // Starts the game and waits for the location's gameplay interface.
    static void Boot()
    {
        Player.Start(TestWorld.DataPath);
        Until(() => Object.FindObjectOfType<GameplayInterface>() != null && !Ui.FaderIsVisible && !Ui.IsSceneLoading);
    }

    static UIController Ui => Object.FindObjectOfType<UIController>();
    static AlbumState Album => ContainerHolder.Container.Resolve<AlbumState>();
    static T Open<T>() where T : Object => Object.FindObjectsOfType<T>().FirstOrDefault();
    /// <summary>
    /// A false result from PointerInput.Click fails the test at the click itself, not at some later
    /// assertion.
    /// </summary>
    static void Click(string name) => Assert.True(PointerInput.Click(Player.Find(name)));

    static void OpenAlbum()
    {
        Click("AlbumButton");
        Until(() => Open<AlbumWindow>() != null && !Ui.FaderIsVisible);
    }

    /// <summary>
    /// Checks activeSelf of the clone's Graphics child, so it tells whether that child was switched
    /// on, whatever its parents' state.
    /// </summary>
    static bool KubaShown() => Player.Find("Kuba(Clone)").transform.Find("Graphics").gameObject.activeSelf;

    static StaticStickerPack Pack(params string[] ids)
    {
        // The pack comes from the album's own container and is only filled here; callers still
        // have to add it to the album.
        var pack = (StaticStickerPack)Album.Container.Resolve<StickersPack>("StaticStickerPack");
        pack.Init(ids);
        return pack;
    }

    [Fact]
    public void J15_AlbumShowsStickersStickingFillsItAndGivesKubaOnce()
    {
        var ids = Ids.ToList();
        // Thirty-nine stuck and ids[39] unstuck leave the album one sticker short, so the panel
        // holds exactly that one StickerView and the counter reads 39/40.
        Fresh(new Dictionary<string, object> { { "AlbumState", AlbumPrefs(ids.Take(39), new[] { ids[39] }) } });
        Boot();
        // Kuba waits off the rest points for the filled album; Tig, not bought, stands on one.
        Assert.False(KubaShown());
        Assert.True(Player.Find("Tig(Clone)/Graphics").activeSelf);
        OpenAlbum();
        Assert.Equal("AlbumScene", SceneManager.GetActiveScene().name);
        Assert.Equal(6, Open<AlbumWindow>().GetComponentsInChildren<PageView>().Length);
        var sticker = Open<AlbumWindow>().StickersPanel.GetComponentsInChildren<StickerView>().Single();
        Assert.Equal(ids[39], sticker.StickerDataModel.Data.Id);
        Assert.Equal("39/40", Player.Find("StickerText").GetComponent<Text>().text);

        // Dropping the sticker on another sticker's slot (ids[0]) must leave it unstuck.
        PointerInput.Drag(sticker.gameObject, new Vector2(0, -50), Player.Find("Slot_" + ids[0]));
        Assert.Single(Album.UstickedStickers);
        var logs = new List<string>();
        var sink = Engine.LogSink;
        // Wraps the current sink so logs still reach it while being captured; it is restored
        // before the count is checked.
        Engine.LogSink = l => { logs.Add(l); sink(l); };
        PointerInput.Drag(sticker.gameObject, new Vector2(0, -50), Player.Find("Slot_" + ids[39]));
        Engine.Advance(1f);
        Assert.Empty(Album.UstickedStickers);
        Assert.Equal("40/40", Player.Find("StickerText").GetComponent<Text>().text);
        Assert.Equal(1f, Player.Find("FillSlider").GetComponent<Slider>().value);
        Assert.True(Player.Find("Slot_" + ids[39] + "/Picture").activeSelf);
        Assert.True(Album.IsFilled && Album.Data.KubaAllreadyGet);
        Engine.LogSink = sink;
        // Assert.Single with a predicate requires exactly one matching line, so gaining Kuba must
        // be logged once, not once per check of the filled album.
        Assert.Single(logs, l => l.Contains("Album_kuba_gained"));

        Engine.Advance(1f);
        Click("CloseButton");
        Until(() => Open<AlbumWindow>() == null && Open<GameplayInterface>() != null && !Ui.IsSceneLoading && !Ui.FaderIsVisible);
        Assert.StartsWith("LOC_", SceneManager.GetActiveScene().name);
        // The filled album's gift stands on a point and is chosen like a bought character.
        Assert.True(KubaShown());
        // Kuba is not bought, yet no BuyCharacter window opens: the click goes straight to the
        // confirm window.
        Click("Kuba(Clone)/InteractiveZone");
        Assert.Null(Open<BuyCharacter>());
        Click("ConfimCharacterWindow(Clone)/Content/ConfimButton");
        Engine.Advance(6f);
        Assert.Equal(CharacterType.Kuba, ContainerHolder.Container.Resolve<DRARITEC.Model.GameModel>().ActiveCharacter.CharacterType);
        OpenAlbum();
        // Reopening after the scene round trip shows the full count was kept.
        Assert.Equal("40/40", Player.Find("StickerText").GetComponent<Text>().text);
    }

    [Fact]
    public void J16_ChestOpensNextPackIntoStickerViewsAndDuplicatesFillTheMeter()
    {
        var ids = Ids.ToList();
        // One stuck sticker, nothing unstuck and a duplicate counter already at 4, so ids[0] in
        // the pack below is the fifth duplicate.
        Fresh(new Dictionary<string, object> { { "AlbumState", AlbumPrefs(new[] { ids[0] }, new string[0], 4) } });
        Boot();
        Album.AddStickerPack(Pack(ids[0], ids[1], ids[2]), null);
        OpenAlbum();
        Assert.Equal("1", Player.Find("CounterText").GetComponent<Text>().text);
        Click("ChestButton");
        var chest = Open<OpenChestWindow>();
        Assert.NotNull(chest);
        // Opening the chest takes the pack off the stack at once, before any sticker is revealed.
        Assert.Empty(Album.Data.StickerPacksStack);
        Engine.Advance(1f);
        Click("Stickers/Sticker1");
        // With duplicates stepping by 0.2 (see DuplicatesFillTheMeterAndGiveAFreePack), 4 + 1 = 5
        // fills the meter, which resets to 0 and puts a free pack on the stack, shown by
        // GiveChestIcon.
        Assert.Equal(0, Album.Data.Duplicates);
        Assert.True(Player.Find("GiveChestIcon").activeSelf);
        Assert.Single(Album.Data.StickerPacksStack);
        Click("Stickers/Sticker2");
        Click("Stickers/Sticker3");
        Engine.Advance(1f);
        Assert.Null(Open<OpenChestWindow>());
        Assert.Equal(new[] { ids[1], ids[2] }, Album.Data.Unstuck);
        Assert.Equal(2, Open<AlbumWindow>().StickersPanel.GetComponentsInChildren<StickerView>().Length);

        // Consumes that free pack, so with an empty stack the chest button offers a BuyChest
        // window instead of opening a chest.
        Album.OpenNextPack();
        Engine.Advance(1f);
        Click("ChestButton");
        Assert.NotNull(Open<BuyChest>());
    }

    [Fact]
    public void J17_FirstGameplayOfANewDayAddsAChest()
    {
        // Yesterday's UTC time, written with the current culture's default ToString format, makes
        // the next boot the first of a new day.
        Fresh(new Dictionary<string, object> { { "LastLoadTime", DateTime.UtcNow.AddDays(-1).ToString() } });
        Boot();
        Assert.Single(Album.Data.StickerPacksStack);
        Assert.Equal(1, PlayerPrefs.GetInt("ChestsGained"));
        Assert.Equal("DailyRewardContent", ((CustomContentWindow)Ui.GetOpenedWindowByName("RewardWindow")).ContentName.Replace("(Clone)", ""));

        // A second boot on the same day adds no chest and leaves ChestsGained at 1.
        Boot();
        Assert.Single(Album.Data.StickerPacksStack);
        Assert.Equal(1, PlayerPrefs.GetInt("ChestsGained"));

        // The device's region changes: the day saved before still reads as today.
        var culture = CultureInfo.CurrentCulture;
        // th-TH uses the Thai Buddhist calendar by default, so the same date is written with a
        // different year number; the culture is restored in finally so later tests are not
        // affected.
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        try { Boot(); } finally { CultureInfo.CurrentCulture = culture; }
        Assert.Single(Album.Data.StickerPacksStack);
    }

    [Fact]
    public void J18_PurchasesShowPricesFailUnpaidTimeOutAndGrantPacksOnATestPurchase()
    {
        Fresh();
        Boot();
        OpenAlbum();
        Click("ChestButton");
        var chest = Open<BuyChest>();
        Engine.Frame();
        Assert.Equal("$0.99", Player.Find("BuyProduct/Price").GetComponent<Text>().text);
        // While unreachable, the buy button only shows the no-internet alert and no loading
        // window.
        Application.SetReachability(false);
        Click("BuyProduct/BuyButton");
        Assert.Equal(UnityUi.Localization.Localization.Get("MESSAGE_NO_INTERNET"), Open<Alert>().GetComponentInChildren<Text>().text);
        Assert.Null(Open<LoadingWindow>());
        Open<Alert>().Close();
        // Called directly, BuyStep2 does start the purchase: after its alert is closed, the
        // loading window stays.
        chest.BuyStep2();
        Open<Alert>().Close();
        Assert.NotNull(Open<LoadingWindow>());
        // Still loading at 39 seconds and gone at 41, so the purchase gives up somewhere between
        // the two, closes BuyChest and reports PURCHASE_FAILED.
        Engine.Advance(39f);
        Assert.NotNull(Open<LoadingWindow>());
        Engine.Advance(2f);
        Assert.Null(Open<LoadingWindow>());
        Assert.Null(Open<BuyChest>());
        Assert.Equal(UnityUi.Localization.Localization.Get("PURCHASE_FAILED"), Open<Alert>().GetComponentInChildren<Text>().text);
        Open<Alert>().Close();

        Application.SetReachability(true);
        var buy = Ui.OpenWindow("BuyMeWindow").GetComponent<BuyCharacter>();
        buy.Init(CharacterType.Tig, FromInAppChar.SelectChar);
        // A double tap hands the same window back to be initialised again: one click still starts one purchase.
        Ui.OpenWindow("BuyMeWindow").GetComponent<BuyCharacter>().Init(CharacterType.Tig, FromInAppChar.SelectChar);
        // Subscribed after both Init calls, so a second handler from the repeated Init would not
        // show up here; only the count of starts from one click is checked.
        var started = 0;
        buy.ConfirmBuy += () => started++;
        Assert.Equal("$1.99", Player.Find("BuyCharacter/Price").GetComponent<Text>().text);
        Assert.Equal("$4.99", Player.Find("BuyAll/Price").GetComponent<Text>().text);
        Click("BuyCharacter/BuyButton");
        Assert.Equal(1, started);
        Assert.NotNull(Open<LoadingWindow>());
        // Two frames are enough for the unpaid purchase to fail: the loading and buy windows close
        // and Tig stays locked.
        Engine.Frames(2);
        Assert.Null(Open<LoadingWindow>());
        Assert.Null(Open<BuyCharacter>());
        Assert.Equal(UnityUi.Localization.Localization.Get("PURCHASE_FAILED"), Open<Alert>().GetComponentInChildren<Text>().text);
        Assert.False(ContainerHolder.Container.Resolve<IInAppPurchases>().IsPurchasedCharacter(CharacterType.Tig));
        Open<Alert>().Close();

        Ui.OpenWindow("BuyMeWindow").GetComponent<BuyCharacter>().Init(CharacterType.Tig, FromInAppChar.SelectChar);
        Click("BuyAll/BuyButton");
        // Reporting the all-characters product grants three premium packs and unlocks Mila; two
        // frames later no loading window or alert is left.
        FakeStore.TestReportPurchase("com.draritec.dormeno.allchars");
        Assert.Equal(3, Album.Data.StickerPacksStack.Count(p => p.IsPremium));
        Assert.True(ContainerHolder.Container.Resolve<IInAppPurchases>().IsPurchasedCharacter(CharacterType.Mila));
        Engine.Frames(2);
        Assert.Null(Open<LoadingWindow>());
        Assert.Null(Open<Alert>());
    }

    // The album's rules, on its own container.
    static AlbumState NewAlbum()
    {
        // Clears engine state and sets the data path, then registers only the album and its three
        // pack kinds by name, so nothing from the game's own setup takes part.
        Engine.ResetAll();
        Engine.DataPath = TestWorld.DataPath;
        var c = new Container();
        c.RegisterType<AlbumState>(singleton: true);
        c.RegisterType<StickersPack, RandomStickerPack>("RandomStickerPack");
        c.RegisterType<StickersPack, PremiumStickerPack>("PremiumStickerPack");
        c.RegisterType<StickersPack, StaticStickerPack>("StaticStickerPack");
        return c.Resolve<AlbumState>();
    }

    static void Take(AlbumState album, params string[] ids)
    {
        var pack = (StaticStickerPack)album.Container.Resolve<StickersPack>("StaticStickerPack");
        pack.Init(ids);
        album.AddStickerPack(pack, null);
        // Each opened sticker is processed right away, so new ids land in Unstuck and repeats
        // count as duplicates.
        album.OpenNextPack().ForEach(s => s.ProcessAfterOpening());
    }

    [Fact]
    public void PacksDrawByTheirRules()
    {
        Fresh();
        var album = NewAlbum();
        var ids = Ids.ToList();
        // All but ids[39] are taken (not stuck), and the stack is then empty, so opening again
        // gives an empty list.
        Take(album, ids.Take(39).ToArray());
        Assert.Empty(album.OpenNextPack());

        var premium = album.Container.Resolve<StickersPack>("PremiumStickerPack");
        album.AddStickerPack(album.Container.Resolve<StickersPack>("RandomStickerPack"), null);
        Assert.False(album.NextPackIsPremium);
        premium.SetPremium();
        album.AddStickerPack(premium, null);
        // The premium pack was added after the random one, yet it is the next to open.
        Assert.True(album.NextPackIsPremium);
        var drawn = album.OpenNextPack().Select(s => s.Data.Id).ToList();
        Assert.Equal(StickersPack.Size, drawn.Count);
        // The premium pack's first sticker is ids[39], the only one the album still lacks.
        Assert.Equal(ids[39], drawn[0]);
        var random = album.OpenNextPack();
        Assert.Equal(StickersPack.Size, random.Count);
        Assert.All(random, s => Assert.Contains(s.Data.Id, ids));

        Fresh();
        album = NewAlbum();
        album.AddStickerPack(album.Container.Resolve<StickersPack>("PremiumStickerPack"), null);
        // On a fresh album a premium pack draws Size different stickers.
        Assert.Equal(StickersPack.Size, album.OpenNextPack().Select(s => s.Data.Id).Distinct().Count());
        // "nothing" is not an album id and is dropped from the static pack.
        Take(album, "leo_1", "nothing", "tig_1");
        Assert.Equal(new[] { "leo_1", "tig_1" }, album.Data.Unstuck);
    }

    // A static pack drops ids the album lacks, so every sticker the shipped quest lines name must be an album sticker.
    [Fact]
    public void ShippedQuestRewardsNameAlbumStickers()
    {
        Fresh();
        // Reads each file directly inside each subfolder of Resources/Quests as a JSON array of
        // steps and collects every PredefinedStickers entry; steps without one add nothing.
        var named = Directory.GetDirectories(Path.Combine(DataPath, "Resources", "Quests")).SelectMany(Directory.GetFiles)
            .SelectMany(f => Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(f)))
            .SelectMany(step => step["PredefinedStickers"] ?? new Newtonsoft.Json.Linq.JArray()).Select(t => (string)t).ToList();
        // An empty list would pass the next check for nothing, so at least one named sticker is
        // required.
        Assert.NotEmpty(named);
        Assert.Empty(named.Except(Ids));
    }

    [Fact]
    public void DuplicatesFillTheMeterAndGiveAFreePack()
    {
        Fresh();
        var album = NewAlbum();
        var seen = new List<float>();
        album.DuplicateGiven += () => seen.Add(album.DuplicatesProgress);
        // The first leo_1 becomes unstuck; the other two are duplicates, giving 0.2 and 0.4.
        Take(album, "leo_1", "leo_1", "leo_1");
        Assert.Equal(new[] { "leo_1" }, album.Data.Unstuck);
        Assert.Equal(new[] { 0.2f, 0.4f }, seen);
        album.UstickedStickers.Single().Stick();
        // Three more duplicates reach 0.6, 0.8 and 1; at 1 the meter is reported full, then resets
        // to 0 and the stack gains one RandomStickerPack.
        Take(album, "leo_1", "leo_1", "leo_1");
        Assert.Equal(new[] { 0.2f, 0.4f, 0.6f, 0.8f, 1f }, seen);
        Assert.Equal(0f, album.DuplicatesProgress);
        Assert.IsType<RandomStickerPack>(album.Data.StickerPacksStack.Single());
        Assert.Empty(album.UstickedStickers);
    }

    [Fact]
    public void ProgressCountsStuckStickersAndIsKeptAcrossRestarts()
    {
        Fresh();
        var album = NewAlbum();
        var ids = Ids.ToList();
        Assert.Equal(40, album.AllStickerCount);
        // Taken stickers count for nothing until stuck: 0/40, then 1/40 after one Stick, so
        // FillProgress is 1/40 = 0.025.
        Take(album, ids[0], ids[1]);
        Assert.Equal("0/40", album.ProgressText);
        album.UstickedStickers.First().Stick();
        Assert.Equal("1/40", album.ProgressText);
        Assert.Equal(1f / 40, album.FillProgress);
        var premium = album.Container.Resolve<StickersPack>("PremiumStickerPack");
        premium.SetPremium();
        album.AddStickerPack(premium, null);
        album.Data.KubaAllreadyGet = true;

        // A new album after ResetAll still has the stuck count, the unstuck ids[1], the premium
        // pack and the Kuba flag, so all of them were saved.
        album = NewAlbum();
        Assert.Equal(1, album.StikerCount);
        Assert.Equal(ids[1], album.UstickedStickers.Single().Data.Id);
        Assert.True(album.NextPackIsPremium && album.Data.KubaAllreadyGet);
        Assert.IsType<PremiumStickerPack>(album.Data.StickerPacksStack.Single());
        // The other 38 ids plus the one stuck before make 40, so sticking them fills the album and
        // FillProgress reaches 1.
        Take(album, ids.Skip(2).ToArray());
        album.UstickedStickers.ToList().ForEach(s => s.Stick());
        Assert.True(album.IsFilled);
        Assert.Equal(1f, album.FillProgress);
    }

    [Fact]
    public void PurchasesStayUnpaidUntilATestReportsOne()
    {
        Fresh();
        NewAlbum();
        var c = ContainerOf();
        var purchases = c.Resolve<IInAppPurchases>();
        var processor = c.Resolve<PurchaseProcessor>();
        // One frame passes before ownership is read; Leo is owned from the start and has no price
        // information in this setup.
        Engine.Frame();
        Assert.True(purchases.IsPurchasedCharacter(CharacterType.Leo));
        Assert.False(purchases.IsPurchasedCharacter(CharacterType.Yara) || purchases.IsDonatPlayer());
        Assert.Null(purchases.GetPriceInfoByCharacter(CharacterType.Leo));
        int failed = 0;
        processor.PurchaseFaild += () => failed++;
        purchases.StartBuyingInApp(InAppType.Yara);
        // Nothing pays for the purchase, so it fails within a frame and Yara stays locked.
        Engine.Frame();
        Assert.Equal(1, failed);
        Assert.False(purchases.IsPurchasedCharacter(CharacterType.Yara));

        FakeStore.TestReportPurchase("com.draritec.dormeno.yara");
        // Reported purchases unlock Yara, mark the player as a paying one, and the chest product
        // makes the next pack premium.
        FakeStore.TestReportPurchase("com.draritec.dormeno.chest");
        Assert.True(purchases.IsPurchasedCharacter(CharacterType.Yara) && purchases.IsDonatPlayer());
        Assert.False(purchases.IsPurchasedCharacter(CharacterType.Tig));
        Assert.True(c.Resolve<AlbumState>().NextPackIsPremium);

        // After an engine reset a new container still sees Yara as bought, so the purchase was
        // saved.
        NewAlbum();
        Assert.True(ContainerOf().Resolve<IInAppPurchases>().IsPurchasedCharacter(CharacterType.Yara));
    }

    static Container ContainerOf()
    {
        var c = new Container();
        c.RegisterType<AlbumState>(singleton: true);
        c.RegisterType<StickersPack, PremiumStickerPack>("PremiumStickerPack");
        c.RegisterType<PurchaseProcessor>(singleton: true);
        c.RegisterType<IInAppPurchases, InAppPurchases>(singleton: true);
        c.RegisterType<InAppSettings>(singleton: true);
        return c;
    }
}
