/*
 * Loads a prefab from Resources by name, using a list of resource paths set in the Inspector. The
 * name is matched as a substring against each path, and the first path that contains it is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DRARITEC.Unity.PrefabUtils
{
    public class ResourcesPrefabLocator : MonoBehaviour
    {
        [SerializeField]
        protected List<string> _prefabPaths = new List<string>();

        public List<string> PrefabPaths
        {
            get { return this._prefabPaths; }
        }

        public GameObject GetPrefab(string prefabName)
        {
            // The match is a substring match, so "Enemy" also matches "Enemies/BigEnemy"; when
            // several paths match, the earliest entry in the list wins.
            if (!_prefabPaths.Any(p => p.Contains(prefabName)))
            {
                Debug.LogError(
                    String.Format("Couldn't find prefab with name \"{0}\"! Check ResourcesPrefabLocator config!",
                        prefabName)
                    );
                return null;
            }

            var prefabPath = _prefabPaths.FirstOrDefault(p => p.Contains(prefabName));
            return Resources.Load<GameObject>(prefabPath);
        }
    }
}
