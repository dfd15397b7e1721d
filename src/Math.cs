using UnityEngine;

namespace CalleRio
{
    /// <summary>
    /// Plane geometry for the puzzle meshes. Inside namespace CalleRio this class is found before
    /// System.Math.
    /// </summary>
    public static class Math
    {
        /// <summary>
        /// Where the infinite lines through p1-p2 and p3-p4 cross; false when they are parallel.
        /// </summary>
        public static bool LineIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, out Vector2 intersection)
        {
            intersection = Vector2.zero;
            Vector2 d1 = p2 - p1;
            Vector2 d2 = p4 - p3;
            float denominator = d1.x * d2.y - d1.y * d2.x;

            if (Mathf.Approximately(denominator, 0f))
            {
                return false;
            }

            float t = ((p3.x - p1.x) * d2.y - (p3.y - p1.y) * d2.x) / denominator;
            intersection = p1 + d1 * t;
            return true;
        }

        /// <summary>
        /// Distance from the point to the infinite line through a and b, measured in the xy plane.
        /// </summary>
        public static float DistancePointToLine(Vector3 point, Vector3 a, Vector3 b)
        {
            Vector2 direction = (Vector2)(b - a);
            Vector2 offset = (Vector2)(point - a);

            if (direction.sqrMagnitude == 0f)
            {
                return offset.magnitude;
            }

            return Mathf.Abs(direction.x * offset.y - direction.y * offset.x) / direction.magnitude;
        }

        /// <summary>
        /// True when the point lies inside or on the edge of the triangle a, b, c given in
        /// clockwise order in the xy plane (the point is right of, or on, every edge).
        /// </summary>
        public static bool IsPointInClockwiseTriangle(Vector3 point, Vector3 a, Vector3 b, Vector3 c)
        {
            return Side(a, b, point) <= 0f && Side(b, c, point) <= 0f && Side(c, a, point) <= 0f;
        }

        // z of the cross product of (to - from) and (point - from): negative on the right.
        static float Side(Vector3 from, Vector3 to, Vector3 point)
        {
            return (to.x - from.x) * (point.y - from.y) - (to.y - from.y) * (point.x - from.x);
        }
    }
}
