// Stand-in for the ZPlayerPrefs secure-prefs plug-in: kept in UnityEngine.PlayerPrefs (no encryption here).
using UnityEngine;

public static class ZPlayerPrefs
{
    public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); }
    public static float GetFloat(string key, float defaultValue = 0f) => PlayerPrefs.GetFloat(key, defaultValue);
    public static bool HasKey(string key) => PlayerPrefs.HasKey(key);
}
