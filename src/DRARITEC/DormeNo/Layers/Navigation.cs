using UnityEngine.AI;

namespace DRARITEC.DormeNo.Layers
{
    // NavMesh areas a character may walk on.
    public static class Navigation
    {
        public const int LayerIndex = NavMesh.AllAreas;
    }
}
