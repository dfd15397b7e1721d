/*
 * Holds the fixed display order of overview category keys and the localization title key for each.
 * List places each promo sub-key right after its parent category, and LocaKeys maps every key in
 * List to its title string.
 */
using System.Collections.Generic;

namespace CalleRio
{
    public static class OverviewSettings
    {
        public static string[] List;
        public static Dictionary<string, string> LocaKeys;

        static OverviewSettings()
        {
            // Consumers read this order as given, so each new entry needs a matching LocaKeys
            // entry or it has no title key.
            List = new[] {"cat1", "cat2",
                         "cat3", "cat3_1", "cat3_2",
                         "cat4", "cat4_1", "cat4_2",
                         "cat5", "cat6", "cat6_1",
                         "cat7", "cat7_1", "cat8",
                         "cat8_1", "cat9", "cat9_1",
                         "cat10", "cat10_1", "cat11",
                         "cat11_1", "cat12"};

            // The collection initializer calls Add, which throws on a duplicate key; that would
            // fail the static constructor and leave the class unusable with a
            // TypeInitializationException.
            LocaKeys = new Dictionary<string, string>
            {
                {"cat1", "cat_title_new"},
                {"cat2", "cat_title_event"},
                {"cat3", "cat_title_animals"},
                {"cat4", "cat_title_birds"},
                {"cat5", "cat_title_food"},
                {"cat6", "cat_title_cute"},
                {"cat7", "cat_title_cats"},
                {"cat8", "cat_title_ocean"},
                {"cat9", "cat_title_people"},
                {"cat10", "cat_title_nature"},
                {"cat11", "cat_title_fun"},
                {"cat12", "cat_title_art"},
                // PROMOS:
                {"cat3_1", "promo_title_animals_horsedogs"},
                {"cat3_2", "promo_title_animals_zoo"},
                {"cat4_1", "promo_title_birds_butterflies"},
                {"cat4_2", "promo_title_birds_exotic"},
                {"cat6_1", "promo_title_cute_diamonds"},
                {"cat7_1", "promo_title_cats_exotic"},
                {"cat8_1", "promo_title_ocean_special"},
                {"cat9_1", "promo_title_people_memorable"},
                {"cat10_1", "promo_title_nature_flowers"},
                {"cat11_1", "promo_title_fun_zodiac"}
            };
        }
    }
}
