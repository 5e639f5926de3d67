/*
 * Picks the localization language at startup from the system language and applies a few
 * corrections. Any name not in Localization.knownLanguages falls back to English.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityUi.Localization;

namespace DRARITEC.Config
{
    public class LocalizationInitializer : MonoBehaviour
    {
        public void Awake()
        {
            string language = Application.systemLanguage.ToString();

            print("Current language is " + language);

            // Application.systemLanguage does not support Hindi language.
            if (language == "Unknown" && IsHindi())
            {
                language = "Hindi";
            }

            // Both Chinese system values map to one localization name.
            if (language == "Chinese" || language == "ChineseSimplified")
            {
                language = "Chinese (Simplified)";
            }

            // Force English for non-brazil portuguese.
            if (language == "Portuguese" && !IsBrazil())
            {
                language = "English";
            }

            if (Localization.knownLanguages.Any(l => l == language))
            {
                Localization.language = language;
            }
            else
            {
                Localization.language = "English";
            }
        }

        private bool IsBrazil()
        {
            var cls = new AndroidJavaClass("java.util.Locale");
            var locale = cls.CallStatic<AndroidJavaObject>("getDefault");

            return locale.Call<string>("getCountry") == "BR";
        }

        /// <summary>
        /// Requires both country "IN" and language "hi" from the default Java locale.
        /// </summary>
        private bool IsHindi()
        {
            var cls = new AndroidJavaClass("java.util.Locale");
            var locale = cls.CallStatic<AndroidJavaObject>("getDefault");

            return locale.Call<string>("getCountry") == "IN" &&
                   locale.Call<string>("getLanguage") == "hi";
        }
    }
}
