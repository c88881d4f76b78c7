/*
 * Follows the tutorial from a fresh start through its stages and checks how it is saved in
 * PlayerPrefs. Each stage is identified by the Tutorial Text line and the in-game timer of a
 * screen dump. Game time nearly stops while the tap prompt waits, which the timer parsed from each
 * dump shows. When the tutorial passes, TutorialManager is gone and the stage is stored for later
 * runs.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.Managers;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    public class TutorialTests
    {
        [Fact]
        public void TutorialWalksFromTheFirstBallToGreatGoOn()
        {
            string output = Play("show", "buy 0", "wait 1", "show", "wait 0.5", "show", "wait 2.5", "show", "wait 20", "show",
                "collect", "wait 1", "show", "buy 0", "wait 0.5", "show", "wait 2");

            // Skip(1) drops the text before the first dump, so screens[0] is the first show.
            string[] screens = output.Split("timerText:").Skip(1).ToArray();
            float[] timer = screens.Select(x => float.Parse(Regex.Match(x, @"Time spent ingame: ([\d.]+)").Groups[1].Value)).ToArray();
            Assert.Contains("Tutorial Text: Buy your First Ball", screens[0]);
            Assert.Contains("Tutorial Text: Tap to Activate the string", screens[1]);
            // While the tap prompt is up, half a second of waiting moves the timer by at most 0.1.
            // After the tap stage, time runs again.
            Assert.InRange(timer[2] - timer[1], 0, 0.1f);
            Assert.InRange(timer[3] - timer[2], 0.5f, 2.5f);
            Assert.DoesNotContain("Tutorial Text", screens[3]);
            Assert.Contains("Tutorial Text: Claim your Earnings", screens[4]);
            Assert.Contains("Tutorial Text: Upgrade your First Ball", screens[5]);
            Assert.Contains("Tutorial Text: Great! Go on!", screens[6]);
            Assert.Contains("GameAnalytics: design tutorial:complete", output);
            Assert.Null(Find<TutorialManager>());
            Assert.Equal((int)TutorialStage.Passed, PlayerPrefs.GetInt("TutorialStage"));
        }

        [Fact]
        public void TwoBallsInTheStringTriggerAdvanceOneStage()
        {
            // Two balls hitting the string move the tutorial on only one stage, to Claim, and the
            // upgrade step is never shown.
            string output = Play("buy 0", "buy 1", "wait 4", "show");

            Assert.Equal((int)TutorialStage.Claim, PlayerPrefs.GetInt("TutorialStage"));
            Assert.DoesNotContain("Upgrade your First Ball", output);
        }

        [Fact]
        public void RestartResumesAtTheSavedStage()
        {
            string folder = NewFolder();
            PlayIn(folder, "buy 0", "quit");

            // Quitting right after the first buy saves the tap stage, which resumes with timeScale
            // at most 0.1.
            string resumed = PlayIn(folder, "wait 1", "show");

            Assert.Contains("Tutorial Text: Tap to Activate the string", resumed);
            Assert.InRange(Time.timeScale, 0, 0.1f);

            string passed = PlayIn(NewFolder(TutorialPassed), "show");

            Assert.DoesNotContain("Tutorial", passed);
            Assert.Null(Find<TutorialManager>());
        }
    }
}
