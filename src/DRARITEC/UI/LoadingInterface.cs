/*
 * On Awake, loads a logo video into the injected full-screen player. It picks the ru file for a
 * Russian system language and the eng file for any other.
 */
using UnityEngine;
using UnityDI;

namespace DRARITEC.UI
{
    public class LoadingInterface : Interface
    {
        [Dependency]
        public MediaPlayerFullScreenCtrl mediaPlayerFullScreen { get; set; }

        public override void Awake()
        {
            base.Awake();

            MediaPlayerCtrl mediaPlayerCtrl = mediaPlayerFullScreen.m_objVideo.GetComponent<MediaPlayerCtrl>();
            string movieName = "i-moolt_logo_" + (Application.systemLanguage.ToString() == "Russian" ? "ru" : "eng") + ".mp4";

            mediaPlayerCtrl.Load(movieName);
        }
    }
}
