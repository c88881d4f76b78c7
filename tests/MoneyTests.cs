/*
 * Checks how money moves through the collect pool, the five-times claim, time away and the save
 * file. Each test seeds its own save folder with NewFolder, plays a scripted list of commands in
 * it with PlayIn, and reads the text output. That output holds the screen dumps, the sound lines
 * and the offline amount. LastScreen picks the final dump, and ProgressManager.ProgressData is
 * read after the run to check the stored values.
 */
using System;
using System.IO;
using Assets.Scripts.Managers;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    public class MoneyTests
    {
        [Fact]
        public void CollectMovesTheCollectTotalIntoMoney()
        {
            // The run starts from 11, the amount an unreadable save falls back to in the last test
            // of this class, so collecting 40 should give 51.
            string folder = NewFolder(TutorialPassed, data => data.AccumulatedMoney = 40);

            // The second collect finds an empty pool, and ClaimClicks staying at 1 shows that the
            // empty press is not counted.
            string output = PlayIn(folder, "collect", "wait 1", "show", "collect", "wait 1", "show");

            Assert.Contains("Sound: Claim Coins", output);
            string screen = LastScreen(output);
            Assert.Contains("moneyText: $ 51.00", screen);
            Assert.Contains("collectText: 0.00", screen);
            Assert.Contains("Collect button: off", screen);
            Assert.Equal(1, ProgressManager.ProgressData.ClaimClicks);
        }

        [Fact]
        public void ClaimX5PaysFiveTimesOnceItSlidesIn()
        {
            string folder = NewFolder(TutorialPassed, data =>
            {
                data.AccumulatedMoney = 10;
                data.Money = 0;
            });

            string output = PlayIn(folder, "claim5", "show", "wait 20", "show", "claim5", "wait 1", "show");

            // Cutting the output at the first timerText found from index 1 keeps this check to the
            // first dump, so the button is off before the 20 s wait and live somewhere after it.
            Assert.Contains("Claim X5 button: off", output.Substring(0, output.IndexOf("timerText", 1, StringComparison.Ordinal)));
            Assert.Contains("Claim X5 button: live", output);
            string screen = LastScreen(output);
            // Five times the 10 in the pool, paid into money that started at 0, which leaves the
            // pool at 0.
            Assert.Contains("moneyText: $ 50.00", screen);
            Assert.Contains("Claim X5 button: off", screen);
            Assert.Equal(0, ProgressManager.ProgressData.AccumulatedMoney);
        }

        [Fact]
        public void TimeAwayEarnsThreePercentOfDamagePerSecond()
        {
            string folder = NewFolder(TutorialPassed, data =>
            {
                data.balls[0] = 4;
                data.lastInGame = DateTime.Now.AddSeconds(-100);
            });

            // The second offline press and the pause/resume round must not pay again: 29 is the
            // starting 11 plus the 18 only once.
            string output = PlayIn(folder, "show", "offline", "wait 1", "show", "offline", "wait 1", "pause", "resume", "show");

            // Damage 6 a hit: 0.18 a second for 100 s.
            Assert.Contains("Offline Amount: 18.00", output);
            string screen = LastScreen(output);
            Assert.Contains("moneyText: $ 29.00", screen);
            Assert.DoesNotContain("Offline", screen);
            Assert.Equal(0, ProgressManager.ProgressData.OfflineAccumulatedMoney);
        }

        /// <summary>
        /// Three days away pays for only one day, 0.03 a second over 86400 s, or 2592 with this
        /// ball. A lastInGame an hour in the future pays 0 and shows no offline popup.
        /// </summary>
        [Theory]
        [InlineData(-3 * 24 * 3600, 0.03 * 24 * 3600)]
        [InlineData(3600, 0)]
        public void TimeAwayIsCappedAtOneDayAndABackwardClockPaysNothing(int secondsAway, double earned)
        {
            string folder = NewFolder(TutorialPassed, data =>
            {
                data.balls[0] = 1;
                data.lastInGame = DateTime.Now.AddSeconds(secondsAway);
            });

            string output = PlayIn(folder, "show");

            Assert.Equal(earned, ProgressManager.ProgressData.OfflineAccumulatedMoney, 2);
            Assert.Equal(earned > 0, output.Contains("Offline Amount"));
        }

        [Fact]
        public void ProgressIsSavedAndShownAfterARestart()
        {
            string folder = NewFolder(TutorialPassed, data =>
            {
                data.Money = 100;
                data.ballsPrestige[0] = 1;
            });

            // Three buys take 7 from the 100, and waiting 3 s lets the balls chip the floor so
            // that LevelProgress drops below 1.
            string first = PlayIn(folder, "buy 0", "buy 0", "buy 1", "wait 3", "show", "quit");
            string second = PlayIn(folder, "show");

            foreach (string line in new[] { "moneyText: $ 93.00", "Ball 0 levelText: Lvl. 2", "Ball 1 levelText: Lvl. 1", "Prestige 0 damageText" })
            {
                Assert.Contains(line, first);
                Assert.Contains(line, second);
            }
            Assert.Equal(1, ProgressManager.GetBallLevel(0, Assets.Scripts.Balls.BallType.Prestige));
            Assert.True(ProgressManager.ProgressData.LevelProgress < 1);

            // Overwriting the save with two bytes makes the next run start over at the default 11.
            File.WriteAllBytes(Path.Combine(folder, ProgressManager.SaveFileName + ".sav"), new byte[] { 0, 1 });
            Assert.Contains("moneyText: $ 11.00", PlayIn(folder, "show"));
        }
    }
}
