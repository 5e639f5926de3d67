// Stand-in for the UniAndroidPermission plug-in: the answer comes from a setting, or from the player answering a pending request.
using System;
using UnityEngine;

public enum AndroidPermission { READ_EXTERNAL_STORAGE }

public class UniAndroidPermission : MonoBehaviour
{
    public static bool Granted = GrantedSetting;
    static bool GrantedSetting => Environment.GetEnvironmentVariable("DORMENO_PERMISSION") != "denied";
    static bool neverAsk;
    static Action permit;
    static Action<bool> deny;

    static UniAndroidPermission()
    {
        Engine.Reset += () => { Granted = GrantedSetting; neverAsk = false; permit = null; deny = null; };
    }

    public static bool IsPermitted(AndroidPermission permission) => Granted;

    public static void RequestPremission(AndroidPermission permission, Action onAllow = null, Action<bool> onDeny = null)
    {
        if (Granted) { onAllow?.Invoke(); return; }
        if (neverAsk) { onDeny?.Invoke(true); return; }
        permit = onAllow;
        deny = onDeny;
        Debug.Log("Permission requested: " + permission);
    }

    // The player's answer to the pending request; always = "don't ask again".
    public static void Answer(bool allow, bool always = false)
    {
        Action p = permit;
        Action<bool> d = deny;
        permit = null;
        deny = null;
        if (allow) { Granted = true; p?.Invoke(); }
        else { neverAsk = always; d?.Invoke(always); }
    }
}
