// Stand-in for the Appodeal ads SDK under the game's AppodealWrapper: a video "shows" until the player closes it.
using System;
using UnityEngine;

public static class AdsSdk
{
    public static bool Initialized { get; private set; }
    public static bool Showing { get; private set; }
    public static event Action VideoClosed;

    static AdsSdk()
    {
        Engine.Reset += () => { Initialized = false; Showing = false; VideoClosed = null; };
    }

    public static void Initialize() { Initialized = true; }

    public static bool ShowVideo()
    {
        if (!Initialized || Showing) return false;
        Showing = true;
        Debug.Log("Ad video shown");
        return true;
    }

    // The player closes the shown video.
    public static void CloseVideo()
    {
        if (!Showing) return;
        Showing = false;
        VideoClosed?.Invoke();
    }
}
