/*
 * Loads a puzzle's mesh data and saved progress, shows a progress mesh where only completed
 * triangles are visible, and places a number label over each remaining triangle. Load builds the
 * MeshData, computes incenters, builds a ProgressData from the save, reorders the remaining
 * triangles for the drawer, and sets the piece count and gem reward. AddProgressTriangle completes
 * one triangle, saves, and drops its label, while OnFOVChange, called through a parent Viewport,
 * fades labels by their on-screen size. Awake has to run before Load, and Load has to succeed
 * before the instance properties are used. The static helpers build meshes: a single triangle,
 * tiled texture coordinates, and an inset border band for every triangle.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;

namespace CalleRio
{
    public class PuzzleData : MonoBehaviour, IViewport
    {
        /// <summary>
        /// Divides the label's on-screen height, as a percent of screen height, so a label reaches
        /// full alpha once it spans 1.15% of the screen.
        /// </summary>
        private static readonly float LABEL_FADE_RATIO = 1.15f;
        private PuzzleProperties theProperties;
        private MeshData theMeshData;
        private ProgressData theProgressData;
        private MeshFilter theProgressMeshFilter;
        /// <summary>
        /// Keyed by triangle index and holding only labels of remaining triangles; an entry is
        /// destroyed and removed when its triangle is completed.
        /// </summary>
        private Dictionary<int, GameObject> theLabels;
        public GameObject Progress;
        public GameObject Label;
        public Mesh TargetMesh { get { return theMeshData.Mesh; } }
        public MeshData GetMeshData { get { return theMeshData; } }
        public bool IsCompleted { get { return theProgressData.IsCompleted; } }
        public string GameId { get { return theProperties.GameId; } }
        public int TotalPieces { get; private set; }
        public float PercentageCompleted { get
            {
                // Both counts are in triangles, so 30 completed out of 120 gives 25.
                return (float)theProgressData.CompletedTriangles.Count / (float)TotalPieces * 100f; ;
            } }
        public int GemRewardAmount { get; private set; }
        public bool IsWorldAsset { get { return theProperties.IsWorldAsset(); } }
        public PuzzleProperties Properties { get { return theProperties; } }

        /// <summary>
        /// Caches the filter and creates the label map that Load later fills, so this has to happen
        /// before any Load call.
        /// </summary>
        void Awake()
        {
            theLabels = new Dictionary<int, GameObject>();
            theProgressMeshFilter = Progress.GetComponent<MeshFilter>();
        }

        public bool Load(PuzzleProperties props)
        {
            // Generates the mesh data around the triangle board. The board and these vertices are the center.
            theMeshData = MeshData.Load(props);
            // On failure the properties are cleared and false is returned, leaving the progress
            // data and labels untouched.
            if (theMeshData == null)
            {
                theProperties = null;
                return false;
            }

            theProperties = props;
            // The game was loaded. Create it's triangles.
            theMeshData.CalcIncenters();
            // Calculate the remaining triangles and any completed triangles. Those are cleared from the main mesh.
            theProgressData = new ProgressData(props.GameId, theMeshData.Mesh);
            // Apply the progress mesh to our puzzle target.
            theProgressMeshFilter.mesh = theProgressData.ProgressMesh;

            // Labels are made before the reorder below, each keyed by triangle index and showing
            // index plus one, so triangle 0 reads "1".
            if (PlaySettings.LabelStyle != CalleRio.PlaySettings.LabelDisplayStyle.Hidden)
            {
                foreach (var triangle in theProgressData.RemainingTriangles)
                {
                    var pos = theMeshData.Incenters[triangle];
                    var radius = theMeshData.Radiuses[triangle];
                    var o = Instantiate(Label, transform);
                    o.transform.localPosition = pos;
                    o.transform.localScale = new Vector3(radius, radius, radius);
                    o.GetComponent<TextMeshPro>().SetText((triangle + 1).ToString());
                    this.theLabels.Add(triangle, o);
                }
            }

            // Reorders the shared RemainingTriangles list in place; this order is what
            // GetTriangleIndexByOffset hands out, while labels stay keyed by index and are
            // unaffected.
            if (PlaySettings.DrawerFill == PlaySettings.DrawerFillStyle.Shuffled)
            {
                theProgressData.RemainingTriangles.Shuffle();
            }
            else
            {
                theProgressData.RemainingTriangles.Sort();
            }

            // The index array holds three entries per triangle, so 360 indices give 120 pieces.
            TotalPieces = theMeshData.Mesh.triangles.Length / 3;

            // Tier bounds are inclusive: 50 pieces give 5 gems, 51 give 7, 120 give 10, and
            // anything over 250 gives 20.
            if (TotalPieces <= 50)
            {
              GemRewardAmount = 5;
            }
            else if (TotalPieces <= 100)
            {
              GemRewardAmount = 7;
            }
            else if (TotalPieces <= 150)
            {
              GemRewardAmount = 10;
            }
            else if (TotalPieces <= 200)
            {
              GemRewardAmount = 13;
            }
            else if (TotalPieces <= 250)
            {
              GemRewardAmount = 15;
            }
            else
            {
              GemRewardAmount = 20;
            }

            var go = this.transform.parent.gameObject;
            if (go != null)
            {
              var vp = go.GetComponent<Viewport>();

              if (vp != null)
              {
                // Registers for viewport callbacks, then hands an initial OnFOVChange call with no
                // FOV bounds to EndOfFrame so labels start with an alpha.
                vp.ViewportDelegates.Add(this);
                this.EndOfFrame(() =>
                {
                  OnFOVChange(vp.Camera);
                });
              }
            }

            return true;
        }

        // Fade the labels relative to their distance away from the camera.
        public void OnFOVChange(Camera camera, float lowestFOV = 0f, float highestFOV = 0f)
        {
          // With any other label style the label colors are left as they are.
          if (PlaySettings.LabelStyle == PlaySettings.LabelDisplayStyle.FadeOnZoom)
          {
            foreach (var go in theLabels.Values)
            {
              var bounds = go.GetComponent<Renderer>().bounds;
              var text = (Graphic)go.GetComponent<TextMeshPro>();
              // Projects the label bounds to screen, takes their height as a percent of screen
              // height and divides by 1.15, capping at 1; a label 23 px tall on a 1000 px screen
              // gives 2 and is capped to 1, while 5.75 px gives 0.5.
              var screenspaceMetric = Mathf.Min(((camera.WorldToScreenPoint(bounds.max).y - camera.WorldToScreenPoint(bounds.min).y) / Screen.height) * 100f / LABEL_FADE_RATIO, 1f);

              // Beyond highestFOV each degree removes a third of alpha: FOV 66 with highest 60
              // subtracts 2.
              if (highestFOV > 0f)
              {
                var delta = camera.fieldOfView - highestFOV;

                if (delta > 0f)
                {
                  screenspaceMetric -= delta / 3f;
                }
              }

              var c = text.color;
              c.a = screenspaceMetric;
              text.color = c;
            }
          }
        }

        public int GetTriangleIndexByOffset(int offset)
        {
            // With three remaining triangles, offsets 0 to 2 return indices and offset 3 returns
            // -1.
            if (theProgressData.RemainingTriangles.Count <= offset)
            {
                // Check against this. Returning null causes bad behavior.
                return -1;
            }

            return theProgressData.RemainingTriangles[offset];
        }

        /// <summary>
        /// Gets a triangle Mesh by the given index.
        /// </summary>
        /// <param name="mesh">Mesh.</param>
        /// <param name="index">Index.</param>
        /// <param name="resetOrigin">If set to <c>true</c> reset origin.</param>
        public static Mesh GetTriangleByIndex(Mesh mesh, int index, bool resetOrigin = false)
        {
            // Triangle 5 starts at index entry 15; indices past the end, or negative, return null.
            var vertexIndex = index * 3;
            if (vertexIndex < 0 || vertexIndex >= mesh.triangles.Length)
            {
                return null;
            }

            var ret = new Mesh();
            var triangles = new int[] { 0, 1, 2 };
            var verts = new Vector3[3];
            // Colors are copied only when the source mesh has them, otherwise the new mesh gets an
            // empty color array.
            var colors = new Color[mesh.colors.Length > 0 ? 3 : 0];
            var uv = new Vector2[verts.Length];

            for (int i = 0; i < 3; i++)
            {
                var vertTriangleIndex = mesh.triangles[vertexIndex + i];
                verts[i] = mesh.vertices[vertTriangleIndex];
                if (mesh.colors.Length > 0)
                {
                    colors[i] = mesh.colors[vertTriangleIndex];
                }
            }

            ret.vertices = verts;
            ret.triangles = triangles;
            ret.colors = colors;

            if (resetOrigin)
            {
                // Shifts the three vertices so the triangle's bounds center sits at the origin.
                var triBounds = ret.bounds;
                for (int i = 0; i < 3; i++)
                {
                    verts[i] -= triBounds.center;
                }

                ret.vertices = verts;
            }

            // Bounds are refreshed here so the UV pass below sees the final, possibly shifted,
            // vertices.
            ret.RecalculateBounds();

            // UVs map the triangle's bounding box to the unit square: the min corner gets (0,0)
            // and the max corner (1,1).
            for (int i = 0; i < verts.Length; i++)
            {
                uv[i] = new Vector2(
                    (verts[i].x - ret.bounds.min.x) / ret.bounds.size.x,
                    (verts[i].y - ret.bounds.min.y) / ret.bounds.size.y);
            }
            ret.uv = uv;

            return ret;
        }

        public Color[] GetTriangleColorsByIndex(int index)
        {
            // Reads colors at vertex positions index*3 to index*3+2 directly, not through the
            // triangle index array, so it matches the triangle only when each triangle owns three
            // consecutive vertices.
            var vertexIndex = index * 3;
            return new Color[]{
                this.TargetMesh.colors[vertexIndex],
                this.TargetMesh.colors[vertexIndex + 1],
                this.TargetMesh.colors[vertexIndex + 2] };
        }

        /// <summary>
        /// Called to add a triangle to the the current completed triangles mesh.
        /// Meant mainly for quick solving.
        /// </summary>
        public void AddProgressTriangle(int triangleIndex)
        {
            // Add returns false for an already completed triangle, so a repeat call neither saves
            // again nor touches labels.
            if (this.theProgressData.Add(triangleIndex))
            {
                this.theProgressData.Save();

                // Remove the label from the triangle.
                GameObject labelTextMesh;
                if (theLabels.TryGetValue(triangleIndex, out labelTextMesh))
                {
                    Destroy(labelTextMesh);
                    theLabels.Remove(triangleIndex);
                }
            }
        }

        /// <summary>
        /// Called when the player presses the reset progress button on the save progress.
        /// Deletes the save data, restores all the triangles.
        /// </summary>
        public void Reset()
        {
            // Only the stored save key is deleted; the loaded mesh, lists and labels stay as they
            // are until the puzzle is loaded again.
            this.theProgressData.Reset();
        }

        /// <summary>
        /// Sets the texture coordinates on the final mesh.
        /// </summary>
        /// <param name="mesh">Mesh.</param>
        public static void SetTextureCoordinates(Mesh mesh)
        {
            var uvs = new List<Vector2>();
            var bounds = mesh.bounds;
            // A quarter of the mesh's size is the tile length, and both axes divide by its height
            // so tiles stay square: for a mesh 8 high, a vertex at (3,4) gets UV (1.5,2).
            bounds.size /= 4f;
            for (int i = 0; i < mesh.vertices.Length; i++)
            {
                var pos = mesh.vertices[i];
                uvs.Add(new Vector2(pos.x / bounds.size.y, pos.y / bounds.size.y));
            }

            mesh.SetUVs(0, uvs);
        }

        /// <summary>
        /// Detail the edge of the given mesh.
        /// </summary>
        public static Mesh DetailEdgedMesh(Mesh input, float insetUnits)
        {
            // For each input triangle, offsets every edge along its perpendicular by insetUnits,
            // intersects neighbouring offset edges to find an inner triangle, and emits the band
            // between the outer and inner triangles as 8 vertices and 6 triangles; which side the
            // offset falls on depends on the winding.
            var output = new Mesh();
            var vertices = new List<Vector3>();
            var indices = new List<int>();
            var uvs = new List<Vector2>();

            var indexCount = 0;

            var normal1 = Vector2.zero;
            var normal2 = Vector2.zero;
            var normal3 = Vector2.zero;

            var newVert1 = Vector2.zero;
            var newVert2 = Vector2.zero;
            var newVert3 = Vector2.zero;
            var newVert4 = Vector2.zero;
            var newVert5 = Vector2.zero;
            var newVert6 = Vector2.zero;
            var newVert7 = Vector2.zero;
            var newVert8 = Vector2.zero;

            // long triangle area
            var longTriUVs = new Vector2[]
            {
                new Vector2(0f, 0f),
                new Vector2(0f, .93f),
                new Vector2(.2f, 0f),
                new Vector2(.2f, .93f),
                new Vector2(.4f, 0f),
                new Vector2(.4f, .93f),
                new Vector2(.6f, 0f),
                new Vector2(.6f, .93f),
                new Vector2(.8f, 0f),
                new Vector2(.8f, .93f),
                new Vector2(1f, 0f),
                new Vector2(1f, .93f)
            };
            var inset = new Vector2(insetUnits, insetUnits);

            var indiceArrayCount = input.triangles.Length;

            for (int i = 0; i < indiceArrayCount; i += 3)
            {
                var vert1 = input.vertices[input.triangles[i]];
                var vert2 = input.vertices[input.triangles[i + 1]];
                var vert3 = input.vertices[input.triangles[i + 2]];

                // Each normal is its edge (dx,dy) turned to (dy,-dx), a quarter turn clockwise.
                normal1.x = vert2.y - vert1.y;
                normal1.y = vert1.x - vert2.x;

                normal2.x = vert3.y - vert2.y;
                normal2.y = vert2.x - vert3.x;

                normal3.x = vert1.y - vert3.y;
                normal3.y = vert3.x - vert1.x;

                normal1.Normalize();
                normal2.Normalize();
                normal3.Normalize();

                normal1.Scale(inset);

                normal2.Scale(inset);

                normal3.Scale(inset);

                newVert1.x = vert1.x + normal1.x;
                newVert1.y = vert1.y + normal1.y;

                newVert2.x = vert2.x + normal1.x;
                newVert2.y = vert2.y + normal1.y;

                newVert3.x = vert2.x + normal2.x;
                newVert3.y = vert2.y + normal2.y;

                newVert4.x = vert3.x + normal2.x;
                newVert4.y = vert3.y + normal2.y;

                newVert5.x = vert3.x + normal3.x;
                newVert5.y = vert3.y + normal3.y;

                newVert6.x = vert1.x + normal3.x;
                newVert6.y = vert1.y + normal3.y;

                var insetVert1 = Vector2.zero;
                var insetVert2 = Vector2.zero;
                var insetVert3 = Vector2.zero;

                // insetVert1 lies near vert1 (edges 1 and 3), insetVert2 near vert2 (edges 1 and
                // 2), insetVert3 near vert3 (edges 2 and 3); a triangle whose offset lines do not
                // all intersect adds nothing to the output.
                if (Math.LineIntersection(newVert1, newVert2, newVert5, newVert6, out insetVert1) &&
                    Math.LineIntersection(newVert1, newVert2, newVert3, newVert4, out insetVert2) &&
                    Math.LineIntersection(newVert3, newVert4, newVert5, newVert6, out insetVert3))
                {

                    // vert1 and insetVert1 are added a second time as vertices 6 and 7 so the
                    // closing strip along edge 3 can take UVs further along the texture than
                    // vertices 0 and 3 have.
                    newVert7 = (Vector2)vert1;
                    newVert8 = insetVert1;

                    vertices.Add(vert1);                 // 0
                    vertices.Add(vert2);                 // 1
                    vertices.Add(vert3);                 // 2
                    vertices.Add(insetVert1);           // 3
                    vertices.Add(insetVert2);           // 4
                    vertices.Add(insetVert3);           // 5
                    vertices.Add(newVert7);  // 6
                    vertices.Add(newVert8);  // 7

                    // Edge 1 strip is (0,1,3),(3,1,4), edge 2 strip is (1,2,5),(1,5,4), and edge 3
                    // strip is (2,6,5),(5,6,7).
                    indices.Add(indexCount);
                    indices.Add(indexCount + 1);
                    indices.Add(indexCount + 3);

                    indices.Add(indexCount + 3);
                    indices.Add(indexCount + 1);
                    indices.Add(indexCount + 4);

                    indices.Add(indexCount + 1);
                    indices.Add(indexCount + 2);
                    indices.Add(indexCount + 5);

                    indices.Add(indexCount + 1);
                    indices.Add(indexCount + 5);
                    indices.Add(indexCount + 4);

                    indices.Add(indexCount + 2);
                    indices.Add(indexCount + 6);
                    indices.Add(indexCount + 5);

                    indices.Add(indexCount + 5);
                    indices.Add(indexCount + 6);
                    indices.Add(indexCount + 7);


                    // Calculate side roatation to determine the corresponding texture
                    var s1Angle = Vector2.SignedAngle(Vector2.up, (Vector2)(vert2 - vert1));
                    var s2Angle = Vector2.SignedAngle(Vector2.up, (Vector2)(vert3 - vert2));

                    // Picks where along the texture strip this triangle starts: 0 when edge 1
                    // points between -105 and 15 degrees from up, else 4 when edge 2 does, else 2;
                    // for s1Angle 30 and s2Angle -60 the offset is 4.
                    var uvOffset = s1Angle > -105 && s1Angle <= 15 ? 0 : ((s2Angle > -105 && s2Angle <= 15 ? 2 : 1) * 2);
                    // Outer vertices take the v=0 row and inner vertices the v=0.93 row, u
                    // stepping 0.2 each; the largest offset 4 plus 7 reaches entry 11, the last of
                    // the table.
                    uvs.Add(longTriUVs[uvOffset]);
                    uvs.Add(longTriUVs[uvOffset + 2]);
                    uvs.Add(longTriUVs[uvOffset + 4]);

                    uvs.Add(longTriUVs[uvOffset + 1]);
                    uvs.Add(longTriUVs[uvOffset + 3]);
                    uvs.Add(longTriUVs[uvOffset + 5]);

                    uvs.Add(longTriUVs[uvOffset + 6]);
                    uvs.Add(longTriUVs[uvOffset + 7]);

                    // Moves the base past this triangle's eight vertices so the next triangle's
                    // indices point at its own vertices.
                    indexCount += 8;
                }

            }

            output.SetVertices(vertices);
            // Passing true makes Unity compute the output bounds from the new vertices.
            output.SetTriangles(indices.ToArray(), 0, true);
            output.SetUVs(0, uvs);

            return output;
        }
    }
}
