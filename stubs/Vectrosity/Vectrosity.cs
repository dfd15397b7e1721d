// Stand-in for Vectrosity: a VectorLine keeps its points (a wireframe has one segment per triangle
// edge), its colour and a RectTransform that tweens move; drawing draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete }
    public enum Joins { Weld }

    public class VectorLine
    {
        public List<Vector3> points3 = new List<Vector3>();
        public Color color = Color.white;
        public Material material;
        public Texture texture;
        public Transform drawTransform;
        public readonly RectTransform rectTransform;

        public int layer { get => rectTransform.gameObject.layer; set => rectTransform.gameObject.layer = value; }

        public VectorLine(string name, List<Vector3> points, float width, LineType lineType) : this(name)
        {
            points3 = points;
        }

        /// <summary>Drawing draws nothing, so a 2D line's points are not kept.</summary>
        public VectorLine(string name, List<Vector2> points, float width, LineType lineType, Joins joins) : this(name) { }

        VectorLine(string name)
        {
            rectTransform = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        }

        /// <summary>Drawing draws nothing, so the cameras are not kept.</summary>
        public static void SetCamera3D(Camera camera) { }
        public static void SetCanvasCamera(Camera camera) { }

        /// <summary>One segment (two points) per edge of every triangle of the mesh.</summary>
        public void MakeWireframe(Mesh mesh)
        {
            points3.Clear();
            var v = mesh.vertices;
            var t = mesh.triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
                for (int e = 0; e < 3; e++) { points3.Add(v[t[i + e]]); points3.Add(v[t[i + (e + 1) % 3]]); }
        }

        public void SetCanvas(Canvas canvas, bool worldPositionStays) => rectTransform.SetParent(canvas.transform, worldPositionStays);

        public void Draw() { }
        public void Draw3DAuto() { }

        public static void Destroy(ref VectorLine line)
        {
            if (line != null) Object.Destroy(line.rectTransform.gameObject);
            line = null;
        }
    }
}
