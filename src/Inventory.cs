/*
 * Keeps the player's unlocked puzzle categories, world placements and completed worlds as three
 * JSON objects. The constructor loads them from saved prefs under the key "Inventory", and Store
 * writes all three back whenever a new entry is added. Each entry maps a name or id to a timestamp
 * string, and only the presence of a string value is ever tested. Initialize fills
 * theCategoryByName, which free and subscription checks need, and makes this object the purchase
 * delegate so OnPurchaseProduct can turn a bought product into an unlocked category.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;

namespace CalleRio
{
    public class Inventory : IPurchaseManager
    {
        private Dictionary<string, PuzzleCategoryBase> theCategoryByName = new Dictionary<string, PuzzleCategoryBase>();
        private JSONObject theUnlockCategories;
        private JSONObject theWorldPlacements;
        private JSONObject theWorldsCompleted;

        public Inventory()
        {
            string json = Ez.DataManager.Prefs.EzPrefs.Load(new JSONNull().Value, "Inventory", true, 0);

            JSONNode data = Util.StringToJSON(json);

            // With nothing saved, all three collections start empty.
            theUnlockCategories = data.IsNull ? new JSONObject() : data["unlocked_cat"].AsObject;
            theWorldPlacements = data.IsNull ? new JSONObject() : data["world_placements"].AsObject;
            theWorldsCompleted = data.IsNull ? new JSONObject() : data["worlds_done"].AsObject;
        }

        public bool OnPurchaseProduct(PurchaseManager.Buyable buyable, bool isRestorePurchase)
        {
            PuzzleCategoryBase theBoughtCategory = null;
            var productId = buyable.productId.ToString();

            // Matches the product id against the full or reduced pack name of each top-level
            // category, then against those of its subcategories.
            foreach (var category in Toolbox.Shared.PuzzleConfig.Categories)
            {
                if (category.PackName == productId || category.ReducedPackName == productId)
                {
                    theBoughtCategory = category;
                    break;
                }

                foreach (var sub in category.SubCategories)
                {
                    if (sub.PackName == productId || sub.ReducedPackName == productId)
                    {
                        theBoughtCategory = sub;
                        break;
                    }
                }
            }

            if (theBoughtCategory != null)
            {
                Toolbox.Shared.User.Inventory.AddUnlockedCategory(theBoughtCategory.Name);

                return true;
            }

            return false;
        }

        public void Initialize()
        {
            Toolbox.Shared.PurchaseManager.BuyProductDelegate = this;

            foreach (var category in Toolbox.Shared.PuzzleConfig.Categories)
            {
                // Dictionary.Add throws ArgumentException on a repeated name, so names must be
                // unique across categories and subcategories, and a second Initialize call throws.
                theCategoryByName.Add(category.Name, category);

                foreach (var sub in category.SubCategories)
                {
                    theCategoryByName.Add(sub.Name, sub);
                }
            }
        }

        public bool HasWorldPlacement(string gameId)
        {
            // Only a string value counts as present.
            if (theWorldPlacements[gameId].IsString)
            {
                return true;
            }

            return false;
        }

        public void AddWorldPlacement(string gameId)
        {
            if (!HasWorldPlacement(gameId))
            {
                // Whole seconds from DateTime ticks, at 10,000,000 ticks per second, stored as a
                // string.
                var now = (DateTime.UtcNow.Ticks / 10000000).ToString();

                theWorldPlacements[gameId] = now;

                Store();
            }
        }

        public bool HasCategoryUnlocked(PuzzleCategoryBase category)
        {
            return HasCategoryUnlocked(category.Name);
        }

        public bool HasCategoryUnlocked(string category)
        {
            if (theUnlockCategories[category].IsString)
            {
                return true;
            }

            // Without an explicit unlock, a known top-level category (no parent) is free. A
            // subcategory counts only if it is a subscription category and the user has a
            // subscription. Unknown names are locked.
            if (theCategoryByName.ContainsKey(category))
            {
                var theCategory = theCategoryByName[category];

                return theCategory.ParentCategory == null || (theCategory.Subscription && Toolbox.Shared.User.hasSubscription);
            }

            return false;
        }

        public void AddUnlockedCategory(string category)
        {
            // Categories that are already free or subscription-unlocked get no stored entry.
            if (!HasCategoryUnlocked(category))
            {
                var now = (DateTime.UtcNow.Ticks / 10000000).ToString();

                theUnlockCategories[category] = now;

                Store();
            }
        }

        public bool HasWorldCompleted(int worldId)
        {
            // World ids are stored with a "w" prefix, so worldId 3 uses key "w3".
            if (theWorldsCompleted["w" + worldId].IsString)
            {
                return true;
            }

            return false;
        }

        public void AddCompletedWorld(int worldId)
        {
            if (!HasWorldCompleted(worldId))
            {
                var now = (DateTime.UtcNow.Ticks / 10000000).ToString();

                theWorldsCompleted["w" + worldId] = now;

                Store();
            }
        }

        private void Store()
        {
            var json = new JSONObject();
            // These are the same three keys the constructor reads, so a save loads back on the
            // next start.
            json.Add("unlocked_cat", theUnlockCategories);
            json.Add("world_placements", theWorldPlacements);
            json.Add("worlds_done", theWorldsCompleted);

            Ez.DataManager.Prefs.EzPrefs.Save(Ez.DataManager.Prefs.EzPrefs.Encrypt(Util.JSONToString(json) ?? new JSONNull().Value, 0), "Inventory");
        }
    }
}
