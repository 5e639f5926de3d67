// Sound, notifications and the small behaviours as the Unity editor held them: the sound controller prefab of _Start
// (Master Audio with a group for every Sound value, the music and the volume controllers), the "Behaviours" scene with
// the behaviours no game scene holds, and the commands that play them.
using System;
using System.IO;
using System.Linq;
using AndroidNotifications;
using DarkTonic.MasterAudio;
using DRARITEC;
using DRARITEC.Animation;
using DRARITEC.Audio;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.Audio;
using DRARITEC.DormeNo.UI;
using DRARITEC.Notifications;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static DormeNoPlayer.Build;
using AudioSettings = DRARITEC.Audio.AudioSettings;
using Sound = DRARITEC.Audio.Sound;

namespace DormeNoPlayer
{
    /// <summary>
    /// Builds the sound controller for _Start and the Behaviours scene, and adds console commands
    /// for sounds, notifications, volume, shader values and a few behaviours; each command gets its
    /// words after the name as the array a.
    /// </summary>
    public static class SoundScenes
    {
        // What SoundController instantiates: a group per Sound value (RunMedium loops), music and volume control.
        public static GameObject SoundControllerPrefab() => Prefab("MasterAudio", go =>
        {
            // Enum.GetValues walks every Sound member, so a value added to the enum gets its group
            // here with nothing else to edit; with the six shown values that makes six groups,
            // AlbumComplete to TreeFall.
            var ma = go.GetComponent<MasterAudio>();
            // None is skipped so it gets no group; TreeFall and AlbumComplete get 2 as the second
            // argument and the rest 1, and only RunMedium gets true as the third.
            foreach (Sound s in Enum.GetValues(typeof(Sound)))
                if (s != Sound.None) ma.AddGroup(s.ToString(), s == Sound.TreeFall || s == Sound.AlbumComplete ? 2f : 1f, s == Sound.RunMedium);
        }, typeof(MasterAudio), typeof(MusicController), typeof(VolumeController));

        // The _Start scene's sound controller object.
        public static GameObject SoundController() => Add<SoundController>(Go("SoundController"), "_soundControllerPrefab", SoundControllerPrefab()).gameObject;

        /// <summary>
        /// One SoundAnimationEvent is shared by every sound-event call, so any state it keeps
        /// between Enter, Play, Stop and Leave carries from one call to the next; it stays null
        /// until Register has run.
        /// </summary>
        static SoundAnimationEvent _animationEvent;

