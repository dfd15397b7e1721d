// Stand-in for PathCreation: a PathCreator holds its path's points (local to its transform), and
// path.GetPoint(t, EndOfPathInstruction.Stop) walks along them by distance.
using System.Collections.Generic;
using UnityEngine;

namespace PathCreation
{
    public enum EndOfPathInstruction { Stop }

    public class PathCreator : MonoBehaviour
    {
        /// <summary>Host content: the path's points in the creator's local space.</summary>
        public Vector3[] points = new Vector3[0];

        public VertexPath path => new VertexPath(points, transform);
    }

    public class VertexPath
    {
        readonly List<Vector3> thePoints = new List<Vector3>();
        readonly List<float> theDistances = new List<float>();

        public VertexPath(Vector3[] localPoints, Transform space)
        {
            float total = 0f;
            foreach (var p in localPoints)
            {
                var w = space.TransformPoint(p);
                if (thePoints.Count > 0) total += Vector3.Distance(thePoints[thePoints.Count - 1], w);
                thePoints.Add(w);
                theDistances.Add(total);
            }
        }

        public float length => theDistances.Count > 0 ? theDistances[theDistances.Count - 1] : 0f;

        /// <summary>The point at fraction t (clamped to [0, 1]) of the path's length.</summary>
        public Vector3 GetPoint(float t, EndOfPathInstruction endOfPathInstruction)
        {
            if (thePoints.Count == 0) return Vector3.zero;
            float d = Mathf.Clamp01(t) * length;
            for (int i = 1; i < thePoints.Count; i++)
            {
                if (d > theDistances[i]) continue;
                float span = theDistances[i] - theDistances[i - 1];
                return Vector3.Lerp(thePoints[i - 1], thePoints[i], span > 0f ? (d - theDistances[i - 1]) / span : 0f);
            }
            return thePoints[thePoints.Count - 1];
        }
    }
}
