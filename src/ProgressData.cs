using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using System;
using Ez.DataManager.Prefs;

namespace CalleRio
{
    /// <summary>
    /// Serves as the ModelView for the progress puzzle data coming in.
    /// By default, it sets the ProgressData.ProgressMesh.colors to have an alpha of 0 for all the remaining triangles.
    /// </summary>
    public class ProgressData
    {
        /// <summary>
        /// The game key prefix for save data.
        /// </summary>
        private static readonly string GAME_KEY = "Game_";
        /// <summary>
        /// The game Id.
        /// </summary>
        private readonly string theGameId;
        /// <summary>
        /// The current unlocked count for this puzzle.
        /// </summary>
        private readonly int theUnlockedCount;
        
        /// <summary>
        /// True when the player has completed this puzzle.
        /// </summary>
        public bool IsCompleted { get { return RemainingTriangles.Count == 0; } }
        /// <summary>
        /// Gets the remaning triangles indices.
        /// </summary>
        public List<int> RemainingTriangles { get; private set; }
        /// <summary>
        /// Gets the completed triangle indices.
        /// </summary>
        public List<int> CompletedTriangles { get; private set; }
        /// <summary>
        /// Gets the target mesh with the remaining and completed triangles. The completed pieces are transparent.
        /// </summary>
        public Mesh ProgressMesh { get; private set; }
        /// <summary>
        /// Gets the current save key for this progress.
        /// </summary>
        public string SaveKey { get; private set; }
        
        /// <summary>
        /// Gets the save key for the game id.
        /// </summary>
        /// <param name="gameId">The game id.</param>
        /// <returns>The save key to store.</returns>
        public static string GetSaveKey(string gameId)
        {
          return GAME_KEY + gameId;
        }

        /// <summary>
        /// Gets the Game progress save data from disk.
        /// </summary>
        /// <param name="gameId">The Game Id to load.</param>
        public static JSONNode LoadJSON(string gameId)
        {
          // An empty first argument is passed through as given; the third argument asks for the
          // stored value to be read back decrypted, matching the EzPrefs.Encrypt call used when
          // saving.
          var loadStr = EzPrefs.Load("", GetSaveKey(gameId), true);
          var contents = Util.StringToJSON(loadStr);
          return contents;
        }

        /// <summary>
        /// Returns 0 when nothing is saved for this game, so a puzzle with no record counts as
        /// having no unlocks.
        /// </summary>
        public static int GetUnlockedCount(PuzzleProperties properties)
        {
          var contents = LoadJSON(properties.GameId);

          if (contents.IsNull)
            return 0;
          else
            return contents["uc"].AsInt;
        }

        /// <summary>
        /// The saved object holds only "uc", so unlocking overwrites any stored "f" and "t" entries
        /// for the same key and drops that puzzle's finished state and completed pieces.
        /// </summary>
        public static void Unlock(PuzzleProperties properties, int amount)
        {
          // Adds to the stored count rather than replacing it, so two calls with 3 and 2 leave a
          // count of 5.
          var count = amount + GetUnlockedCount(properties);

          var obj = new JSONObject();
          obj["uc"] = new JSONNumber(count);

          var str = Util.JSONToString(obj);

          var enc = EzPrefs.Encrypt(str);
          EzPrefs.Save(enc, GetSaveKey(properties.GameId));
        }

        public static bool IsGameCompleted(PuzzleProperties properties)
        {
          var contents = LoadJSON(properties.GameId);
          // Only an explicit boolean "f" counts; a missing or non-boolean value reads as not
          // completed.
          return !contents.IsNull && contents["f"].IsBoolean && contents["f"].AsBool;
        }

        public static int GetCompletedTriangleCount(PuzzleProperties properties)
        {
          var contents = LoadJSON(properties.GameId);

          if (!contents.IsNull)
          {
            if (contents["t"].IsString)
            {
              // The pieces are saved as a comma-joined list such as "0,4,7", which gives a count
              // of 3. Any entry that is not an integer makes int.Parse throw.
              var t = contents["t"].Value.Split(',');
              var intArray = new List<int>(Array.ConvertAll<string, int>(t, int.Parse));
              return intArray.Count;
            }
          }

          return 0;
        }

