using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Balls;
using Assets.Scripts.Managers;
using Assets.Scripts.Objects;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void NewGameShowsStartingState()
        {
            string screen = Play("show");

            Assert.Contains("levelText: Lvl 1", screen);
            Assert.Contains("moneyText: $ 11.00", screen);
            Assert.Contains("Tutorial Text: Buy your First Ball", screen);
            Assert.Equal(13, Count(screen, "Upgrade button"));
            Assert.Equal(5, Count(screen, "Price: Lvl."));
            Assert.Equal(1, Count(screen, "Upgrade button: live"));
            Assert.Contains("Ball 0 Upgrade button: live", screen);
            Assert.Contains("Prestige 0 Price: Lvl. 5", screen);
            Assert.Contains("Prestige 4 Price: Lvl. 25", screen);
            Tile[] tiles = Get<List<List<Tile>>>(Find<Floor>(), "columns").SelectMany(x => x).ToArray();
            Assert.InRange(tiles.Length, 100, 82 * 13 - 1);
            Assert.All(tiles, x => Assert.InRange(x.transform.position.x, -3f, 3f));
        }

        [Fact]
        public void BuyingBallZeroUpgradesItAndUnlocksTheNext()
        {
            string screen = Play("buy 3", "buy 0", "wait 0.5", "show");

            Assert.DoesNotContain("Ball_03", screen);
            Assert.Contains("moneyText: $ 10.00", screen);
            Assert.Contains("Ball 0 levelText: Lvl. 1", screen);
            Assert.Contains("Ball 0 damageText: Dmg 1.00", screen);
            Assert.Contains("Ball 0 Price: 5.00", screen);
            Assert.Contains("Ball 0 Next Multiplier: X2", screen);
            Assert.Contains("Ball 1 Upgrade button: live", screen);
            Assert.Contains("Ball 3 levelText: Lvl. 0", screen);
            Ball ball = Find<BallManager>().Balls[0].Ball;
            Assert.True(ball.gameObject.activeInHierarchy);
            Assert.NotEqual(-1f, ball.transform.position.y);
        }

        [Fact]
        public void HoldingBuysWhileMoneyLasts()
        {
            string folder = NewFolder(TutorialPassed, data => data.Money = 60);

            string screen = PlayIn(folder, "hold 0 2", "show");

            // Levels 0 to 4 cost 1 + 5 + 10 + 15 + 25 = 56; level 5 costs 50.
            Assert.Equal(5, Find<BallManager>().Balls[0].Ball.Level);
            Assert.Contains("moneyText: $ 4.00", screen);
            Assert.Contains("Ball 0 Upgrade button: off", screen);
        }

        [Fact]
        public void PriceDamageAndMultiplierFollowTheLevel()
        {
            Play();
            Ball ball = Find<BallManager>().Balls[0].Ball;
            var asset = ScriptableObject.CreateInstance<BallScriptableObject>();
            asset.ballType = BallType.Common;
            asset.basePrice = 100;
            asset.costMultiplier = 2;
            asset.baseDamage = 10;
            asset.damageMultiplier = 3;

            double[] prices = { 1, 5, 10, 15, 25, 50, 100, 150, 200, 400 };
            double[] damages = { 1, 1, 2, 4, 6, 10, 15, 20, 30, 90 };
            for (int level = 0; level < prices.Length; level++)
            {
                ball.Setup(0, asset, level);
                Assert.Equal(prices[level], ball.GetPrice());
                Assert.Equal(damages[level], ball.GetDamage());
            }
            ball.Setup(0, asset, 30);
            Assert.Equal(10 * System.Math.Pow(3, 23) * 2, ball.GetDamage(), 1e7);
            Assert.Equal(0.2f, ball.GetNextMultiplierProgress(), 3);
            Assert.Equal("X2", ball.GetNextMultiplierText());
            ball.Setup(0, asset, 50);
            Assert.Equal(0f, ball.GetNextMultiplierProgress());
            ball.Setup(0, asset, 1000);
            Assert.False(ball.HasMultiplierLeft());

            asset.ballType = BallType.Prestige;
            ball.Setup(0, asset, 0);
            Assert.Equal(100, ball.GetPrice());
            Assert.Equal(10, ball.GetDamage());
            ball.Setup(0, asset, 3);
            Assert.Equal(800, ball.GetPrice());
            Assert.Equal(90, ball.GetDamage());
        }
    }
}
