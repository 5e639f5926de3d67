/*
 * Fills three UI texts once at Start with the device's memory size in megabytes, its graphics API,
 * and its processor core count.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeviceSystemInfo : MonoBehaviour
{
    [SerializeField]
    private Text Ram;
    [SerializeField]
    private Text GraphicsApi;
    [SerializeField]
    private Text Cores;

    private void Start()
    {
        Ram.text = SystemInfo.systemMemorySize.ToString() + " Mb";
        GraphicsApi.text = SystemInfo.graphicsDeviceType.ToString();
        Cores.text = SystemInfo.processorCount.ToString() + " cores";
    }
}
