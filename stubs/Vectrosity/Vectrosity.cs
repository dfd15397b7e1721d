// Stand-in for Vectrosity: a VectorLine keeps its points (a wireframe has one segment per triangle
// edge), its colour and a RectTransform that tweens move; drawing draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete, Points }
    public enum Joins { Fill, Weld, None }

    public class VectorLine
    {
        static Camera theCamera3D, theCanvasCamera;

        public string name;
        public List<Vector3> points3 = new List<Vector3>();
        public List<Vector2> points2;
        public float lineWidth;
        public LineType lineType;
        public Color color = Color.white;
        public Material material;
        public Texture texture;
        public Transform drawTransform;
        public readonly RectTransform rectTransform;

        public int layer { get => rectTransform.gameObject.layer; set => rectTransform.gameObject.layer = value; }

        public VectorLine(string name, List<Vector3> points, float width, LineType lineType) : this(name, width, lineType)
        {
            points3 = points;
        }

        public VectorLine(string name, List<Vector2> points, float width, LineType lineType, Joins joins) : this(name, width, lineType)
        {
            points2 = points;
        }

        VectorLine(string name, float width, LineType lineType)
        {
            this.name = name; lineWidth = width; this.lineType = lineType;
            rectTransform = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        }

        public static void SetCamera3D(Camera camera) => theCamera3D = camera;
        public static void SetCanvasCamera(Camera camera) => theCanvasCamera = camera;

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
