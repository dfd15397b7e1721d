using System.Collections.Generic;
using CalleRio;
using PathCreation;
using TMPro;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The island scenes Island_1, Island_2…, one per world: the root with IslandNavigation, its
    /// camera, snapshot camera and start position; one camera spot (PathNavigation) per puzzle of
    /// the world, round the island, with its prop, collider and containers; the island path and
    /// the finish flight's path round the whole island; the beam and close-up frame prefabs.
    /// </summary>
    public static partial class WorldContent
    {
        static int IslandLayer => LayerMask.NameToLayer("Island");
        /// <summary>Name labels: seen by the island camera, not by the close-up inset.</summary>
        static int LabelLayer => LayerMask.NameToLayer("TransparentFX");

        /// <summary>Builds the prefabs now (in the prefab scope) and registers the scenes, which
        /// are built when loaded.</summary>
        public static void RegisterIslands(PuzzleConfigData config)
        {
            var beam = BuildBeam();
            var frame = BuildCloseupFrame();
            foreach (var world in config.Worlds)
            {
                var props = new List<GameObject>();
                foreach (var puzzle in world.Puzzles) props.Add(BuildProp(puzzle));
                Engine.RegisterScene("Island_" + (world.Id + 1), () => BuildIsland(world, props, beam, frame));
            }
        }

        static void BuildIsland(WorldData world, List<GameObject> props, GameObject beam, GameObject frame)
        {
            var root = Ui.Obj("Island_" + (world.Id + 1));
            var island = root.AddComponent<IslandNavigation>();
            island.BeamPrefab = beam;
            island.CloseupFramePrefab = frame;
            island.CloseupFrameBackground = new Color(0.55f, 0.8f, 0.93f);

            island.DefaultCamPos = Ui.Obj("DefaultCamPos", root.transform, 0f, 40f, -60f).transform;
            island.Cam = Ui.Obj("Cam", root.transform, 0f, 40f, -60f).AddComponent<Camera>();
            island.Cam.transform.LookAt(Vector3.zero);
            island.Cam.cullingMask = 1 << IslandLayer | 1 << LabelLayer;
            island.Cam.backgroundColor = island.CloseupFrameBackground;
            island.SnapshotCam = Ui.Obj("SnapshotCam", island.Cam.transform).AddComponent<Camera>();
            island.SnapshotCam.cullingMask = 1 << IslandLayer;
            island.SnapshotCam.enabled = false;

            // The island path: a half circle in front of the island; the finish flight goes all
            // the way round.
            island.IslandPath = Path(root.transform, "IslandPath", Vector3.zero, -150f, -30f, 30f, 4f, 0.5f, 0.2f);
            island.FinishedPath = Path(root.transform, "FinishedPath", Vector3.zero, -90f, 270f, 26f, 4f, 0f, 0.3f);

            // One spot per puzzle round the island, its height by where the picture belongs.
            for (int i = 0; i < world.Puzzles.Count; i++)
            {
                var puzzle = world.Puzzles[i];
                float angle = -90f + i * 120f;
                float height = puzzle.WorldPlacementType == WorldPlacementType.Air ? 5f : puzzle.WorldPlacementType == WorldPlacementType.Water ? -0.5f : 0f;
                var spot = Direction(angle) * (puzzle.WorldPlacementType == WorldPlacementType.Water ? 9f : 6f) + Vector3.up * height;
                var path = Path(root.transform, "Spot_" + puzzle.GameId, spot, angle - 50f, angle + 50f, 10f, 3f, 0.5f, 0.3f);
                path.Prop = props[i];
                path.ReferenceModel = puzzle.Model;
                path.PlacementContainer = Ui.Obj("PlacementContainer", path.Center).transform;
                path.PlacementContainer.rotation = Quaternion.LookRotation(-Direction(angle));
                path.BeamContainer = Ui.Obj("BeamContainer", path.Center).transform;
                var box = path.Center.gameObject.AddComponent<BoxCollider>();
                box.center = new Vector3(0f, 0.5f, 0f);
                box.size = new Vector3(3f, 3f, 3f);
                path.Collider = box;
            }
        }

        static Vector3 Direction(float degrees) =>
            new Vector3(Mathf.Cos(degrees * Mathf.Deg2Rad), 0f, Mathf.Sin(degrees * Mathf.Deg2Rad));

        /// <summary>A camera spot round a centre: camera arcs at the radius (low and high), look-at
        /// arcs at the inner radius, from angle a0 to a1; its default position, zoom and a middle
        /// elevation.</summary>
        static PathNavigation Path(Transform parent, string name, Vector3 center, float a0, float a1, float radius, float inner,
            float position, float zoom)
        {
            var go = Ui.Obj(name, parent);
            var path = go.AddComponent<PathNavigation>();
            path.Center = Ui.Obj("Center", go.transform, center.x, center.y, center.z).transform;
            PathCreator Arc(string arcName, float r, float height)
            {
                var creator = Ui.Obj(arcName, go.transform, center.x, center.y + height, center.z).AddComponent<PathCreator>();
                int n = Mathf.CeilToInt(Mathf.Abs(a1 - a0) / 15f);
                creator.points = new Vector3[n + 1];
                for (int k = 0; k <= n; k++) creator.points[k] = Direction(Mathf.Lerp(a0, a1, k / (float)n)) * r;
                return creator;
            }
            path.CameraLowPath = Arc("CameraLow", radius, radius * 0.2f);
            path.CameraHighPath = Arc("CameraHigh", radius, radius * 0.7f);
            path.LookAtLowPath = Arc("LookAtLow", inner, 0.5f);
            path.LookAtHighPath = Arc("LookAtHigh", inner, 2f);
            path.PathPosition = position;
            path.Zoom = zoom;
            path.Elevation = 0.5f;
            return path;
        }

        /// <summary>The picture's model as it stands on the island, with its name; "Appear" unfolds
        /// it, its events calling IslandPlacement.</summary>
        static GameObject BuildProp(PuzzleProperties puzzle)
        {
            var prop = Ui.Obj("Prop_" + puzzle.GameId);
            prop.layer = IslandLayer;
            prop.AddComponent<MeshFilter>().sharedMesh = puzzle.Model.GetComponent<MeshFilter>().sharedMesh;
            prop.AddComponent<MeshRenderer>();
            prop.AddComponent<IslandPlacement>();
            prop.transform.localScale = Vector3.one * 0.5f;
            var states = Ui.Controller("Prop", "Idle");
            states.State("Idle");
            var appear = states.State("Appear", 1.5f, null, "Idle");
            appear.events.Add((0.1f, "StartUnfold", null));
            appear.events.Add((1.4f, "AllUnfoldCompleted", null));
            states.On("Appear", "Appear");
            prop.Animator(states);
            Label(prop.transform, puzzle.GameId, 6f);
            return prop;
        }

        /// <summary>A column of light over a spot whose picture is finished; "Remove" fades it and
        /// its event tells the spot to destroy it.</summary>
        static GameObject BuildBeam()
        {
            var beam = Ui.Obj("Beam");
            beam.layer = IslandLayer;
            beam.AddComponent<Beam>();
            beam.AddComponent<MeshRenderer>();
            var states = Ui.Controller("Beam", "Idle");
            states.State("Idle");
            states.State("Remove", 0.5f).events.Add((0.5f, "OnRemoveAnimationComplete", null));
            states.On("Remove", "Remove");
            beam.Animator(states);
            Label(beam.transform, "beam", 4f);
            return beam;
        }

        static void Label(Transform parent, string text, float height)
        {
            var label = Ui.Obj("Label", parent, 0f, height, 0f);
            label.layer = LabelLayer;
            label.AddComponent<TextMeshPro>().text = text;
        }

        /// <summary>The close-up inset of the finish flight: its frame camera and the camera that
        /// flies the spots.</summary>
        static GameObject BuildCloseupFrame()
        {
            var root = Ui.Obj("CloseupFrame");
            var frame = root.AddComponent<CloseupFrame>();
            frame.UICam = Ui.Obj("UICam", root.transform).AddComponent<Camera>();
            frame.UICam.cullingMask = 0;
            frame.UICam.backgroundColor = Color.white;
            frame.UICam.depth = 2f;
            frame.Cam = Ui.Obj("Cam", root.transform).AddComponent<Camera>();
            frame.Cam.cullingMask = 1 << IslandLayer;
            frame.Cam.depth = 3f;
            return root;
        }
    }
}
