// Stand-ins for namespaces src/ imports without using a type from them (Spine runtime, Unity Ads, Director).
namespace Spine.Unity { internal class Placeholder { } }
namespace UnityEngine.Advertisements { internal class Placeholder { } }
namespace UnityEngine.Experimental.Director { internal class Placeholder { } }
