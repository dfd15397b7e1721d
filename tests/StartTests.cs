/*
 * Follows a new user from the first boot through the tutorial to a later start on the overview,
 * checking the boot counter, the instance id and the start gems. Restart keeps saved preferences,
 * so these values show what survives between starts and when the tutorial stops reopening.
 */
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
        public void ANewUserGetsTheTutorialUntilLeavingItAndALaterStartTheOverview()
        {
            using (var app = new TestHost().Boot())
            {
                Assert.NotNull(GameObject.Find("TutorialGame(Clone)"));
                // The same User object is shared with the PlayMaker machines as the global "User".
                Assert.Same(Toolbox.Shared.User, FsmVariables.GlobalVariables.GetFsmObject("User").Value);
                Assert.Equal(1, EzPrefs.Load(0, "AppBootAmount"));
                var id = Settings.AppInstanceId;

                // Quit during the tutorial: the next start opens it again.
                app.Restart();
                Assert.Equal(2, EzPrefs.Load(0, "AppBootAmount"));
                // The instance id survives a restart unchanged.
                Assert.Equal(id, Settings.AppInstanceId);
                Assert.NotNull(GameObject.Find("TutorialGame(Clone)"));

                // Leaving it pays the start gems; the next start goes to the overview.
                app.Run("click CloseButton", "wait 3");
                // Closing the tutorial is what grants the 25 start gems, and they are still there
                // after the next restart.
                Assert.Equal(25, Toolbox.Shared.User.Gems);
                app.Restart(120);
                Assert.Null(GameObject.Find("TutorialGame(Clone)"));
                Assert.Equal(25, Toolbox.Shared.User.Gems);
                var titles = app.Screen().Where(l => l.Contains("Banner/Title")).ToList();
                // The overview banners include one titled "New".
                Assert.Contains(titles, l => l.Contains("\"New\""));
                Assert.True(app.Has("[fsm] UI: ShowSubPromoAll -> PromoAll"));
            }
        }
    }
}
