using Assets.Scripts.Managers;
using Xunit;

namespace Game.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void NewGameShowsStartingState()
        {
            string screen = GameRun.Play("show");

            Assert.Contains("levelText: Lvl 1", screen);
            Assert.Contains("moneyText: $ 11.00", screen);
            Assert.Contains("Tutorial Text: Buy your First Ball", screen);
            Assert.Contains("Ball 0 Upgrade button: live", screen);
            Assert.Contains("Ball 7 Upgrade button: off", screen);
            Assert.Contains("Prestige 4 Price: Lvl. 25", screen);
        }
    }
}
