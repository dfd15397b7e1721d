using System.Collections.Generic;
using CalleRio;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The puzzle config asset: the twelve categories of OverviewSettings with their packs, a few
    /// puzzles each, the tutorial model and two worlds of craft puzzles from cat3. Models are
    /// placeholder meshes of coloured triangles.
    /// </summary>
    public static class Config
    {
        public const string FollowUrl = "https://www.gamestudio.example/follow";

        static readonly Color[] thePalette =
        {
            new Color(0.91f, 0.36f, 0.33f), new Color(0.98f, 0.75f, 0.27f), new Color(0.40f, 0.73f, 0.42f),
            new Color(0.26f, 0.55f, 0.82f), new Color(0.58f, 0.40f, 0.74f), new Color(0.96f, 0.55f, 0.24f),
            new Color(0.95f, 0.98f, 0.99f), new Color(0.35f, 0.30f, 0.28f),
        };

        // Sub-categories: the first seven are packs (gems or store), the rest come with a
        // subscription.
        static readonly (string name, int pack)[] theSubCategories =
        {
            ("cat3_1", 1), ("cat3_2", 2), ("cat4_1", 3), ("cat4_2", 4), ("cat6_1", 5), ("cat7_1", 6), ("cat8_1", 7),
            ("cat9_1", 0), ("cat10_1", 0), ("cat11_1", 0),
        };

        public static PuzzleConfigData Build()
        {
            var config = ScriptableObject.CreateInstance<PuzzleConfigData>();
            config.name = "PuzzleConfig";
            // After cat3, so its first craft box and the hint below it are on the first screen.
            config.SubscriptionOfferPosition = 3;
            config.TutorialModel = Model("tutorial", 3, 2, 0);

            for (int c = 1; c <= 12; c++)
            {
                var category = new PuzzleCategory { Name = "cat" + c, Icon = Icon("cat" + c) };
                int count = c == 3 ? 8 : 3;
                for (int i = 1; i <= count; i++) category.Puzzles.Add(Puzzle(category.Name, i, c));
                config.Categories.Add(category);
            }

            // The first puzzle is large enough for the cache warm-up's first-tap progress.
            config.Categories[0].Puzzles[0].Model = Model("cat1_001", 6, 6, 1);
            // One puzzle of each unlock kind in the second category.
            Unlock(config.Categories[1].Puzzles[0], PuzzleUnlockType.Url, 1, FollowUrl);
            Unlock(config.Categories[1].Puzzles[1], PuzzleUnlockType.Video, 2, null);
            Unlock(config.Categories[1].Puzzles[2], PuzzleUnlockType.Premium, 1, null);

            foreach (var (name, pack) in theSubCategories)
            {
                var parent = config.Categories.Find(cat => name.StartsWith(cat.Name + "_"));
                var sub = new PuzzleCategoryBase { Name = name, Icon = Icon(name) };
                if (pack > 0)
                {
                    sub.Premium = true;
                    sub.PackName = "polyisland_pack_" + pack + "_normal";
                    sub.ReducedPackName = "polyisland_pack_" + pack + "_discount";
                }
                else
                {
                    sub.Subscription = true;
                }
                for (int i = 1; i <= 2; i++) sub.Puzzles.Add(Puzzle(name, i, pack + 3));
                parent.SubCategories.Add(sub);
            }

            // Two islands of craft puzzles from cat3; cat3_018 gets the one-time drawing hint. The
            // first island's last puzzle needs a video, the second island's last puzzle is in the
            // cat3_1 pack, so both are locked until unlocked.
            var craft = new List<PuzzleProperties>(config.Categories[2].Puzzles);
            craft[0].GameId = "cat3_018";
            Unlock(craft[2], PuzzleUnlockType.Video, 1, null);
            craft[5] = config.Categories[2].SubCategories[0].Puzzles[0];
            var placements = new[] { WorldPlacementType.Ground, WorldPlacementType.Air, WorldPlacementType.Water };
            for (int w = 0; w < 2; w++)
            {
                var world = new WorldData { Id = w, NameKey = "world_name_" + (w + 1), Icon = Icon("world" + (w + 1)) };
                for (int i = 0; i < 3; i++)
                {
                    var puzzle = craft[w * 3 + i];
                    puzzle.WorldPlacementType = placements[i];
                    world.Puzzles.Add(puzzle);
                }
                config.Worlds.Add(world);
            }
            return config;
        }

        static PuzzleProperties Puzzle(string category, int index, int seed)
        {
            var id = category + "_" + index.ToString("000");
            // Sizes vary so the gem tiers differ: 12 to 60 triangles.
            int columns = 2 + (index + seed) % 4, rows = 3 + index % 3;
            return new PuzzleProperties { GameId = id, Model = Model(id, columns, rows, seed + index) };
        }

        static void Unlock(PuzzleProperties puzzle, PuzzleUnlockType type, int amount, string parameter)
        {
            puzzle.UnlockType = type;
            puzzle.UnlockAmount = amount;
            puzzle.UnlockParameter = parameter;
        }

        static Sprite Icon(string name) => new Sprite { name = "icon_" + name };

        /// <summary>A triangle lattice of columns x rows rhombi, each split into an upward and a
        /// downward triangle with their own vertices and colour, wound counter-clockwise in the xy
        /// plane, one unit per side and centred on the origin.</summary>
        public static GameObject Model(string name, int columns, int rows, int seed)
        {
            var vertices = new List<Vector3>();
            var colors = new List<Color>();
            var triangles = new List<int>();
            float h = Mathf.Sqrt(3f) / 2f;
            Vector3 P(int x, int y) => new Vector3(x + y * 0.5f - (columns + rows * 0.5f) / 2f, y * h - rows * h / 2f, 0f);
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    AddTriangle(vertices, colors, triangles, P(x, y), P(x + 1, y), P(x, y + 1), thePalette[(x + y * 2 + seed) % thePalette.Length]);
                    AddTriangle(vertices, colors, triangles, P(x + 1, y), P(x + 1, y + 1), P(x, y + 1), thePalette[(x * 3 + y + seed + 1) % thePalette.Length]);
                }
            }
            var mesh = new Mesh { name = name };
            mesh.vertices = vertices.ToArray();
            mesh.colors = colors.ToArray();
            mesh.triangles = triangles.ToArray();

            var model = new GameObject(name);
            model.AddComponent<MeshFilter>().sharedMesh = mesh;
            model.AddComponent<MeshRenderer>();
            return model;
        }

        static void AddTriangle(List<Vector3> vertices, List<Color> colors, List<int> triangles, Vector3 a, Vector3 b, Vector3 c, Color color)
        {
            foreach (var v in new[] { a, b, c })
            {
                triangles.Add(vertices.Count);
                vertices.Add(v);
                colors.Add(color);
            }
        }
    }
}
