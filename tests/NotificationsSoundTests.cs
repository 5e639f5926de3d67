/*
 * Covers reminders handed over when the game pauses, sound playback, settings and fades, the Sound
 * enum generator, and a set of small scene behaviours, each test starting from fresh PlayerPrefs
 * in a chosen scene. Notification tests set the TZ environment variable so DateTime.Now shows a
 * wanted local hour, read what was handed over from the service's Scheduled list, and compare fire
 * times to within five seconds. Dispose runs after every test and clears TZ and the cached zone
 * data so the machine's own zone returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AndroidNotifications;
using DarkTonic.MasterAudio;
using DormeNoPlayer;
using DRARITEC.Audio;
using DRARITEC.DormeNo.Audio;
using DRARITEC.DormeNo.Notifications;
using DRARITEC.DormeNo.UI;
using DRARITEC.Notifications;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static TestWorld;
using AudioSettings = DRARITEC.Audio.AudioSettings;
using Localization = UnityUi.Localization.Localization;
using Object = UnityEngine.Object;

// J21 notifications, J22 sound, J23 SoundBuilder, J25 the small behaviours.
public class NotificationsSoundTests : IDisposable
{
    static void Start(string scene)
    {
        TestWorld.Fresh();
        Player.Start(TestWorld.DataPath, scene);
    }

    // The reminders read the wall clock: this makes DateTime.Now show the given local hour.
    static void LocalHour(int hour)
    {
        // The offset is wrapped into -12..11: wanting 14 at UTC hour 20 gives (14 - 20 + 36) % 24
        // - 12 = -6. Etc/GMT names invert the sign, so -6 is written "Etc/GMT+6", which is UTC-6,
        // where it is 14:00; clearing the cache makes the new zone take effect.
        var offset = (hour - DateTime.UtcNow.Hour + 36) % 24 - 12;
        Environment.SetEnvironmentVariable("TZ", offset == 0 ? "Etc/GMT" : "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset));
        TimeZoneInfo.ClearCachedData();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("TZ", null);
        TimeZoneInfo.ClearCachedData();
    }

    static List<ScheduledNotification> Scheduled => NotificationService.Scheduled;

    /// <summary>
    /// Five seconds either way covers the time between reading "now" and the pause that schedules.
    /// </summary>
    static void Near(DateTime expected, DateTime actual) => Assert.InRange((actual - expected).TotalSeconds, -5, 5);

    static NotificationManager Manager()
    {
        Start("Behaviours");
        return new GameObject("Notifications").AddComponent<NotificationManager>();
    }

    [Fact]
    public void GameHandsRemindersOverOnPauseAndCancelsThemOnResume()
    {
        LocalHour(14);
        Start("_Start");
        // Nothing is handed over while the game runs.
        Until(() => Object.FindObjectOfType<DRARITEC.DormeNo.UI.GameplayInterface>() != null && Object.FindObjectOfType<NotificationsDormeNo>() != null);
        Assert.Empty(Scheduled);
        var now = DateTime.Now;
        // Pausing hands over the retention reminder: the app name as title, due in three days and
        // repeating every three days. Resuming cancels everything handed over.
        Engine.Pause(true);
        var retention = Scheduled.Single(n => n.Message == Localization.Get("PUSH_RETENTION"));
        Assert.Equal(Localization.Get("APP_NAME_BASE"), retention.Title);
        Near(now.AddDays(3), retention.FireTime);
        Assert.Equal(TimeSpan.FromDays(3), retention.Repeat);
        Engine.Pause(false);
        Assert.Empty(Scheduled);
    }

    [Fact]
    public void QuitAfterPauseKeepsTheRemindersHandedOver()
    {
        LocalHour(14);
        var manager = Manager();
        manager.CreateNotification(new NotificationItem("APP_NAME_BASE", "PUSH_OFFER", 90));
        Engine.Pause(true);
        // Quitting after the pause leaves the handed-over offer in place.
        Engine.Quit();
        Assert.Equal(Localization.Get("PUSH_OFFER"), Scheduled.Single().Message);
    }

    [Fact]
    public void AtNightRemindersMoveToTheMorningAndOnlyTheLastTwoStay()
    {
        // At 23:00 three quest reminders are created 600 s out; only the last two are handed over.
        LocalHour(23);
        var manager = Manager();
        foreach (var key in new[] { "PUSH_QUEST001", "PUSH_QUEST002", "PUSH_QUEST003" })
            manager.CreateNotification(new NotificationItem("APP_NAME_BASE", key, 600));
        var now = DateTime.Now;
        Engine.Pause(true);
        Assert.Equal(new[] { Localization.Get("PUSH_QUEST002"), Localization.Get("PUSH_QUEST003") }, Scheduled.Select(n => n.Message));
        // The delay is |12 - (hour + 3) % 24| hours: at 23, (23 + 3) % 24 = 2 and |12 - 2| = 10,
        // so 09:00, plus the 600 s.
        foreach (var n in Scheduled) Near(now.AddHours(Math.Abs(12 - (now.Hour + 3) % 24)).AddSeconds(600), n.FireTime);
        Engine.Pause(false);
        Assert.Empty(Scheduled);

        // At 14:00 none are dropped or moved: all three fire 600 s from now.
        LocalHour(14);
        foreach (var key in new[] { "PUSH_QUEST001", "PUSH_QUEST002", "PUSH_QUEST003" })
            manager.CreateNotification(new NotificationItem("APP_NAME_BASE", key, 600));
        Engine.Pause(true);
        Assert.Equal(3, Scheduled.Count);
        foreach (var n in Scheduled) Near(DateTime.Now.AddSeconds(600), n.FireTime);
    }

    [Fact]
    public void RepeatingDelaysAreMinutesOneShotsAreSecondsAndDueOnesAreDropped()
    {
        LocalHour(14);
        var manager = Manager();
        // A repeating reminder reads 90 as minutes and repeats every 90 minutes even though it was
        // given a weekly interval; a one-shot reads 90 as seconds with no repeat; a delay of -1 is
        // already due and is dropped, leaving two.
        manager.CreateNotification(new NotificationItem("APP_NAME_BASE", "PUSH_RETENTION", 90, IosInterval.Week));
        manager.CreateNotification(new NotificationItem("APP_NAME_BASE", "PUSH_OFFER", 90));
        manager.CreateNotification(new NotificationItem("APP_NAME_BASE", "PUSH_DAILY_REWARD", -1));
        var now = DateTime.Now;
        Engine.Pause(true);
        Assert.Equal(2, Scheduled.Count);
        var retention = Scheduled.Single(n => n.Message == Localization.Get("PUSH_RETENTION"));
        Near(now.AddMinutes(90), retention.FireTime);
        Assert.Equal(TimeSpan.FromMinutes(90), retention.Repeat);
        var offer = Scheduled.Single(n => n.Message == Localization.Get("PUSH_OFFER"));
        Near(now.AddSeconds(90), offer.FireTime);
        Assert.Equal(TimeSpan.Zero, offer.Repeat);
    }

    [Fact]
    public void SoundBehavioursSettingsAndFadesWork()
    {
        Start("Behaviours");
        // One frame lets the scene's start-up sound, AlbumComplete, begin.
        Engine.Frame();
        Assert.True(Sound.AlbumComplete.IsPlaying());
        // Enabling RunLoop plays RunMedium looped and disabling it stops it; the tap button plays
        // Close, and the falling log entering Ground plays TreeFall.
        Player.Find("RunLoop").SetActive(true);
        Assert.True(Sound.RunMedium.IsPlaying() && Sound.RunMedium.IsLoop());
        Player.Find("RunLoop").SetActive(false);
        Assert.False(Sound.RunMedium.IsPlaying());
        PointerInput.Click(Player.Find("TapButton"));
        Assert.True(Sound.Close.IsPlaying());
        Sound.Close.Stop();
        Assert.False(Sound.Close.IsPlaying());
        Player.Run("trigger-enter FallingLog Ground");
        Assert.True(Sound.TreeFall.IsPlaying());

        var settings = new AudioSettings();
        // Turning music off leaves sound on and stores the mute flag in the persistent settings.
        settings.ChangeMusicSettings(false);
        Assert.True(!settings.IsMusicOn() && settings.IsSoundOn() && PersistentAudioSettings.MusicMuted == true);

        var chest = MasterAudio.GrabGroup("ChestOpen");
        var faded = false;
        // The same call alternates: the first fades the group from 0 up to 1 over about a second,
        // the second fades it back to 0, and by then a callback has run.
        VolumeController.Instance.ChangeSoundVolume("ChestOpen", 1f, () => faded = true);
        Assert.Equal(0f, chest.groupMasterVolume);
        Engine.Advance(1.1f);
        Assert.Equal(1f, chest.groupMasterVolume);
        VolumeController.Instance.ChangeSoundVolume("ChestOpen", 1f, () => faded = true);
        Engine.Advance(1.1f);
        Assert.True(faded && chest.groupMasterVolume == 0f);

        var music = Object.FindObjectOfType<MusicController>();
        // The same call alternates here too: first to 0.2, then back to 1.
        VolumeController.Instance.ChandgeMusicVolume(0.2f);
        Engine.Advance(1.1f);
        Assert.Equal(0.2f, music.Volume);
        VolumeController.Instance.ChandgeMusicVolume(0.2f);
        Engine.Advance(1.1f);
        Assert.Equal(1f, music.Volume);

        // The event plays its sound on the given target and stops it again.
        var animationEvent = new SoundAnimationEvent { Sound = Sound.AlbumPage, TargetGameObject = Player.Find("Firefly") };
        animationEvent.Play();
        Assert.True(Sound.AlbumPage.IsPlaying());
        animationEvent.Stop();
        Assert.False(Sound.AlbumPage.IsPlaying());
    }

    static string BuildSounds(string dir)
    {
        Player.Run("build-sounds " + dir);
        return File.ReadAllText(Path.Combine(dir, "Assets/Scripts/Audio/Sound.cs"));
    }

    /// <summary>
    /// Cuts out the enum members from "None=" to the closing brace on one line, turning CRLF breaks
    /// into spaces so the lists compare as text.
    /// </summary>
    static string Body(string file) => file.Substring(file.IndexOf("None=")).Split('}')[0].Replace("\r\n", " ").Trim();

    [Fact]
    public void SoundBuilderRewritesTheShippedEnumUnchangedAndAddsNewGroups()
    {
        Start("Behaviours");
        var dir = TestWorld.TempDir();
        Directory.CreateDirectory(Path.Combine(dir, "Assets/Scripts/Audio"));
        var shipped = File.ReadAllText(Path.Combine(TestWorld.DataPath, "Assets/Scripts/Audio/Sound.cs"));
        // Generating over the shipped file gives it back byte for byte; a new group is appended
        // with the next number, 6, in CRLF lines.
        File.WriteAllText(Path.Combine(dir, "Assets/Scripts/Audio/Sound.cs"), shipped);
        Assert.Equal(shipped, BuildSounds(dir));
        Player.Run("sound-group add Splash");
        Assert.EndsWith("TreeFall=5,\r\nSplash=6\r\n    };\r\n}", BuildSounds(dir));
    }

    [Fact]
    public void SoundBuilderKeepsNumbersDropsGoneGroupsAndNeverReusesNumbers()
    {
        Start("Behaviours");
        var dir = TestWorld.TempDir();
        // From an empty folder the list is None=-1 and then 0 to 5.
        Assert.Equal("None=-1, AlbumComplete=0, AlbumPage=1, ChestOpen=2, Close=3, RunMedium=4, TreeFall=5", Body(BuildSounds(dir)));
        // Removed groups leave their numbers unused, so 2 and 5 stay gaps and the new groups take
        // 6 and 7.
        foreach (var cmd in new[] { "remove TreeFall", "remove ChestOpen", "add Splash", "add Wind" }) Player.Run("sound-group " + cmd);
        Assert.Equal("None=-1, AlbumComplete=0, AlbumPage=1, Close=3, RunMedium=4, Splash=6, Wind=7", Body(BuildSounds(dir)));
        Player.Run("sound-group add TreeFall");
        // A returning name gets a fresh number, 8, not its old 5.
        Assert.EndsWith("Wind=7, TreeFall=8", Body(BuildSounds(dir)));
    }

    [Fact]
    public void SmallBehavioursDoWhatTheirCodeSays()
    {
        Start("Behaviours");
        // The delay button lights the lamp after 2 s, not before.
        PointerInput.Click(Player.Find("DelayButton"));
        Engine.Advance(1.9f);
        Assert.False(Player.Find("Lamp").activeSelf);
        Engine.Advance(0.2f);
        Assert.True(Player.Find("Lamp").activeSelf);

        // The popup hides itself 3 s after it is shown.
        var popup = Player.Find("Popup");
        popup.SetActive(true);
        Engine.Advance(2.9f);
        Assert.True(popup.activeSelf);
        Engine.Advance(0.2f);
        Assert.False(popup.activeSelf);

        // After 7 s the firefly has moved but stays within 10 of its origin on x and y.
        Engine.Advance(7f);
        var firefly = Player.Find("Firefly").transform.localPosition;
        Assert.True(firefly != Vector3.zero && Mathf.Abs(firefly.x) <= 10f && Mathf.Abs(firefly.y) <= 10f);
        // The distortion sets a non-zero global amount within ±3.2 with DISTORTION_ON, and
        // disabling it switches to DISTORTION_OFF.
        var x = Shader.GetGlobalFloat("distortionAmountX");
        Assert.True(x != 0f && x >= -3.2f && x <= 3.2f && Shader.IsKeywordEnabled("DISTORTION_ON"));
        Player.Find("Distortion").SetActive(false);
        Assert.True(Shader.IsKeywordEnabled("DISTORTION_OFF") && !Shader.IsKeywordEnabled("DISTORTION_ON"));

        var tree = Player.Find("Tree").GetComponent<MeshRenderer>();
        // The tree's material keeps the "Bark" name prefix but is not the shared asset itself, so
        // it has its own copy.
        Assert.StartsWith("Bark", tree.sharedMaterial.name);
        Assert.NotEqual("Bark", tree.sharedMaterial.name);

        Player.Run("comic");
        // The comic page is placed under the fader at the origin with unit scale.
        var page = Player.Find("ComicsFader").transform.GetChild(0);
        Assert.True(page.name.StartsWith("ComicPage") && page.localPosition == Vector3.zero && page.localScale == Vector3.one);

        // Dragging moves the scroll content by exactly the drag delta.
        PointerInput.Drag(Player.Find("Scroll"), new Vector2(30f, -10f));
        Assert.Equal(new Vector3(30f, -10f, 0f), Player.Find("Scroll/Content").transform.position);

        // Holding the button scales it to 1.2 after 0.3 s.
        PointerInput.Press(Player.Find("HoldButton"));
        Engine.Advance(0.3f);
        Assert.Equal(Vector3.one * 1.2f, Player.Find("HoldButton").transform.localScale);
        PointerInput.Release(Player.Find("HoldButton"));
    }

    [Fact]
    public void ButtonListenerSendsPressesOnlyWhileOneButtonIsDownUnlessMultiTouch()
    {
        Start("Behaviours");
        // The listener keeps a static count of buttons down, so it is reset to keep a press from
        // an earlier test from counting here.
        ButtonListener.ResetButtonListener();
        var hold = Player.Find("HoldButton").GetComponent<ButtonListener>();
        var multi = Build.Add<ButtonListener>(new GameObject("Multi"), "_isMultiTouch", true);
        int holdDowns = 0, multiDowns = 0, holdUps = 0;
        hold.BtnDown += e => holdDowns++;
        hold.BtnUp += e => holdUps++;
        multi.BtnDown += e => multiDowns++;

        PointerInput.Press(hold.gameObject);
        // A single-touch listener sends a press each frame only while it is the one button down;
        // the multi-touch one sends on every frame regardless.
        Engine.Frame();
        Assert.Equal(1, holdDowns);
        ExecuteEvents.Execute(multi.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
        Engine.Frames(3);
        // With the multi-touch button also down, "hold" stays at 1 over three frames while "multi"
        // counts all three.
        Assert.Equal(1, holdDowns);
        Assert.Equal(3, multiDowns);
        ExecuteEvents.Execute(multi.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
        Engine.Frame();
        // Once the other button is up, "hold" sends again.
        Assert.Equal(2, holdDowns);
        PointerInput.Release(hold.gameObject);
        Engine.Frames(2);
        Assert.Equal(1, holdUps);

        // A release with no press is clamped, so the next single press still counts as the only one.
        ExecuteEvents.Execute(hold.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
        PointerInput.Press(hold.gameObject);
        Engine.Frame();
        // The count is cumulative: two earlier presses plus this one.
        Assert.Equal(3, holdDowns);
        PointerInput.Release(hold.gameObject);
    }
}
