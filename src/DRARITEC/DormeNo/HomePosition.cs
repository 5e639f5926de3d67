using UnityEngine;

namespace DRARITEC.DormeNo
{
    // A rest point of a location; its NavMeshObstacle is on while an idle character stands here.
    public class HomePosition : MonoBehaviour
    {
    }
}
