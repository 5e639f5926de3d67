// The album's scene and prefabs as the Unity editor held them: AlbumScene, the "album" bundle (AlbumWindowNew_ and
// "Sticker"), the windows of chests, purchases and rewards for the "ui" bundle (UiPrefabs), and the store's prices.
using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Album;
using DRARITEC.DormeNo.UI;
using DRARITEC.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using static DormeNoPlayer.Build;

namespace DormeNoPlayer
{
    /// <summary>
    /// Registers the album scene, the "album" bundle, the store prices, the album's "ui" prefabs
    /// and two sticker commands.
    /// </summary>
    public static class AlbumScenes
    {
        // The store's catalog: its prices by product.
        static readonly Dictionary<string, string> Prices = new Dictionary<string, string>
        {
            { "com.draritec.dormeno.allchars", "$4.99" }, { "com.draritec.dormeno.chest", "$0.99" },
            { "com.draritec.dormeno.tig", "$1.99" }, { "com.draritec.dormeno.yara", "$1.99" }, { "com.draritec.dormeno.mila", "$1.99" }
        };

        public static void Register()
        {
            // The camera is tagged MainCamera so Camera.main finds it.
            SceneManager.Register("AlbumScene", () =>
            {
                Go("Camera", null, typeof(Camera)).tag = "MainCamera";
                Go("AlbumBackground", null, typeof(RectTransform), typeof(Image));
            });
            AssetBundle.Register("album", () => new Dictionary<string, Object> { { "AlbumWindowNew_", AlbumWindow() }, { "Sticker", StickerPrefab() } });
            // Overwrites any price already set for the same product.
            foreach (var p in Prices) FakeStore.Prices[p.Key] = p.Value;
            // Each factory calls UiPrefabs() again, so every load builds the whole set and returns
            // only its own key's object. The call here builds a full set just to read the keys.
            foreach (var key in UiPrefabs().Keys.ToList()) { var k = key; StartScenes.UiBundle[k] = () => (GameObject)UiPrefabs()[k]; }

            // Drags the unstuck sticker ID of the album's panel onto TARGET (its own slot by default).
            Player.Commands["sticker-drag"] = a =>
            {
                // First throws when no shown sticker has that ID. Run then reports the failure.
                var view = Object.FindObjectsOfType<StickerView>().First(v => v.StickerDataModel != null && v.StickerDataModel.Data.Id == a[0]);
                // Drags 100 units down. The default target name depends on Page naming slots
                // "Slot_<id>".
                PointerInput.Drag(view.gameObject, new Vector2(0f, -100f), Player.Find(a.Length > 1 ? a[1] : "Slot_" + a[0]));
            };
            // Prints "parent:id" for each sticker card that has data.
            Player.Commands["stickers"] = a =>
                Console.WriteLine(string.Join(" ", Object.FindObjectsOfType<StickerView>().Where(v => v.StickerDataModel != null)
                    .Select(v => v.transform.parent.name + ":" + v.StickerDataModel.Data.Id).ToArray()));
        }