        public static bool IsGameUnlocked(PuzzleProperties properties)
        {
          // Both rules must hold: the category must be unlocked, and then either a subscription or
          // enough stored unlocks admits the puzzle.
          return Singleton<Toolbox>.Shared.User.Inventory.HasCategoryUnlocked(properties.Category) && (Singleton<Toolbox>.Shared.User.hasSubscription || GetUnlockedCount(properties) >= properties.UnlockAmount);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalleRio.ProgressData"/> class from a target mesh that is re-generated.
        /// All of the remaining triangles have to be added back into this mesh with their correct material.
        /// In this method, the colors have their alpha set to 0 to hide them.
        /// </summary>
        /// <param name="gameId">The triangle game id.</param>
        /// <param name="mesh">The target puzzle mesh to re-generate.</param>
        public ProgressData(string gameId, Mesh mesh)
        {
            var triangleArray = mesh.triangles;
            var colors = mesh.colors;
            var transparent = new Color(1f, 1f, 1f, 0f);
            var pieceCount = triangleArray.Length;
            theGameId = gameId;
            ProgressMesh = new Mesh();
            // The mesh holds three indices per triangle, so the lists are sized to the triangle
            // count.
            CompletedTriangles = new List<int>(pieceCount / 3);
            RemainingTriangles = new List<int>(pieceCount / 3);

            JSONNode contents = LoadJSON(theGameId);
            var hasData = !contents.IsNull;
            if (hasData)
            {
              theUnlockedCount = contents["uc"].IsNumber ? contents["uc"].AsInt : 0;

              if (contents["t"].IsString)
              {
                var t = contents["t"].Value.Split(',');
                // Replaces the pre-sized list with the saved indices. Duplicates are kept as they
                // are saved.
                CompletedTriangles = new List<int>(Array.ConvertAll<string, int>(t, int.Parse));
              }
            }

            for (int i = 0; i < pieceCount; i += 3)
            {
                var triangleIndex = i / 3;
                // List.Contains makes this loop quadratic in the number of triangles on large
                // meshes.
                if (!CompletedTriangles.Contains(triangleIndex))
                {
                    RemainingTriangles.Add(triangleIndex);
                    var v0 = triangleArray[i];
                    var v1 = triangleArray[i + 1];
                    var v2 = triangleArray[i + 2];
                    // Multiplying by (1,1,1,0) keeps the RGB and zeroes only the alpha, so pieces
                    // not yet placed stay invisible.
                    colors[v0] *= transparent;
                    colors[v1] *= transparent;
                    colors[v2] *= transparent;
                }
            }
            ProgressMesh.vertices = mesh.vertices;
            // Vertices must be assigned before triangles, because Unity rejects indices that point
            // past the current vertex count.
            ProgressMesh.triangles = triangleArray;
            ProgressMesh.colors = colors;
            ProgressMesh.uv = mesh.uv;
            ProgressMesh.RecalculateBounds();
        }

        /// <summary>
        /// Saves the progress when changed.
        /// Currently saves to PlayerPrefs as encrypted string.
        /// </summary>
        public void Save()
        {
            var key = GetSaveKey(theGameId);

            // With nothing completed, the key is deleted rather than saved. That also drops the
            // stored "uc" unlock count.
            if (CompletedTriangles.Count > 0)
            {
              JSONObject obj = new JSONObject();

              // The unlock count read at construction is written back, so calls to Unlock made
              // after this object was built are overwritten.
              obj.Add("uc", new JSONNumber(theUnlockedCount));

              var isFinished = RemainingTriangles.Count == 0;
              obj.Add("f", new JSONBool(isFinished));

              var completedStr = string.Join(",", CompletedTriangles);
              obj.Add("t", new JSONString(completedStr));

              var str = Util.JSONToString(obj);

              var enc = EzPrefs.Encrypt(str);
              EzPrefs.Save(enc, key);
            }
            else
            {
              // Deletes through PlayerPrefs directly, which assumes EzPrefs.Save stores under this
              // same key.
              PlayerPrefs.DeleteKey(key);
            }
        }

        /// <summary>
        /// Deletes the progress of the loaded puzzle.
        /// </summary>
        public void Reset()
        {
          var key = GetSaveKey(theGameId);
          PlayerPrefs.DeleteKey(key);
        }

        /// <summary>
        /// Adds the given triangle index from the remaining triangles and adds it to the completed list.
        /// This funciton also changes the corresponding triangle vertices color alpha to 1.
        /// </summary>
        /// <param name="triangleIndex">The triangle index to change to completed.</param>
        public bool Add(int triangleIndex)
        {
            // Duplicate adds return false, so the caller saves and removes the label only once per
            // piece.
            if (!CompletedTriangles.Contains(triangleIndex))
            {
              CompletedTriangles.Add(triangleIndex);
              RemainingTriangles.Remove(triangleIndex);
              var v = triangleIndex * 3;
              var v0 = ProgressMesh.triangles[v];
              var v1 = ProgressMesh.triangles[v + 1];
              var v2 = ProgressMesh.triangles[v + 2];
              // Mesh.colors returns a copy, so the edited array has to be assigned back for the
              // change to show.
              var colors = ProgressMesh.colors;
              colors[v0].a = 1f;
              colors[v1].a = 1f;
              colors[v2].a = 1f;
              ProgressMesh.colors = colors;
              return true;
            }

            return false;
        }
  }

}
