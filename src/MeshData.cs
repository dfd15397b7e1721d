/*
 * Wraps the shared mesh of a puzzle model and computes per-triangle data from it. Load returns
 * null when the model is missing, so callers must check for null. CalcIncenters fills two parallel
 * lists with one entry per triangle, in index order. The static helpers change or measure any mesh
 * passed to them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalleRio
{
    public class MeshData
    {
        Mesh theMesh;

        public Mesh Mesh { get { return theMesh; } }

        public List<Vector3> Incenters;
        public List<float> Radiuses;

        public static MeshData Load(PuzzleProperties props)
        {
            MeshData data = new MeshData();
            data.LoadMesh(props);

            if (data.theMesh != null)
            {
                return data;
            }

            return null;
        }

        void LoadMesh(PuzzleProperties props)
        {
            // With no model, theMesh stays null and Load returns null.
            if (props.Model == null)
                return;

            theMesh = props.Model.GetComponent<MeshFilter>().sharedMesh;
        }

        /// <summary>
        /// a, b and c are the side lengths opposite p0, p1 and p2, and the incenter is their
        /// weighted average of the vertices. For p0 (0,0), p1 (3,0) and p2 (0,4), a=5, b=4 and c=3,
        /// which gives an incenter of (1,1) and a radius of 1. A degenerate triangle with zero
        /// perimeter divides by zero.
        /// </summary>
        public void CalcIncenters()
        {
            Incenters = new List<Vector3>();
            Radiuses = new List<float>();

            for (int i = 0; i < theMesh.triangles.Length; i += 3)
            {
                var vertIndex0 = theMesh.triangles[i];
                var vertIndex1 = theMesh.triangles[i + 1];
                var vertIndex2 = theMesh.triangles[i + 2];

                var p0 = theMesh.vertices[vertIndex0];
                var p1 = theMesh.vertices[vertIndex1];
                var p2 = theMesh.vertices[vertIndex2];

                var a = (p2 - p1).magnitude;
                var b = (p2 - p0).magnitude;
                var c = (p1 - p0).magnitude;
                var vertexSum = a + b + c;

                var incenter = new Vector3((a * p0.x + b * p1.x + c * p2.x) / vertexSum, (a * p0.y + b * p1.y + c * p2.y) / vertexSum, 0);
                Incenters.Add(incenter);

                // The inradius equals the distance from the incenter to any side; the side p0–p1
                // is used.
                var radius = Math.DistancePointToLine(incenter, p0, p1);
                Radiuses.Add(radius);
            }
        }

        /// <summary>
        /// Moves every vertex so the bounds center becomes the origin, changing the mesh in place.
        /// It returns the bounds from before the shift, so callers can still read the old center.
        /// </summary>
        public static Bounds ResetOrigin(Mesh mesh)
        {
            var bounds = mesh.bounds;

            var vertices = mesh.vertices;

            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] -= bounds.center;
            }

            mesh.vertices = vertices;
            mesh.RecalculateBounds();

            return bounds;
        }

        public static void SetMeshColor(Mesh mesh, Color vertexColor)
        {
            Color[] colors = new Color[mesh.vertexCount];

            for (int i = 0; i < mesh.vertexCount; i++)
            {
                colors[i] = vertexColor;
            }

            mesh.colors = colors;
        }

        /// <summary>
        /// Returns a square whose side is the smallest width or height of any single triangle, at
        /// the origin. A mesh with no triangles gives float.MaxValue sides.
        /// </summary>
        public static Rect GetSmallestTriangleRect(Mesh mesh)
        {
            float smallestNum = float.MaxValue;

            for (int i = 0; i < mesh.triangles.Length; i += 3)
            {
                var vertIndex0 = mesh.triangles[i];
                var vertIndex1 = mesh.triangles[i + 1];
                var vertIndex2 = mesh.triangles[i + 2];

                var p0 = mesh.vertices[vertIndex0];
                var p1 = mesh.vertices[vertIndex1];
                var p2 = mesh.vertices[vertIndex2];

                float width = Mathf.Max(p0.x, p1.x, p2.x) - Mathf.Min(p0.x, p1.x, p2.x);
                float height = Mathf.Max(p0.y, p1.y, p2.y) - Mathf.Min(p0.y, p1.y, p2.y);

                if (width < smallestNum || height < smallestNum)
                {
                    smallestNum = Mathf.Min(width, height);
                }
            }

            return new Rect(0, 0, smallestNum, smallestNum);
        }
    }
}
