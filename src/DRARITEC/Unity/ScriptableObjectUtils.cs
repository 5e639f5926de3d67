using UnityEngine;

namespace DRARITEC.Unity
{
    public static class ScriptableObjectUtils
    {
        /// <summary>
        /// Intended to load an instance of a ScriptableObject class stored as an asset at the given path; currently not supported
        /// </summary>
        /// <typeparam name="T">ScriptableObject class type (e.g. my class inherits from ScriptableObject)</typeparam>
        /// <param name="assetPath">Path to the asset relative to Unity project root (e.g. 'Assets/Resources/MyAsset.asset')</param>
        /// <returns>Always null</returns>
        public static T LoadFromAsset<T>(string assetPath) where T : ScriptableObject
        {
            return default(T);
        }

        /// <summary>
        /// Loads an instance of a ScriptableObject class stored as an asset in Resources at the given path
        /// </summary>
        /// <typeparam name="T">ScriptableObject class type (e.g. my class inherits from ScriptableObject)</typeparam>
        /// <param name="resourcePath">Path to the asset relative to Resources folder location in the Unity project without extensions (e.g. 'My/MyAsset' for 'Assets/Resources/My/MyAsset.asset')</param>
        /// <returns>An instance of the ScriptableObject class, that's marked as HideAndDontSave</returns>
        public static T LoadFromResource<T>(string resourcePath) where T : ScriptableObject
        {
            T result = Resources.Load<T>(resourcePath);
            // HideAndDontSave keeps the loaded object out of the hierarchy and scene saves and
            // stops it from being unloaded with the scene.
            result.hideFlags = HideFlags.HideAndDontSave;

            return result;
        }
    }
}
