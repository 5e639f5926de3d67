/*
 * Registers plain services by type, the configs loaded by asset name as instances, and the
 * persistent scene services under the types their consumers ask for.
 */
using DRARITEC.Album;
using DRARITEC.AppodealAds;
using DRARITEC.Banner;
using DRARITEC.Config;
using DRARITEC.DormeNo.Data;
using DRARITEC.DormeNo.InAppPurchase;
using DRARITEC.DormeNo.Minigames;
using DRARITEC.DormeNo.Notifications;
using DRARITEC.DormeNo.Quest;
using DRARITEC.DormeNo.UI;
using DRARITEC.Model;
using DRARITEC.Notifications;
using DRARITEC.TimeManagement;
using DRARITEC.UI;
using DRARITEC.Unity;
using UnityDI;
using UnityEngine;

namespace DRARITEC.DormeNo
{
    // The _Start scene's composition root. It wakes before the scene's UIController and fills the
    // container every scene object builds itself up from; UIController then starts the game.
    public class GameStarter : MonoBehaviour
    {
        public void Awake()
        {
            var c = new Container();
            // Published before anything is registered, so the service components woken at the end,
            // and later scene objects, resolve from this container.
            ContainerHolder.Container = c;

            // Registered as BaseUiController, the type MinigameBase and others depend on.
            c.RegisterInstance<BaseUiController>(FindObjectOfType<UIController>());
            // One clock for everything: characters' energy reads GameModel's.
            c.RegisterInstance(GameModel.TimeProvider);
            c.RegisterType<IRuntimeTimer, RuntimeTimer>(singleton: true);
            c.RegisterType<GameModel>(singleton: true);
            c.RegisterType<RemoteConfigSystem>(singleton: true);
            c.RegisterType<QualityManager>(singleton: true);
            c.RegisterType<RelocationController>(singleton: true);
            c.RegisterType<DailyRewardController>(singleton: true);
            c.RegisterType<RestPointController>(singleton: true);
            c.RegisterType<AlbumState>(singleton: true);
            // The pack kinds are named and not singletons; MinigameBase and PurchaseProcessor
            // resolve them by these exact names, so the strings must stay in step.
            c.RegisterType<StickersPack, RandomStickerPack>("RandomStickerPack");
            c.RegisterType<StickersPack, PremiumStickerPack>("PremiumStickerPack");
            c.RegisterType<StickersPack, StaticStickerPack>("StaticStickerPack");
            c.RegisterType<PurchaseProcessor>(singleton: true);
            c.RegisterType<IInAppPurchases, InAppPurchases>(singleton: true);
            c.RegisterType<InAppSettings>(singleton: true);
            c.RegisterType<AppodealWrapper>(singleton: true);
            c.RegisterInstance(ScriptableObjectUtils.LoadFromResource<GameSettings>("GameSettings"));
            c.RegisterInstance(ScriptableObjectUtils.LoadFromResource<CharacterConfig>("CharacterConfig"));
            // MinigameBase reads its score steps from this config through the container.
            c.RegisterInstance(ScriptableObjectUtils.LoadFromResource<BaseMinigameConfig>("BaseMinigameConfig"));
            c.RegisterInstance(ScriptableObjectUtils.LoadFromResource<LocLightPowerConfig>("LocLightPowerConfig"));

            // The scene services wake together, once all of them are registered, and outlive this scene.
            var services = new GameObject("Services");
            // Unity holds back Awake of components added to an inactive object until it is
            // activated.
            services.SetActive(false);
            DontDestroyOnLoad(services);
            c.RegisterInstance(services.AddComponent<QuestSystem>());
            // Notifications and banners are registered under their base types, so consumers ask
            // for NotificationManager and IBannerSystem.
            c.RegisterInstance<NotificationManager>(services.AddComponent<NotificationsDormeNo>());
            c.RegisterInstance<IBannerSystem>(services.AddComponent<AppodealBannerSystem>());
            c.RegisterInstance(services.AddComponent<NormeNoSystem>());
            c.RegisterInstance(services.AddComponent<BannerManager>());
            // TimerUpdater is added but not registered, so it cannot be resolved.
            services.AddComponent<TimerUpdater>();
            services.SetActive(true);
        }
    }
}
