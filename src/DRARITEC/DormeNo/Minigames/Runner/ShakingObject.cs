/*
 * Each LateUpdate first removes last frame's random offset and then, while shake time remains,
 * adds a new one scaled by the time left, so the object ends back at its rest position.
 */
using UnityEngine;

namespace DRARITEC.DormeNo.Minigames.Runner
{
    // Shakes its object (the camera) about where it stands, dying down over the shake time.
    public class ShakingObject : MonoBehaviour
    {
        [SerializeField] private float _time = 0.4f;

        private Vector3 _amplitude;
        private Vector3 _offset;
        private float _left;

        public void ShakeCamera(float x, float y, float z)
        {
            _amplitude = new Vector3(x, y, z);
            _left = _time;
        }

        private void LateUpdate()
        {
            transform.localPosition -= _offset;
            _offset = Vector3.zero;
            if (_left <= 0)
                return;
            _left -= Time.deltaTime;
            // Example: with _time 0.4 and 0.1 s left, k is 0.25, so each axis moves at most a
            // quarter of its amplitude.
            var k = Mathf.Max(_left, 0) / _time;
            _offset = new Vector3(Random.Range(-1f, 1f) * _amplitude.x, Random.Range(-1f, 1f) * _amplitude.y, Random.Range(-1f, 1f) * _amplitude.z) * k;
            transform.localPosition += _offset;
        }
    }
}