        /// <summary>
        /// Registers the Behaviours scene and adds the commands; the sound-event command needs the
        /// _animationEvent made here, so it works only after this has run.
        /// </summary>
        public static void Register()
        {
            SceneManager.Register("Behaviours", BuildBehaviours);
            _animationEvent = new SoundAnimationEvent();
            var c = Player.Commands;
            c["notifications"] = a =>
            {
                // The count comes first, then one line per scheduled notification with its fire
                // time and how long until it fires; a repeat is shown only when it is longer than
                // zero.
                Console.WriteLine(NotificationService.Scheduled.Count + " scheduled");
                foreach (var n in NotificationService.Scheduled)
                    Console.WriteLine("  #" + n.Id + " at " + n.FireTime.ToString("yyyy-MM-dd HH:mm:ss") + " (in " + (n.FireTime - DateTime.Now).ToString(@"d\.hh\:mm\:ss") + ")" +
                                      (n.Repeat > TimeSpan.Zero ? " every " + n.Repeat : "") + ": " + n.Title + " | " + n.Message);
            };
            // remind KEY DELAY [repeat]: queues a reminder as the game does; DELAY is seconds, or minutes for a repeating one.
            c["remind"] = a => UnityEngine.Object.FindObjectOfType<NotificationManager>().CreateNotification(a.Length > 2
                ? new NotificationItem("APP_NAME_BASE", a[0], F(a[1]), IosInterval.None)
                : new NotificationItem("APP_NAME_BASE", a[0], F(a[1])));
            // Prints the music volume when a MusicController exists, then the music and sound
            // switches, then each Master Audio group with its volume and what is playing.
            c["sounds"] = a =>
            {
                var music = UnityEngine.Object.FindObjectOfType<MusicController>();
                // The Unity object test is false both for a missing and a destroyed controller, so
                // the volume line is then just left out.
                if (music) Console.WriteLine("music volume " + music.Volume.ToString("0.00"));
                // A new AudioSettings is made for each query, so the command reads the switches
                // without keeping any object between calls.
                var settings = new AudioSettings();
                Console.WriteLine("music " + (settings.IsMusicOn() ? "on" : "off") + ", sound " + (settings.IsSoundOn() ? "on" : "off"));
                // Without a Master Audio instance the group list is skipped, but the music and
                // settings lines above have already printed.
                if (MasterAudio.SafeInstance == null) return;
                // Passing true also lists groups on inactive objects.
                foreach (var g in MasterAudio.SafeInstance.GetComponentsInChildren<MasterAudioGroup>(true))
                {
                    var playing = g.groupVariations.Where(v => v.IsPlaying).ToList();
                    // Each playing variation adds " at NAME" only when it follows a transform, so
                    // two playing variations, one following Firefly, print ", playing at Firefly",
                    // and variations that follow nothing leave just ", playing".
                    Console.WriteLine("  " + g.name + ": volume " + g.groupMasterVolume.ToString("0.00") + (playing.Count == 0 ? "" : ", playing" +
                                      string.Concat(playing.Select(v => v.FollowTransform ? " at " + v.FollowTransform.name : "").ToArray())));
                }
            };
            // sound NAME HOW [ARGS]: Enum.Parse throws for a name that is not a Sound member;
            // "sound TreeFall play 0.5" becomes PlayWithDelay(0.5), and the words after HOW go to
            // PlaySound.
            c["sound"] = a => PlaySound((Sound)Enum.Parse(typeof(Sound), a[0]), a[1], a.Skip(2).ToArray());
            c["audio-settings"] = a =>
            {
                var s = new AudioSettings();
                // Any first word other than "music" changes the sound setting, and any second word
                // other than "on" turns the setting off.
                if (a[0] == "music") s.ChangeMusicSettings(a[1] == "on"); else s.ChangeSoundSetting(a[1] == "on");
                // Both switches are printed after the change, so the result can be checked at
                // once.
                Console.WriteLine("music " + (s.IsMusicOn() ? "on" : "off") + ", sound " + (s.IsSoundOn() ? "on" : "off"));
            };
            // volume music LEVEL | volume sound SOUND SECONDS: each call alternates fading down and back.
            c["volume"] = a =>
            {
                // Any first word other than "music" takes the sound branch, where a[1] is passed
                // as the sound's name and the callback prints once the fade-out ends.
                if (a[0] == "music") VolumeController.Instance.ChandgeMusicVolume(F(a[1]));
                else VolumeController.Instance.ChangeSoundVolume(a[1], F(a[2]), () => Console.WriteLine(a[1] + " faded out"));
            };
            // sound-event SOUND TARGET enter|play|stop|leave [SMOOTH]: an animation state's sound event.
            c["sound-event"] = a =>
            {
                // sound-event TreeFall Log stop 0.5 sets the sound, target, IsSmooth true and
                // Smooth 0.5; without the fifth word IsSmooth is false and Smooth 0.
                _animationEvent.Sound = (Sound)Enum.Parse(typeof(Sound), a[0]);
                _animationEvent.TargetGameObject = Player.Find(a[1]);
                _animationEvent.IsSmooth = a.Length > 3;
                _animationEvent.Smooth = a.Length > 3 ? F(a[3]) : 0f;
                IAnimationEvent e = _animationEvent;
                // Any action word other than enter, play or stop runs Leave.
                if (a[2] == "enter") e.Enter(); else if (a[2] == "play") e.Play(); else if (a[2] == "stop") e.Stop(); else e.Leave();
            };
            // sound-group add|remove NAME: edits Master Audio's groups, as in the editor.
            c["sound-group"] = a =>
            {
                // A group added here gets 1 as the second argument and no loop flag; any first
                // word other than "add" removes the named group by destroying its object at once.
                if (a[0] == "add") MasterAudio.SafeInstance.AddGroup(a[1], 1f);
                else UnityEngine.Object.DestroyImmediate(MasterAudio.GrabGroup(a[1]).gameObject);
            };
            // build-sounds DIR: runs SoundBuilder on Master Audio with DIR as the project folder and prints DIR/Assets/Scripts/Audio/Sound.cs.
            c["build-sounds"] = a =>
            {
                // The current directory is switched to DIR, which CreateDirectory makes when
                // missing, and the relative path read below is resolved from there, so the printed
                // Sound.cs is the one under DIR.
                var old = Environment.CurrentDirectory;
                Environment.CurrentDirectory = Directory.CreateDirectory(a[0]).FullName;
                // The finally block puts the old directory back even when building or reading
                // throws, so later relative paths are not left pointing into DIR.
                try
                {
                    // The builder is added only for this one call and destroyed right after, so
                    // Master Audio's object does not keep it.
                    var builder = MasterAudio.SafeInstance.gameObject.AddComponent<SoundBuilder>();
                    builder.BuildSoundsEnum();
                    UnityEngine.Object.DestroyImmediate(builder);
                    Console.WriteLine(File.ReadAllText("Assets/Scripts/Audio/Sound.cs"));
                }
                finally { Environment.CurrentDirectory = old; }
            };
            // Reads the global distortion values and keyword, as a RandomizeDistortion object in
            // the Behaviours scene may change them.
            c["shader"] = a => Console.WriteLine("distortion x " + Shader.GetGlobalFloat("distortionAmountX").ToString("0.00") + ", y " +
                                                 Shader.GetGlobalFloat("distortionAmountY").ToString("0.00") + ", DISTORTION_ON " + Shader.IsKeywordEnabled("DISTORTION_ON"));
            // activate NAME [on|off]: without a second word, or with "on", the object is
            // activated; any other word deactivates it.
            c["activate"] = a => Player.Find(a[0]).SetActive(a.Length < 2 || a[1] == "on");
            // _comicPage is set only when the Behaviours scene is built, so before that this
            // passes null.
            c["comic"] = a => UnityEngine.Object.FindObjectOfType<ComicsFader>().InstantiateContent(_comicPage);
        }

