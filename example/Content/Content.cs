using CalleRio;
using DoozyUI;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The project's assets: the puzzle config and the prefabs, built as prefab assets (they never
    /// run; Instantiate makes live copies), the popups registered for DoozyUI, the InfoBox for
    /// Resources.Load and the island scenes.
    /// </summary>
    public sealed class Content
    {
        public PuzzleConfigData Config;
        public GameObject Game, TutorialGame;
        public GameObject Section, Box, Inset, SectionDummy;
        public GameObject SubscriptionPromo;
        public GameObject[] Promos;
        public GameObject World, CreationItem;

        public static Content Build()
        {
            var content = new Content();
            using (Engine.PrefabScope())
            {
                content.Config = Example.Config.Build();
                content.Box = OverviewScreen.BuildGameBox();
                content.Section = OverviewScreen.BuildSection(content.Box);
                content.Inset = OverviewScreen.BuildInset();
                content.SectionDummy = OverviewScreen.BuildSectionDummy();
                content.Promos = new[] { PromoContent.BuildPackPromo(), PromoContent.BuildSubscriptionCategoryPromo() };
                content.SubscriptionPromo = PromoContent.BuildSubscriptionPromo();
                content.Game = GameContent.BuildGame(false);
                content.TutorialGame = GameContent.BuildGame(true);
                content.CreationItem = CreationScreen.BuildItem();
                content.World = WorldContent.BuildWorld();
                Popups.Register();
                WorldContent.RegisterIslands(content.Config);
            }
            return content;
        }
    }
}
