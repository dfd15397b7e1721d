using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalleRio
{
    public enum PuzzleUnlockType
    {
        None,
        Url,
        Video,
        Premium
    }

    public enum WorldPlacementType
    {
        Ground,
        Air,
        Water
    }

    /// <summary>
    /// One puzzle of the config. Category and World are linked by PuzzleConfigData.Prepare, so a
    /// puzzle built in code (the tutorial) has neither.
    /// </summary>
    [Serializable]
    public class PuzzleProperties
    {
        public string GameId;
        public GameObject Model;
        public PuzzleUnlockType UnlockType;
        // Unlocks needed before the puzzle opens; 0 means open from the start.
        public int UnlockAmount;
        // The URL opened by an Url unlock.
        public string UnlockParameter;
        public WorldPlacementType WorldPlacementType;

        [NonSerialized] public PuzzleCategoryBase Category;
        [NonSerialized] public WorldData World;

        public bool IsWorldAsset()
        {
            return World != null;
        }
    }

    /// <summary>
    /// A category or a sub-category (pack) of puzzles; pack names are the store product ids.
    /// </summary>
    [Serializable]
    public class PuzzleCategoryBase
    {
        public string Name;
        public string PackName;
        public string ReducedPackName;
        public bool Premium;
        public bool Subscription;
        public Sprite Icon;
        public List<PuzzleProperties> Puzzles = new List<PuzzleProperties>();

        [NonSerialized] public PuzzleCategoryBase ParentCategory;

        public bool IsUnlocked()
        {
            return Toolbox.Shared.User.Inventory.HasCategoryUnlocked(this);
        }
    }

    [Serializable]
    public class PuzzleCategory : PuzzleCategoryBase
    {
        public List<PuzzleCategoryBase> SubCategories = new List<PuzzleCategoryBase>();
    }

    /// <summary>
    /// An island of craft puzzles. Ids count from 0 and a world opens once the one before it is
    /// completed.
    /// </summary>
    [Serializable]
    public class WorldData
    {
        public int Id;
        public string NameKey;
        public Sprite Icon;
        public List<PuzzleProperties> Puzzles = new List<PuzzleProperties>();

        public bool IsLocked => Id > 0 && !Toolbox.Shared.User.Inventory.HasWorldCompleted(Id - 1);
    }
}
