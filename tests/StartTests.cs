using System.Linq;
using CalleRio;
using Ez.DataManager.Prefs;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartOpensTheTutorialAndALaterStartTheOverview()
        {
            using (var app = new TestHost().Boot())
            {
                Assert.NotNull(GameObject.Find("TutorialGame(Clone)"));
                Assert.Same(Toolbox.Shared.User, FsmVariables.GlobalVariables.GetFsmObject("User").Value);
                Assert.Equal(1, EzPrefs.Load(0, "AppBootAmount"));
                var id = Settings.AppInstanceId;

                // A second start on the same data goes to the overview, though the tutorial was left.
                app.Restart(120);
                Assert.Equal(2, EzPrefs.Load(0, "AppBootAmount"));
                Assert.Equal(id, Settings.AppInstanceId);
                Assert.Null(GameObject.Find("TutorialGame(Clone)"));
                var titles = app.Screen().Where(l => l.Contains("Banner/Title")).ToList();
                Assert.Contains(titles, l => l.Contains("\"New\""));
                Assert.True(app.Has("[fsm] UI: Built -> Promo"));
            }
        }
    }
}