        // Prefabs for the "ui" bundle.
        public static Dictionary<string, Object> UiPrefabs() => new Dictionary<string, Object>
        {
            { "AlbumInterface", Prefab("AlbumInterface", null, typeof(RectTransform), typeof(Interface)) },
            { "Sticker", StickerPrefab() },
            { "OpenChestWindow", OpenChestWindow() },
            { "BuyChestWindow", BuyChestWindow() },
            { "BuyMeWindow", BuyMeWindow() },
            { "LoadingCircle", Prefab("LoadingCircle", go => Add<AnimatedProgress>(go, "_progressIcon", Go("Icon", go.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>()), typeof(RectTransform), typeof(Image), typeof(LoadingWindow)) },
            { "RewardWindow", RewardWindow() },
            { "DailyRewardContent", Content("DailyRewardContent") },
            { "MultiRewardContent", Content("MultiRewardContent") }
        };

        // The gameplay interface's album button: it calls the UI controller's OpenAlbum.
        public static void AddAlbumButton(GameObject gameplayInterface) =>
            ButtonTo("AlbumButton", gameplayInterface.transform, Object.FindObjectOfType<UIController>(), "OpenAlbum");

        /// <summary>
        /// A persistent listener stores the target and method name in the prefab, like an OnClick
        /// set in the editor.
        /// </summary>
        static GameObject ButtonTo(string name, Transform parent, Object target, string method, object argument = null)
        {
            var go = Go(name, parent, typeof(RectTransform), typeof(Image), typeof(Button));
            go.GetComponent<Button>().onClick.AddPersistentListener(target, method, argument);
            return go;
        }

        static Text Label(string name, Transform parent) => Go(name, parent, typeof(RectTransform), typeof(Text)).GetComponent<Text>();

        static GameObject AlbumWindow() => Prefab("AlbumWindowNew_", go =>
        {
            var album = go.AddComponent<AlbumWindow>();
            var pagesGo = Go("Pages", go.transform, typeof(RectTransform));
            var scroll = Go("Scroll", pagesGo.transform, typeof(RectTransform), typeof(Image));
            var strip = Go("Content", scroll.transform, typeof(RectTransform));
            // The title page takes index 0 with no slots. Data pages start at 1, so the third one
            // sits at x = 3 * 1024 = 3072.
            var title = Page("Title", strip.transform, 0, new string[0]);
            // GetChild(0) is the title page's "Content", the first child Page creates.
            var art = Go("Art", title.transform.GetChild(0), typeof(RectTransform), typeof(Image));
            Build.Add<UniQueArtManager>(art, "_scale", 2f, "_position", new Vector2(0f, 100f));
            // Passes the art's UniQueArtManager as ShowPicture's argument.
            ButtonTo("ArtButton", title.transform.GetChild(0), album, "ShowPicture", art.GetComponent<UniQueArtManager>());
            int i = 1;
            // Pages keep the order AlbumPages.Load returns.
            foreach (var page in AlbumPages.Load().Pages) Page("Page_" + page.Name, strip.transform, i++, page.Stickers);
            Build.Add<SnapScroll>(scroll, "_content", strip.transform);
            var pagesWindow = Build.Add<Window>(pagesGo, "_appearingPart", scroll);

            var chestPanel = Go("ChestPanel", go.transform, typeof(RectTransform));
            var chestButton = ButtonTo("ChestButton", chestPanel.transform, album, "OnChestButtonClicked");
            Go("PremiumDecor", chestButton.transform, typeof(RectTransform), typeof(Image)).SetActive(false);
            var counter = Go("Counter", chestButton.transform, typeof(RectTransform), typeof(Image));
            var left = ButtonTo("LeftButton", go.transform, album, "ScrollLeft");
            var right = ButtonTo("RightButton", go.transform, album, "ScrollRight");
            ButtonTo("StickersButton", go.transform, album, "OnStickersButtonClicked");
            ButtonTo("CloseButton", go.transform, album, "Close");
            ButtonTo("KubaButton", go.transform, album, "OnKubaGetClick");
            var fader = Go("PictureFader", go.transform, typeof(RectTransform), typeof(Image));
            fader.SetActive(false);
            // Field names and values alternate. Each name must match a field of AlbumWindow.
            Fill(album,
                "_albumTitlePage", title,
                "_fillSlider", Go("FillSlider", go.transform, typeof(RectTransform), typeof(Slider)).GetComponent<Slider>(),
                "_stickerText", Label("StickerText", go.transform),
                "_stickersPanel", Go("StickersPanel", go.transform, typeof(RectTransform)).transform,
                "_chestPanel", chestPanel.transform,
                "_pagesWindow", pagesWindow,
                "_cardsAnimator", Go("Cards", go.transform, typeof(RectTransform), typeof(Animator)).GetComponent<Animator>(),
                "_chestAnimator", Go("Chest", chestPanel.transform, typeof(RectTransform), typeof(Animator)).GetComponent<Animator>(),
                "premiumDecor", new GameObject[0],
                "_hiddenObjects", new[] { left, right },
                "_pictureFader", fader,
                "_counter", counter,
                "_counterText", Label("CounterText", counter.transform));
            // The three sticker events fire at 0.3, 0.6 and 0.7 s in that order, and the kuba
            // event at 2 s. Method names must match AlbumWindow's methods as spelled.
            Build.Add<ClipEvents>(go, "Clips", new[]
            {
                new ClipEvents.Clip { Trigger = "sticker", Time = 0.3f, Method = "OnStickerAnimationEvent" },
                new ClipEvents.Clip { Trigger = "sticker", Time = 0.6f, Method = "OnStickerAnimationEventFinal" },
                new ClipEvents.Clip { Trigger = "sticker", Time = 0.7f, Method = "OnEndStickerAnimationEvent" },
                new ClipEvents.Clip { Trigger = "kuba", Time = 2f, Method = "CubaEndAnimation" }
            });
        }, typeof(RectTransform), typeof(Animator));

        /// <summary>
        /// Takes name/value pairs. A trailing name without a value is ignored, and a name that is
        /// not a string throws InvalidCastException.
        /// </summary>
        static T Fill<T>(T component, params object[] fieldValues) where T : Component
        {
            for (int i = 0; i + 1 < fieldValues.Length; i += 2) Set(component, (string)fieldValues[i], fieldValues[i + 1]);
            return component;
        }

        // A page of the strip, one page width (1024) after the other; its slots are named Slot_<sticker id>.
        static PageView Page(string name, Transform strip, int index, string[] stickers)
        {
            var page = Go(name, strip, typeof(RectTransform));
            // Index 2 puts the page at x = 2048.
            page.transform.localPosition = new Vector3(index * 1024f, 0f, 0f);
            var content = Go("Content", page.transform, typeof(RectTransform));
            foreach (var id in stickers)
            {
                // The "sticker-drag" default target relies on this name.
                var slot = Go("Slot_" + id, content.transform, typeof(RectTransform), typeof(Image));
                var picture = Go("Picture", slot.transform, typeof(RectTransform), typeof(Image));
                // Each slot's picture starts hidden.
                picture.SetActive(false);
                Build.Add<StickerSlotView>(slot, "_id", id, "_picture", picture);
            }
            return Build.Add<PageView>(page, "_content", content);
        }

        /// <summary>
        /// Shared by the "Sticker" prefab and the five cards of OpenChestWindow.
        /// </summary>
        static void StickerCard(GameObject go)
        {
            var face = Go("Face", go.transform, typeof(RectTransform), typeof(Image));
            var back = Go("Back", go.transform, typeof(RectTransform), typeof(Image));
            Build.Add<StickerView>(go, "_face", face, "_back", back, "_label", Label("Label", face.transform));
        }

        static GameObject StickerPrefab() => Prefab("Sticker", StickerCard, typeof(RectTransform), typeof(Image));

        static GameObject OpenChestWindow() => Prefab("OpenChestWindow", go =>
        {
            Go("Fader", go.transform, typeof(RectTransform), typeof(Image)).SetActive(false);
            var icon = Go("GiveChestIcon", go.transform, typeof(RectTransform), typeof(Image));
            icon.SetActive(false);
            var cards = Go("Stickers", go.transform, typeof(RectTransform));
            // Cards are named Sticker1 to Sticker5 and start inactive.
            for (int i = 1; i <= 5; i++)
            {
                var card = Go("Sticker" + i, cards.transform, typeof(RectTransform), typeof(Image));
                StickerCard(card);
                card.SetActive(false);
            }
            Go("PremiumDecor", go.transform, typeof(RectTransform), typeof(Image)).SetActive(false);
            Build.Add<OpenChestWindow>(go,
                "_duplicatesSlider", Go("DuplicatesSlider", go.transform, typeof(RectTransform), typeof(Slider)).GetComponent<Slider>(),
                "_giveChestIcon", icon,
                "_blockUI", Go("BlockUI", go.transform, typeof(RectTransform), typeof(Image)));
            Build.Add<ClipEvents>(go, "Clips", new[] { new ClipEvents.Clip { Trigger = "", Time = 0.5f, Method = "OnOpenEnd" } });
        }, typeof(RectTransform), typeof(Animator));

        // A price tag with its buy button, hidden until a price is known.
        static BuyProduct Product(string name, Transform parent)
        {
            var go = Go(name, parent, typeof(RectTransform));
            var product = go.AddComponent<BuyProduct>();
            var button = ButtonTo("BuyButton", go.transform, product, "BuyMe");
            button.SetActive(false);
            // The price tag and its buy button both start inactive.
            go.SetActive(false);
            return Fill(product, "_price", Label("Price", go.transform), "_buyButton", button);
        }

        static GameObject BuyChestWindow() => Prefab("BuyChestWindow", go =>
        {
            var buy = go.AddComponent<BuyChest>();
            ButtonTo("CloseButton", go.transform, buy, "Close");
            Set(buy, "_buyProduct", Product("BuyProduct", go.transform));
        }, typeof(RectTransform), typeof(Image));

        static GameObject BuyMeWindow() => Prefab("BuyMeWindow", go =>
        {
            var buy = go.AddComponent<BuyCharacter>();
            ButtonTo("CancelButton", go.transform, buy, "Cancel");
            Set(buy, "_buyCharacter", Product("BuyCharacter", go.transform));
            Set(buy, "_buyAll", Product("BuyAll", go.transform));
            // Field names come from the portrait names: "Tig" gives "_tig".
            foreach (var n in new[] { "Leo", "Tig", "Yara", "Mila" })
            {
                var portrait = Go(n, go.transform, typeof(RectTransform), typeof(Image));
                portrait.SetActive(false);
                Set(buy, "_" + n.ToLower(), portrait);
            }
        }, typeof(RectTransform), typeof(Image));

        static GameObject RewardWindow() => Prefab("RewardWindow", go =>
        {
            var window = go.AddComponent<CustomContentWindow>();
            Set(window, "_appearingPart", Go("Placeholder", go.transform, typeof(RectTransform)));
            ButtonTo("OkButton", go.transform, window, "Close");
        }, typeof(RectTransform), typeof(Image));

        /// <summary>
        /// The label's text is the prefab's own name, e.g. "DailyRewardContent".
        /// </summary>
        static GameObject Content(string name) => Prefab(name, go => Label("Text", go.transform).text = name, typeof(RectTransform));
    }
}