        /// <summary>
        /// The ComicPage prefab built by BuildBehaviours for the comic command.
        /// </summary>
        static GameObject _comicPage;

        /// <summary>
        /// InvariantCulture makes "0.5" parse with a dot whatever the device's locale; a word that
        /// is not a number throws.
        /// </summary>
        static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// HOW picks the call: play and play-after-stop take an optional delay in seconds, play-at
        /// and stop-at take an object's name, and any other word prints the sound's state.
        /// </summary>
        static void PlaySound(Sound sound, string how, string[] a)
        {
            switch (how)
            {
                case "play": if (a.Length > 0) sound.PlayWithDelay(F(a[0])); else sound.Play(); break;
                case "play-at": sound.Play(Player.Find(a[0]).transform); break;
                case "play-after-stop": if (a.Length > 0) sound.PlayAfterStopWithDelay(F(a[0])); else sound.PlayAfterStop(); break;
                case "stop": sound.Stop(); break;
                case "stop-at": sound.Stop(Player.Find(a[0]).transform); break;
                // Prints for instance "RunMedium playing, loops" or "TreeFall not playing".
                default: Console.WriteLine(sound + (sound.IsPlaying() ? " playing" : " not playing") + (sound.IsLoop() ? ", loops" : "")); break;
            }
        }

