/*
 * Covers the settings and system behaviour around play: persisted audio and vibration switches,
 * escape and quit handling, the analytics lines written to the console, layout fitted to the
 * screen, and number shortening. Most tests read the text that PlayIn or Play returns. The
 * analytics padding test instead redirects Console.Out itself and restores it before asserting.
 * ShortenDigits is checked as a plain extension on double, with no scene involved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Managers;
using Assets.Scripts.Objects;
using Assets.Scripts.Tools;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SoundAndVibrationSwitchOffAndStaySoAfterARestart()
        {
            string folder = NewFolder(TutorialPassed);
            // Toggling both switches labels them ON in this dump, and the next run checks that
            // sound and haptics stay quiet.
            string off = PlayIn(folder, "audio", "vibration", "show");
            Assert.Contains("Audio: ON", off);
            Assert.Contains("Vibration: ON", off);

            var commands = new List<string> { "buy 0" };
            for (int i = 0; i < 40; i++)
                commands.AddRange(new[] { "tap", "wait 0.08" });
            // 40 taps move the ball out of Common, so string sounds and haptics would fire if the
            // settings were on.
            string silent = PlayIn(folder, commands.Concat(new[] { "show", "audio", "vibration", "show" }).ToArray());

            // before is everything up to the first screen dump, which covers all the tapping.
            string before = silent.Substring(0, silent.IndexOf("timerText", StringComparison.Ordinal));
            Assert.NotEqual(Assets.Scripts.Balls.BallState.Common, Find<BallManager>().Balls[0].Ball.BallState);
            Assert.DoesNotContain("Sound:", before);
            Assert.DoesNotContain("Haptic:", before);
            // After the toggles, a UI Click sound is logged again and both labels read OFF.
            Assert.Contains("Sound: UI Click", silent.Substring(before.Length));
            Assert.Contains("Audio: OFF", LastScreen(silent));
            Assert.Contains("Vibration: OFF", LastScreen(silent));
        }

        [Fact]
        public void EscapeAsksBeforeQuittingAndClosesThePrestigePopupFirst()
        {
            string folder = NewFolder(TutorialPassed, data => data.Level = 5);

            // Escape opens the quit dialog and no dismisses it. With the prestige popup open,
            // escape closes the popup instead. Escape then yes quits, so the final show prints no
            // dump and only two are left.
            string output = PlayIn(folder, "escape", "no", "show", "prestige 0", "escape", "wait 0.5", "show", "escape", "yes", "show");

            Assert.Equal(2, Count(output, "Dialog: Quit the game? (yes/no)"));
            Assert.Equal(2, Count(output, "timerText"));
            Assert.DoesNotContain("Prestige Description", output);
            Assert.True(PlayerLoop.QuitRequested);
        }

        [Fact]
        public void AnalyticsLogsFirstPurchasesLevelsClaimsPlayTimeAndTapping()
        {
            string folder = NewFolder(TutorialPassed, data => data.Money = 100);

            string output = PlayIn(folder, "pause", "resume", "buy 0", "buy 0", "buy 1", "tap", "wait 0.5", "tap", "wait 2",
                "collect", "wait 30", "pause");

            // Only the GameAnalytics lines, trimmed and in order, must match the list exactly.
            string[] lines = output.Split('\n').Where(x => x.StartsWith("GameAnalytics")).Select(x => x.Trim()).ToArray();
            // Ball 0 is logged once though it is bought twice, and the early pause adds nothing.
            // The final pause reports about 32.5 s of waits as 32.
            Assert.Equal(new[]
            {
                "GameAnalytics: design Prestige_0:Common:Ball_00:00001",
                "GameAnalytics: design Prestige_0:Common:Ball_01:00001",
                "GameAnalytics: design time_clicked 1",
                "GameAnalytics: progression Complete Prestige_0 00001",
                "GameAnalytics: design claimCount 1",
                "GameAnalytics: design time_played_this_session 32"
            }, lines);
        }

        [Fact]
        public void WallsAndStringFitTheScreenAndTheCollectButtonResponds()
        {
            string output = Play("collect");

            Transform scene = Find<Camera>().transform.parent;
            // The walls sit at plus and minus 2.8125, and the string's 5.625 spans the gap between
            // them.
            Assert.Equal(new[] { -2.8125f, 2.8125f }, scene.GetComponentsInChildren<RepositionGameobjectX>().Select(x => x.transform.position.x));
            Assert.Equal(5.625f, Find<StringObject>().transform.localScale.x, 4);
            Assert.Contains("Sound: Claim Coins", output);
            Transform collect = Get<UnityEngine.UI.Button>(Find<UIManager>(), "collectButton").transform;
            // Collect shrinks the button just under full size, and 30 frames restore it.
            Assert.InRange(collect.localScale.x, 0.9f, 0.999f);
            Frames(30);
            Assert.Equal(1, collect.localScale.x, 4);
        }

        [Fact]
        public void AnalyticsPadsIdsAndLevelsWithZeros()
        {
            Play();
            var writer = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(writer);
            // The arguments map to prestige, ball and level. Ids pad to two digits and levels to
            // five, longer numbers are not cut, a minus sign takes a digit's place, and the
            // level-2 upgrade writes nothing.
            AnalyticsManager.instance.CommonUpgrade(2, 7, 1);
            AnalyticsManager.instance.PrestigeUpgrade(0, 123, -1);
            AnalyticsManager.instance.CommonUpgrade(0, 1, 2);
            AnalyticsManager.instance.LevelComplete(1, 123456);
            AnalyticsManager.instance.LevelComplete(1, -7);
            Console.SetOut(console);

            Assert.Equal(new[]
            {
                "GameAnalytics: design Prestige_2:Common:Ball_07:00001",
                "GameAnalytics: design Prestige_0:Prestige:Ball_123:000-1",
                "GameAnalytics: progression Complete Prestige_1 123456",
                "GameAnalytics: progression Complete Prestige_1 000-7"
            }, writer.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()));
        }

        /// <summary>
        /// Values print with two decimals cut rather than rounded, so 999.999 gives 999.99. Zero,
        /// negatives and tiny values print 0.00, and past QiD the number keeps growing under that
        /// last suffix.
        /// </summary>
        [Theory]
        [InlineData(0, "0.00")]
        [InlineData(-5, "0.00")]
        [InlineData(999.999, "999.99")]
        [InlineData(1000, "1.00K")]
        [InlineData(1234567, "1.23M")]
        [InlineData(2e48, "2.00QiD")]
        [InlineData(0.0005, "0.00")]
        [InlineData(1e51, "1000.00QiD")]
        public void ShortenDigitsUsesThousandSuffixes(double number, string text)
        {
            Assert.Equal(text, number.ShortenDigits());
        }
    }
}
