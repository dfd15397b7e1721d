/*
 * Checks that each settings toggle survives a restart and reaches its sound, music, vibration,
 * notification, hint or colour output, and that pause and resume schedule and clear notifications.
 * Start boots straight to the overview; ToggleAll clicks every toggle in Toggles order with half a
 * second between, and Scheduled counts scheduling lines in the log. Effects are read from prefixed
 * log lines and from the colour shown in the screen dump.
 */
using System.IO;
using System.Linq;
using CalleRio;
using Ez.DataManager.Prefs;
using Unity.Notifications.Android;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Each name plus "Toggle" is the object clicked, and the order puts Sound first.
        /// </summary>
        static readonly string[] Toggles = { "Sound", "Music", "Vibration", "Notifications", "Hints", "NightMode" };

        static TestHost Start() => new TestHost().ToOverview().Boot();

        static void ToggleAll(TestHost app)
        {
            foreach (var name in Toggles) app.Run("click " + name + "Toggle", "wait 0.5");
        }

        static int Scheduled(TestHost app) => app.Lines.Count(l => l.StartsWith("[notification] scheduled"));

        [Fact]
        public void TogglingEachSettingSavesItAndReachesItsEffect()
        {
            using (var app = Start())
            {
                app.Run("click SettingsButton", "wait 1");
                // From the defaults, one pass turns the first five settings off and NightMode on.
                ToggleAll(app);
                // No click sound is logged at all during this pass.
                Assert.False(app.Has("[sound] ui_click"));
                Assert.True(app.Has("[music] stop amb_main_theme"));
                Assert.True(app.Has("[notification] unsubscribed from topic daily"));
                // With NightMode on the screen colour reads #0D171FFF.
                Assert.Contains(app.Screen(), l => l.Contains("SettingsScreen #0D171FFF"));
                Toolbox.Shared.Vibration.Vibrate(2);
                // With vibration off, a vibrate request leaves no log line.
                Assert.False(app.Has("[vibrate]"));

                app.Restart();
                var prefs = Toolbox.Shared.Preferences;
                // After Restart the saved values come back: everything off except NightMode.
                Assert.False(prefs.Sound || prefs.Music || prefs.Vibration || prefs.Notifications || prefs.Hints);
                Assert.True(prefs.NightMode);
                // Music stays silent on this start because it was saved off.
                Assert.False(app.Has("[music] amb_main_theme"));
                Assert.Contains(app.Screen(), l => l.Contains("OverviewScreen #0D171FFF"));

                app.Run("click SettingsButton", "wait 1");
                ToggleAll(app);
                // The second pass switches Sound on first, so all six toggle clicks log a click
                // sound.
                Assert.Equal(6, app.Lines.Count(l => l == "[sound] ui_click"));
                Assert.True(app.Has("[music] amb_main_theme"));
                Assert.True(app.Has("[vibrate] 2"));
                Assert.True(app.Has("[notification] subscribed to topic daily"));
                Assert.Contains(app.Screen(), l => l.Contains("SettingsScreen #F3FBFCFF"));
                // The hints flag is also stored in prefs under its own key.
                Assert.True(EzPrefs.Load(false, "SettingsHintsEnabled"));
            }
        }

        [Fact]
        public void PauseSchedulesThreeNotificationsAndResumeClearsThem()
        {
            using (var app = Start())
            {
                app.Run("pause");
                // Pausing schedules three notifications; the fourth space-separated field of each
                // log line holds the value compared here.
                Assert.Equal(new[] { "86400", "259200", "345600" },
                    app.Lines.Where(l => l.StartsWith("[notification] scheduled")).Select(l => l.Split(' ')[3]));
                // Nothing is cleared until resume.
                Assert.False(app.Has("cleared all"));
                app.Run("resume");
                Assert.True(app.Has("[notification] cleared all"));
                // Resume also adds to the saved resume count, which is one after a single resume.
                Assert.Equal(1, EzPrefs.Load(0, "AppResumeAmount"));
            }
        }

        [Fact]
        public void AMinVersionAboveTheAppShowsTheUpdatePopupOnResume()
        {
            using (var app = Start())
            {
                var config = Path.Combine(app.DataDir, "remote_config.json");
                // The remote config is read from the data directory on resume, so rewriting the
                // file between pauses changes the minimum version.
                File.WriteAllText(config, "{\"min_version\": \"1.0.0\"}");
                app.Run("pause", "resume", "wait 1");
                Assert.False(app.Has("UpdateRequired"));

                // A minimum of 1.0.0 left the app alone, while 1.0.1 brings up the update popup,
                // whose button moves the UI machine to Update and opens the store page.
                File.WriteAllText(config, "{\"min_version\": \"1.0.1\"}");
                app.Run("pause", "resume", "wait 1", "click UpdateButton");
                Assert.True(app.Has("[fsm] UI: UpdateRequired -> Update"));
                Assert.True(app.Has("[url] market://details?id=nl.callerio.polyisland"));

                // The first escape closes the update popup without quitting; only the second
                // quits.
                app.Run("key escape", "wait 1");
                Assert.DoesNotContain(app.Screen(), l => l.Contains("UpdatePopup"));
                Assert.False(app.Host.Quit);
                app.Run("key escape");
                Assert.True(app.Host.Quit);
            }
        }

        [Fact]
        public void VersionStringToLongWeighsMajorMinorAndPatch()
        {
            // The parts weigh 1000000, 1000 and 1: "1.2.3" gives 1000000 + 2000 + 3 = 1002003, and
            // a missing part or the unparsable x counts as 0.
            Assert.Equal(1002003, Util.VersionStringToLong("1.2.3"));
            Assert.Equal(2000000, Util.VersionStringToLong("2"));
            Assert.Equal(1000003, Util.VersionStringToLong("1.x.3"));
        }

        [Fact]
        public void NothingIsScheduledWhileNotificationsAreOffOrRefused()
        {
            using (var app = Start())
            {
                // With notifications off in preferences nothing is scheduled, while resume still
                // clears everything.
                Toolbox.Shared.Preferences.SetNotifications(false);
                app.Run("pause", "resume");
                Assert.Equal(0, Scheduled(app));
                Assert.True(app.Has("[notification] cleared all"));
            }
            using (var app = new TestHost().ToOverview())
            {
                // Deleting the stored permission answer before Boot makes the app ask again.
                PlayerPrefs.DeleteKey("AndroidNotificationPermission");
                app.Boot();
                // Set after Boot, so the refusal applies when the app asks during the steps below.
                AndroidNotificationCenter.TestOnlyRefusePermission = true;
                app.Run("click Button1", "wait 1", "pause", "resume");
                Assert.True(app.Has("[notification] permission asked: refused"));
                Assert.Equal(0, Scheduled(app));

                app.Run("click SettingsButton", "wait 1");
                // A refused permission shows the toggle as Off.
                Assert.Contains(app.Screen(), l => l.Contains("NotificationsToggle/Label \"Off\""));
                // Clicking the toggle does not ask again: a notice appears, the toggle stays Off,
                // and a single permission line is logged in total.
                app.Run("click NotificationsToggle", "wait 1");
                var screen = app.Screen().ToList();
                Assert.Contains(screen, l => l.Contains("\"Notifications are off\""));
                Assert.Contains(screen, l => l.Contains("NotificationsToggle/Label \"Off\""));
                Assert.Single(app.Lines, l => l.StartsWith("[notification] permission asked"));
            }
        }
    }
}
