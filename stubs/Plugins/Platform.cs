// Stand-in for UnityEngine.iOS's DeviceGeneration enum, which src/ names as a list element type.
namespace UnityEngine.iOS
{
    public enum DeviceGeneration { }
}
