// Stand-in for UnityEngine.Mesh: one sub-mesh of vertex positions, triangle indices, vertex colours and
// UV channels. The array properties hand out copies and take copies; unset colours/UVs read as empty
// arrays; colors and colors32 are two views of the same vertex colours. Setting triangles (and
// SetTriangles with calculateBounds, RecalculateBounds, and the first vertices on an empty mesh)
// recalculates bounds from all vertices. Resizing the vertex array resizes colours and UVs with it.
// Bad input is refused with an error log, as Unity refuses it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a single sub-mesh and none of Unity's normals, tangents or other vertex data; the
    /// colour, UV and triangle arrays are each checked against the current vertex count, so a mesh
    /// must get its vertices before them.
    /// </summary>
    public class Mesh : Object
    {
        const int kUVChannels = 8;

        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];
        Color[] m_Colors = new Color[0];
        Vector2[][] m_UVs = NewUVs();
        Bounds m_Bounds;

        public Mesh() { }

        static Vector2[][] NewUVs()
        {
            var uvs = new Vector2[kUVChannels][];
            for (int i = 0; i < kUVChannels; i++) uvs[i] = new Vector2[0];
            return uvs;
        }

        public int vertexCount => m_Vertices.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                Vector3[] v = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                bool hadNone = m_Vertices.Length == 0;
                if (v.Length != m_Vertices.Length)
                {
                    if (m_Colors.Length > 0) Array.Resize(ref m_Colors, v.Length);
                    for (int i = 0; i < kUVChannels; i++)
                        if (m_UVs[i].Length > 0) Array.Resize(ref m_UVs[i], v.Length);
                }
                m_Vertices = v;
                if (hadNone) RecalculateBounds();
            }
        }

        public int[] triangles
        {
            get => (int[])m_Triangles.Clone();
            set
            {
                if (SetTrianglesChecked(value)) RecalculateBounds();
            }
        }

        public Color[] colors
        {
            get => (Color[])m_Colors.Clone();
            set
            {
                if (value == null || value.Length == 0) { m_Colors = new Color[0]; return; }
                if (!SizeOk(value.Length, "colors")) return;
                m_Colors = (Color[])value.Clone();
            }
        }

        public Color32[] colors32
        {
            get
            {
                var result = new Color32[m_Colors.Length];
                for (int i = 0; i < result.Length; i++) result[i] = m_Colors[i];
                return result;
            }
            set
            {
                if (value == null || value.Length == 0) { m_Colors = new Color[0]; return; }
                if (!SizeOk(value.Length, "colors32")) return;
                var c = new Color[value.Length];
                for (int i = 0; i < c.Length; i++) c[i] = value[i];
                m_Colors = c;
            }
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_UVs[0].Clone();
            set => SetUVArray(0, value, "uv");
        }

        public Bounds bounds
        {
            get => m_Bounds;
            set => m_Bounds = value;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                min = Vector3.Min(min, m_Vertices[i]);
                max = Vector3.Max(max, m_Vertices[i]);
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            m_Bounds = b;
        }

        /// <summary>This stand-in keeps one sub-mesh: submesh must be 0.</summary>
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            if (submesh != 0)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            if (SetTrianglesChecked(triangles) && calculateBounds) RecalculateBounds();
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();


        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel < 0 || channel >= kUVChannels)
            {
                Debug.LogError("The uv index is invalid. Must be in the range 0 to 7.");
                return;
            }
            SetUVArray(channel, uvs?.ToArray(), "uv");
        }

        void SetUVArray(int channel, Vector2[] value, string what)
        {
            if (value == null || value.Length == 0) { m_UVs[channel] = new Vector2[0]; return; }
            if (!SizeOk(value.Length, what)) return;
            m_UVs[channel] = (Vector2[])value.Clone();
        }

        bool SizeOk(int length, string what)
        {
            if (length == m_Vertices.Length) return true;
            Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
            return false;
        }

        bool SetTrianglesChecked(int[] value)
        {
            int[] t = value != null ? (int[])value.Clone() : new int[0];
            if (t.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int index in t)
            {
                if (index < 0 || index >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: "
                        + t.Length + ", VertexCount: " + m_Vertices.Length);
                    return false;
                }
            }
            m_Triangles = t;
            return true;
        }
    }
}
