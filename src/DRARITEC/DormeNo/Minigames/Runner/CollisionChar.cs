using System;
using UnityEngine;

namespace DRARITEC.DormeNo.Minigames.Runner
{
    // The runner character's trigger: tells from the two boxes how it met what it touched.
    public class CollisionChar : MonoBehaviour
    {
        // Standing on a top counts up to this far into it.
        private const float TopTolerance = 0.25f;

        public event Action<CollisionType, Collider> OnCollisionEnter;
        public event Action<Collider> OnCollisionExit;

        private void OnTriggerEnter(Collider other)
        {
            if (OnCollisionEnter != null)
                OnCollisionEnter(GetCollisionType(GetComponent<Collider>().bounds, other.bounds), other);
        }

        private void OnTriggerExit(Collider other)
        {
            if (OnCollisionExit != null)
                OnCollisionExit(other);
        }

        // Bottom: our feet are on its top. Behind: it is behind our middle. A side hit: the boxes overlap
        // less across the lanes (Z) than along the run (X).
        private static CollisionType GetCollisionType(Bounds self, Bounds other)
        {
            var type = new CollisionType();
            if (self.min.y >= other.max.y - TopTolerance)
                type.YType = YCollisionType.Bottom;
            if (other.max.x <= self.center.x)
                type.ZType = ZCollisionType.Behind;
            float overlapX = Mathf.Min(self.max.x, other.max.x) - Mathf.Max(self.min.x, other.min.x);
            float overlapZ = Mathf.Min(self.max.z, other.max.z) - Mathf.Max(self.min.z, other.min.z);
            if (type.YType != YCollisionType.Bottom && type.ZType != ZCollisionType.Behind && overlapZ < overlapX)
                type.XType = other.center.z > self.center.z ? XCollisionType.LeftHit : XCollisionType.RightHit;
            return type;
        }
    }
}
