/*
 * Picks a Unity quality level from the device's hardware once it is injected, and loads
 * per-location effect prefabs from an asset bundle. OnInjected reads the core count, graphics API
 * and RAM, then sets level 1 and raises IsLowGraphicsQuality, or sets level 0.
 * GetFxGameObjectByLocation loads the "fx_graphics" bundle from StreamingAssets on first use and
 * keeps it for later calls.
 */
using System.Collections.Generic;
using UnityDI;
using UnityEngine;
using UnityEngine.iOS;
using UnityEngine.Rendering;

namespace DRARITEC.DormeNo
{
    public class QualityManager : IDependent
    {
        public bool IsLowGraphicsQuality
        {
            get;
            private set;
        }

        private int _processorCount;
        private GraphicsDeviceType _graphicsType = GraphicsDeviceType.Null;
        private int _deviceRAM;
        private string[] _qualityNames;
        private const int MinimumNumOfCores = 2;
        private const GraphicsDeviceType NotSuppotedGraphics = GraphicsDeviceType.OpenGLES2;
        /// <summary>
        /// Compared with SystemInfo.systemMemorySize, which Unity reports in megabytes.
        /// </summary>
        private const int RAM = 1500;
        private const int LowGraphicsLevelId = 1;
        private const int NormGraphicsLevelId = 0;

        private const string FxBundleName = "fx_graphics";

        AssetBundle normalGraphics;
        List<DeviceGeneration> _iosDeviceBadGenerations;

        public void OnInjected()
        {
            GetDeviceInfo();
            SetLowGraphicsQuality(_processorCount, _graphicsType, _deviceRAM);
        }

        private void GetDeviceInfo()
        {
            _processorCount = SystemInfo.processorCount;
            _graphicsType = SystemInfo.graphicsDeviceType;
            _deviceRAM = SystemInfo.systemMemorySize;           
        }   

        private void SetLowGraphicsQuality(int processorCount, GraphicsDeviceType graphicsType, int deviceRAM)
        {
            // One weak trait is enough: 4 cores on Vulkan with 1024 MB still counts as low because
            // 1024 <= 1500, and exactly 2 cores is also low.
            if (processorCount <= MinimumNumOfCores || graphicsType == NotSuppotedGraphics || deviceRAM <= RAM)   
            {
                // The ids are indexes into the project's QualitySettings level list.
                QualitySettings.SetQualityLevel(LowGraphicsLevelId);
                IsLowGraphicsQuality = true;
            }
            else
            {
                QualitySettings.SetQualityLevel(NormGraphicsLevelId);
                IsLowGraphicsQuality = false;
            }
        }

        public GameObject GetFxGameObjectByLocation(Locations location)
        {
            // The bundle stays in the field, so the file is read only on the first call.
            if(normalGraphics == null)
            {
                normalGraphics = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/AssetBundles/" + FxBundleName);
            }

            if (location == Locations.LOC_Cave2)
            {
                // Asset names come from the FxLocationNames member names; LOC_Cave2 maps to
                // FX_Cave.
                return normalGraphics.LoadAsset<GameObject>(FxLocationNames.FX_Cave.ToString());
            }
              
            if (location == Locations.LOC_Cliffs)
            {
                return normalGraphics.LoadAsset<GameObject>(FxLocationNames.FX_Cliffs.ToString());
            }

            if (location == Locations.LOC_Forest)
            {
                return normalGraphics.LoadAsset<GameObject>(FxLocationNames.FX_Forest.ToString());
            }
                

            if (location == Locations.LOC_Glade)
            {
                return normalGraphics.LoadAsset<GameObject>(FxLocationNames.FX_Glade.ToString());
            }
              
            if (location == Locations.LOC_Hills)
            {
                return normalGraphics.LoadAsset<GameObject>(FxLocationNames.FX_Hills.ToString());
            }
            
            // Any other location returns null, even though the bundle is already loaded.
            return null;
        }
    }
}
