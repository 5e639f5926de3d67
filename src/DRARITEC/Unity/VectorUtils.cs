/*
 * Small vector helpers: linear mapping of a scalar onto a Vector3 range (raw or clamped), building
 * a 2D vector from an angle, triangle area from three vertices, and an approximate equality that
 * compares directions only.
 */
using UnityEngine;

namespace DRARITEC.Unity
{
    public static class VectorUtils
    {
        public const float VectorEqualityEpsilon = 0.001f;

        public static Vector3 Linear(float v, float x1, float x2, Vector3 y1, Vector3 y2)
        {
            // Maps v from [x1,x2] onto [y1,y2] without clamping: with x1=0, x2=10 and v=15 the
            // result is y1 + 1.5*(y2-y1), which extrapolates past y2.
            return ((y2 - y1) * (v - x1)) / (x2 - x1) + y1;
        }

        public static Vector3 LinearClamp(float v, float x1, float x2, Vector3 y1, Vector3 y2)
        {
            // The fraction is clamped to 0..1, so with x1=0 and x2=10, v=15 gives exactly y2 and
            // v=-3 gives y1.
            return ((y2 - y1) * (Mathf.Clamp01((v - x1) / (x2 - x1)))) + y1;
        }

        public static Vector2 MakeByAngle(float angle, float magnitude = 1)
        {
            // angle is in radians; for example, angle π/2 with magnitude 2 gives about (0, 2).
            return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * magnitude;
        }

        /// <summary>
        /// Calculates triangle area by its vertices coordinates
        /// </summary>
        public static float TriangleArea(Vector2 pt1, Vector2 pt2, Vector2 pt3)
        {
            float side1 = (pt2 - pt1).magnitude;
            float side2 = (pt3 - pt2).magnitude;
            float side3 = (pt1 - pt3).magnitude;

            // Uses Heron's formula: sides 3, 4 and 5 give a half-perimeter of 6 and an area of
            // sqrt(6*3*2*1) = 6.
            float half_per = (side1 + side2 + side3) / 2;
            float dMul = (half_per * (half_per - side1) * (half_per - side2) * (half_per - side3));

            return Mathf.Sqrt(dMul);
        }

        public static bool Equals(Vector3 v, Vector3 other, float epsilon)
        {
            // Magnitudes are ignored, so (1,0,0) equals (5,0,0). With epsilon 0.001 the dot
            // product of the unit vectors must reach 0.999, which allows about 2.6 degrees between
            // them. A zero vector normalizes to zero and so never counts as equal.
            return Vector3.Dot(v.normalized, other.normalized) >= 1.0f - epsilon;
        }

        public static bool Equals(Vector3 v, Vector3 other)
        {
            return Equals(v, other, VectorEqualityEpsilon);
        }
    }
}