        // The behaviours that no game scene holds, with the sound ones' Master Audio when _Start has not made it.
        static void BuildBehaviours()
        {
            // Master Audio is built only when none exists, so loading Behaviours after _Start does
            // not make a second one.
            if (!UnityEngine.Object.FindObjectOfType<MasterAudio>()) SoundController();
            Add<SoundOnStart>(Go("StartJingle"), "_sound", Sound.AlbumComplete);
            // RunLoop is deactivated right after it is built, so it starts inactive and can be
            // switched with the activate command.
            Add<SoundBetweenEnableAndDisable>(Go("RunLoop"), "_sound", Sound.RunMedium).gameObject.SetActive(false);
            // FallingLog and Ground both get a BoxCollider, giving the log's collision something
            // to meet.
            Add<CollisionSound>(Go("FallingLog", null, typeof(BoxCollider)), "_sound", Sound.TreeFall);
            Go("Ground", null, typeof(BoxCollider));
            Add<RandomMoveAround>(Go("Firefly"), "_range", 10f);
            Go("Distortion", null, typeof(RandomizeDistortion));
            var tree = Go("Tree", null, typeof(MeshRenderer));
            // The tree gets its own new Standard material named Bark, set as the shared material.
            tree.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Bark" };
            // The component type is looked up by its full name in the assembly that holds
            // SoundBuilder and added by Type.
            tree.AddComponent(typeof(SoundBuilder).Assembly.GetType("DRARITEC.Unity.SharedMaterialDetacher"));

            var ui = Go("UI", null, typeof(RectTransform), typeof(Canvas));
            var hold = Add<ButtonListener>(Go("HoldButton", ui.transform, typeof(RectTransform), typeof(Image)), "_maxScale", 1.2f);
            // downs counts BtnDown events since the last BtnUp, so three downs then an up print
            // "BtnDown x3, BtnUp" and the count goes back to 0.
            int downs = 0;
            hold.BtnDown += e => downs++;
            hold.BtnUp += e => { Console.WriteLine("HoldButton: BtnDown x" + downs + ", BtnUp"); downs = 0; };
            var tap = Add<TapSound>(Go("TapButton", ui.transform, typeof(RectTransform), typeof(Image), typeof(Button)), "_sound", Sound.Close);
            // The click is wired as a persistent listener to the TapSound's OnClick, as the editor
            // would store it.
            tap.GetComponent<Button>().onClick.AddPersistentListener(tap, "OnClick");
            var lamp = Go("Lamp", ui.transform, typeof(RectTransform), typeof(Image));
            // The lamp starts hidden; onTime sets it active with true, and DelayButton calls that
            // event through CallUnityEventWithDelay with timeDelay 2.
            lamp.SetActive(false);
            var onTime = new UnityEvent();
            onTime.AddPersistentListener(lamp, "SetActive", true);
            var delayed = Add<CallUnityEventWithDelay>(Go("DelayButton", ui.transform, typeof(RectTransform), typeof(Image), typeof(Button)), "clickEvents", onTime, "timeDelay", 2f);
            delayed.GetComponent<Button>().onClick.AddPersistentListener(delayed, "CallUnityEvent");
            // Popup gets a DisableObject with Delay 3 and starts inactive.
            Add<DisableObject>(Go("Popup", ui.transform, typeof(RectTransform), typeof(Image)), "Delay", 3f).gameObject.SetActive(false);
            Go("Frame", Go("ComicsFader", ui.transform, typeof(RectTransform), typeof(ComicsFader)).transform, typeof(RectTransform), typeof(Image));
            // The ComicPage prefab is scaled by 2, and its local position is then set to (50, 50,
            // 0) on the prefab itself, so each page the comic command makes starts from these
            // values.
            _comicPage = Prefab("ComicPage", go => go.transform.localScale = Vector3.one * 2f, typeof(RectTransform), typeof(Image));
            _comicPage.transform.localPosition = new Vector3(50f, 50f, 0f);
            var scroll = Go("Scroll", ui.transform, typeof(RectTransform), typeof(Image));
            // The Scroll's CustomScroll gets the RectTransform of its child Content as content.
            Add<CustomScroll>(scroll, "content", Go("Content", scroll.transform, typeof(RectTransform)).GetComponent<RectTransform>());
        }
    }
}
