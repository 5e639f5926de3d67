// The cross-promo banner's and ads' parts of the scenes: NormeNoMain with its BannerView prefab for _Start, the
// ParentControlWindow and Alert prefabs of the "ui" bundle, and the commands that stand for the ad SDK and the network.
using System.Collections.Generic;
using DRARITEC.Banner;
using DRARITEC.DormeNo.UI;
using NormeNo;
using UnityEngine;
using UnityEngine.UI;
using static DormeNoPlayer.Build;

namespace DormeNoPlayer
{
    public static class Banners
    {
        public static void Register()
        {
            StartScenes.UiBundle["ParentControlWindow"] = ParentControlWindow;
            StartScenes.UiBundle["Alert"] = Alert;
            Player.Commands["ad-close"] = a => AdsSdk.CloseVideo();
            Player.Commands["online"] = a => Application.SetReachability(true);
            Player.Commands["offline"] = a => Application.SetReachability(false);
        }

        // NormeNoMain keeps itself across scenes, so root should be null (a scene root object).
        public static void AddToStart(Transform root)
        {
            Add<NormeNoMain>(Go("NormeNoMain", root), "_bannerPrefab", BannerView());
        }

        public static Dictionary<string, Object> UiPrefabs() => new Dictionary<string, Object>
        {
            { "ParentControlWindow", ParentControlWindow() },
            { "Alert", Alert() }
        };

        // A tap on the picture reports the click; the close button shows after the configured delay.
        static GameObject BannerView() => Prefab("BannerView", go =>
        {
            var view = go.AddComponent<BannerView>();
            var picture = Go("BannerPicture", go.transform, typeof(RectTransform), typeof(Image), typeof(Button));
            picture.GetComponent<Button>().onClick.AddPersistentListener(view, "OnBannerClicked");
            var close = Go("BannerClose", go.transform, typeof(RectTransform), typeof(Image), typeof(Button));
            close.GetComponent<Button>().onClick.AddPersistentListener(view, "Close");
            close.SetActive(false);
            Set(view, "_texture", picture.GetComponent<Image>());
            Set(view, "_btnClose", close);
        }, typeof(RectTransform));

        // Digit buttons Digit0..Digit9 type a birth year, ParentOk answers, ParentClose leaves.
        static GameObject ParentControlWindow() => Prefab("ParentControlWindow", go =>
        {
            var wnd = go.AddComponent<ParentControlWindow>();
            var panel = Go("ParentPanel", go.transform, typeof(RectTransform), typeof(Image));
            Set(wnd, "_appearingPart", panel);
            Set(wnd, "_yearText", Go("ParentYear", panel.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            for (var i = 0; i < 10; i++) Button("Digit" + i, panel, wnd, "OnDigitClick", i);
            Button("ParentOk", panel, wnd, "OnOkClick", null);
            Button("ParentClose", panel, wnd, "OnCloseClick", null);
        }, typeof(RectTransform));

        static GameObject Alert() => Prefab("Alert", go =>
        {
            var alert = go.AddComponent<Alert>();
            var panel = Go("AlertPanel", go.transform, typeof(RectTransform), typeof(Image));
            Set(alert, "_appearingPart", panel);
            Set(alert, "_message", Go("AlertMessage", panel.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            Button("AlertOk", panel, alert, "Close", null);
        }, typeof(RectTransform));

        static void Button(string name, GameObject parent, Object target, string method, object arg) =>
            Go(name, parent.transform, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>()
                .onClick.AddPersistentListener(target, method, arg);
    }
}
