/*
 * Covers prestige balls: unlocking by level, the confirm popup, the reset of common progress that
 * buying one causes, and how each prestige ball's damage is derived from the common balls. The
 * runs share one save folder, so a later PlayIn sees what an earlier one saved. Damage and the
 * prestige marks are read straight from BallManager's Balls and BallsPrestige panels after the
 * scene is set up.
 */
using System.Linq;
using Assets.Scripts.Balls;
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    public class PrestigeTests
    {
        [Fact]
        public void PrestigeBallUnlocksAtItsLevelAndResetsCommonProgress()
        {
            string folder = NewFolder(TutorialPassed, data =>
            {
                data.Level = 5;
                data.Money = 100;
                data.balls[0] = 3;
                data.balls[1] = 1;
            });

            // At level 5, prestige slot 0 is unlocked and slot 1 is not, and the notification is
            // shown at full alpha.
            string start = PlayIn(folder, "show");
            Assert.Contains("Prestige 0 Upgrade button: live", start);
            Assert.Contains("Prestige 1 Upgrade button: off", start);
            Assert.Equal(1, Get<CanvasGroup>(Find<BallManager>(), "prestigeBallsNotificationCanvasGroup").alpha);

            // Pressing the locked slot 1 opens nothing, slot 0 opens its description, no closes
            // it, and slot 0 followed by yes buys it.
            string output = PlayIn(folder, "prestige 1", "wait 0.5", "show", "prestige 0", "wait 0.5", "show", "no", "wait 0.5", "show",
                "prestige 0", "yes", "wait 2", "show");

            // Splitting on timerText: leaves the text before the first dump at index 0, so screens
            // 1 to 4 are the four shows.
            string[] screens = output.Split("timerText:");
            Assert.DoesNotContain("Prestige Description", screens[1]);
            Assert.Contains("Prestige Description: Deals six times the damage of your third highest ball.", screens[2]);
            Assert.DoesNotContain("Prestige Description", screens[3]);
            string screen = screens[4];
            // Buying resets money, level and the common balls and empties the common list.
            // Prestige 0 is left at level 1 with 6 damage.
            Assert.Contains("moneyText: $ 0.00", screen);
            Assert.Contains("levelText: Lvl 1", screen);
            Assert.Contains("Ball 0 levelText: Lvl. 0", screen);
            Assert.Contains("Ball 1 levelText: Lvl. 0", screen);
            Assert.Contains("Ball 1 Upgrade button: off", screen);
            Assert.Contains("Prestige 0 damageText: Dmg 6.00", screen);
            Assert.DoesNotContain("Prestige 0 Upgrade button", screen);
            Assert.Contains("Prestige 1 Upgrade button: off", screen);
            Assert.Contains("GameAnalytics: design Prestige_1:Prestige:Ball_00:00001", output);
            Assert.Equal(1, ProgressManager.GetBallLevel(0, BallType.Prestige));
            Assert.Empty(ProgressManager.ProgressData.balls);

            // A later run shows the prestige ball earning on its own: its 6 damage floats up, and
            // the money collected makes ball 0 affordable.
            string later = PlayIn(folder, "wait 10", "collect", "wait 1", "show");

            Assert.Contains("Prestige 0 damageText: Dmg 6.00", later);
            Assert.Contains("Floating Text: 6.00", later);
            Assert.Contains("Ball 0 Upgrade button: live", LastScreen(later));
            Assert.Contains("Ball 1 Upgrade button: off", LastScreen(later));
        }

        [Fact]
        public void PrestigeDamageFollowsEachCalculationAndMarksItsSources()
        {
            // Common damage at levels 7, 6, 5, 4, 3 is 20, 15, 10, 6, 4.
            string folder = NewFolder(TutorialPassed, data =>
            {
                for (int i = 0; i < 5; i++)
                {
                    data.balls[i] = 7 - i;
                    data.ballsPrestige[i] = 1;
                }
            });
            PlayIn(folder);
            var ballManager = Find<BallManager>();

            // Expected damage for each slot, in order: 6 times the third highest (10); 2 times the
            // sum of all but the highest; the sum of all five; 3 times the lowest (4); and the sum
            // of prestige slots 0 to 3.
            double[] damages = ballManager.BallsPrestige.Select(x => x.Ball.GetDamage()).ToArray();
            Assert.Equal(new double[] { 10 * 6, (15 + 10 + 6 + 4) * 2, 20 + 15 + 10 + 6 + 4, 4 * 3, 60 + 70 + 55 + 12 }, damages);

            ballManager.UpdatePrestigeAffection();
            Frames(1);
            int Marks(BallPanel panel) => panel.GetComponentsInChildren<Image>().Count(x => x.name == "Prestige Effect(Clone)");
            // A mark is one cloned Prestige Effect image for each prestige ball that uses that
            // panel's ball. Ball 2 (damage 10) feeds slots 0, 1 and 2, giving 3 marks. Slots 0 to
            // 3 each feed slot 4 once. Unbought balls and slot 4 have none.
            Assert.Equal(new[] { 1, 2, 3, 2, 3, 0, 0, 0 }, ballManager.Balls.Select(Marks));
            Assert.Equal(new[] { 1, 1, 1, 1, 0 }, ballManager.BallsPrestige.Select(Marks));
        }

        [Fact]
        public void WithNothingBoughtPrestigeDamageFallsBackToTheFirstBall()
        {
            PlayIn(NewFolder(TutorialPassed));
            var ballManager = Find<BallManager>();

            // With no common ball bought, every slot still reports a damage, yet no common panel
            // gets a mark.
            Assert.Equal(new double[] { 6, 2, 1, 3, 6 }, ballManager.BallsPrestige.Select(x => x.Ball.GetDamage()));
            Assert.All(ballManager.Balls, x => Assert.DoesNotContain(x.GetComponentsInChildren<Image>(), i => i.name == "Prestige Effect(Clone)"));
        }
    }
}
