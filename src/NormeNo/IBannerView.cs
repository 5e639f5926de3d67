/*
 * Shows or hides a banner texture and reports taps on the banner and on its close button.
 */
using System;
using UnityEngine;

namespace NormeNo {
    public interface IBannerView {
        event Action BannerClicked;
        event Action CloseClicked;
        void Show(Texture2D texture);
        void Hide();
    }
}
