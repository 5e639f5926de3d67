// Stand-in for UnityEngine's AndroidJavaObject and AndroidJavaClass (Unity itself can't be had here), answering the
// Java calls src/ makes: java.util.Locale.getDefault() with getCountry()/getLanguage() from AndroidDevice.Locale
// (env DORMENO_LOCALE, e.g. "hi_IN"; default "en_US"), UnityPlayer.currentActivity, and the alert plug-in's
// com.fenbemex.AlertManager.ShowAlertOk, whose dialog is printed and kept until AndroidDevice.PressAlertOk()
// sends OnOkButtonPressed to the GameObject "AndroidAlert", as the plug-in's UnitySendMessage does.
using System;

namespace UnityEngine
{
    public static class AndroidDevice
    {
        public static string Locale;
        public static string[] Alert;
        static AndroidDevice() { Defaults(); Engine.Reset += Defaults; }
        static void Defaults()
        {
            var l = Environment.GetEnvironmentVariable("DORMENO_LOCALE");
            Locale = string.IsNullOrEmpty(l) ? "en_US" : l;
            Alert = null;
        }

        public static bool PressAlertOk()
        {
            if (Alert == null) return false;
            Alert = null;
            var go = GameObject.Find("AndroidAlert");
            if (go != null) go.SendMessage("OnOkButtonPressed", null, SendMessageOptions.DontRequireReceiver);
            return true;
        }

        internal static object Answer(string cls, object self, string member, object[] args)
        {
            var locale = (self as string ?? Locale).Split('_');
            switch (cls + "." + member)
            {
                case "java.util.Locale.getDefault": return new AndroidJavaObject("java.util.Locale", Locale);
                case "java.util.Locale.getLanguage": return locale[0];
                case "java.util.Locale.getCountry": return locale.Length > 1 ? locale[1] : "";
                case "com.unity3d.player.UnityPlayer.currentActivity": return new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
                case "com.fenbemex.AlertManager.ShowAlertOk":
                    Alert = new[] { (string)args[0], (string)args[1], (string)args[2] };
                    Debug.Log("[AndroidAlert] " + Alert[0] + ": " + Alert[1] + " [" + Alert[2] + "]");
                    return null;
            }
            // Unity raises an AndroidJavaException for a missing Java method, but this stub throws
            // a plain Exception carrying the Java error text.
            throw new Exception("java.lang.NoSuchMethodError: no stand-in for " + cls + "." + member);
        }
    }

    public class AndroidJavaObject
    {
        internal readonly string ClassName;
        readonly object _state;
        public AndroidJavaObject(string className, params object[] args)
        {
            ClassName = className;
            // Only the first constructor argument is kept, as the state that Call hands on,
            // whereas Unity passes all of them to the Java constructor.
            _state = args.Length > 0 ? args[0] : null;
        }
        public T Call<T>(string methodName, params object[] args) => (T)AndroidDevice.Answer(ClassName, _state, methodName, args);
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
        public T CallStatic<T>(string methodName, params object[] args) => (T)AndroidDevice.Answer(ClassName, null, methodName, args);
        public void CallStatic(string methodName, params object[] args) => AndroidDevice.Answer(ClassName, null, methodName, args);
        public T GetStatic<T>(string fieldName) => (T)AndroidDevice.Answer(ClassName, null, fieldName, new object[0]);
    }
}
