/*
 * Plays the core loop and checks the results in the frame-stepped scene: balls bounce on the
 * floor, taps change ball and string states, floor health follows the level, damage pays money and
 * level passes reset the floor. Some tests play commands with PlayIn and then read objects through
 * Find and private fields through Get. Others call private handlers directly through Call, such as
 * TakeDamage and OnCollisionEnter2D, so that one hit or collision can be checked without waiting
 * on physics. Frames advances the scene by a set number of frames after a run, and that drives the
 * timed checks.
 */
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
    public class PlayTests
    {
        [Fact]
        public void BallsBreakTheFloorAndPassTheLevel()
        {
            string output = PlayIn(NewFolder(TutorialPassed), "buy 0", "wait 30", "show");

            Ball ball = Find<BallManager>().Balls[0].Ball;
            var rigidbody = ball.GetComponent<Rigidbody2D>();
            // The loop header steps one frame and the body steps another. A bounce counts only
            // when the vertical velocity turns from falling (at most 0) to rising (above 0) while
            // the ball is below y = 0. Each bounce must leave at about speed 12 and no more than
            // 45 degrees from vertical.
            for (int bounces = 0; bounces < 3; Frames(1))
            {
                float before = rigidbody.velocity.y;
                Frames(1);
                if (before > 0 || rigidbody.velocity.y <= 0 || ball.transform.position.y > 0)
                    continue;
                bounces++;
                Assert.InRange(System.Math.Abs(rigidbody.velocity.x), 0, rigidbody.velocity.y + 0.01f);
                Assert.InRange(rigidbody.velocity.magnitude, 11.8f, 12.2f);
            }
            string screen = LastScreen(output);
            Assert.Contains("levelText: Lvl 2", screen);
            Assert.Contains("GameAnalytics: progression Complete Prestige_0 00001", output);
            Assert.True(Count(output, "Sound: Ground Hit") >= 15);
            // 14 hits, the last 1 of health, then the floor money of 15, then more hits.
            Assert.InRange(ProgressManager.ProgressData.AccumulatedMoney, 31, 40);
            Assert.Contains("DPSText: DPS:", screen);
            Assert.Equal(1, Time.timeScale);
            // This is the floor of level 2, reached by passing the level-1 floor of 15 health.
            Assert.Equal(50, Get<double>(Find<Floor>(), "maxHealth"));
            Assert.InRange(ProgressManager.ProgressData.LevelProgress, 0.5f, 0.99f);
        }

        [Fact]
        public void TappingTheStringSendsBallsBackFasterInComboThenPerfect()
        {
            var commands = new List<string> { "buy 0" };
            // Sixty taps 0.08 s apart, with a screen dump after every fifth tap and empty commands
            // in the other slots.
            for (int i = 0; i < 60; i++)
                commands.AddRange(new[] { "tap", "wait 0.08", i % 5 == 0 ? "show" : "" });
            string output = PlayIn(NewFolder(TutorialPassed), commands.ToArray());

            Ball ball = Find<BallManager>().Balls[0].Ball;
            Assert.Equal(BallState.Perfect, ball.BallState);
            Assert.Contains("Sound: String", output);
            Assert.Contains("Haptic: Light", output);
            Assert.Contains("Haptic: Heavy", output);
            Assert.Contains("Floating Text: 2x", output);
            Assert.Contains("Floating Text: 3x", output);

            // After the run, one frame passes and a single press is made by hand to time the
            // string collider. It is on one frame later, stays on for 0.1 s of game time, and is
            // off one frame after that.
            PlayerLoop.RunFrame();
            Input.PressMouse(Vector3.zero);
            Frames(1);
            var stringCollider = Find<StringObject>().GetComponent<BoxCollider2D>();
            Assert.True(stringCollider.enabled);
            for (float tapped = Time.time; Time.time - tapped < 0.1f;)
                Frames(1);
            Frames(1);
            Assert.False(stringCollider.enabled);
            // With no more taps, 300 frames let the ball fall back to Common.
            Frames(300);
            Assert.Equal(BallState.Common, ball.BallState);
        }

        [Fact]
        public void ManyStringHitsMakeTheStringPerfectUntilTheHitsStop()
        {
            var commands = new List<string>();
            for (int i = 0; i < 150; i++)
                commands.AddRange(new[] { "tap", "wait 0.08" });
            string folder = NewFolder(TutorialPassed, data =>
            {
                // Eight level-1 balls hit the string often enough for the string itself to reach
                // Perfect.
                for (int i = 0; i < 8; i++)
                    data.balls[i] = 1;
            });

            string output = PlayIn(folder, commands.ToArray());

            Assert.Equal(StringState.Perfect, StringObject.StringState);
            Assert.Contains("Sound: Perfect Flame Activation", output);
            Assert.NotEmpty(Get<UnityEngine.UI.Text>(Find<UIManager>(), "perfectText").text);
            // Once the taps stop, 300 frames return the string to Common.
            Frames(300);
            Assert.Equal(StringState.Common, StringObject.StringState);
        }

        /// <summary>
        /// The expected values compound per level: 300 at level 4, then times 1.5 at level 5.
        /// 11.390625 is 1.5^6, 13.785849 is 1.3^10, 2.985984 is 1.2^6 and 171.871 is about 1.1^54.
        /// Each product ends with the multiplier of the level being tested.
        /// </summary>
        [Theory]
        [InlineData(1, 15)]
        [InlineData(4, 300)]
        [InlineData(5, 450)]
        [InlineData(11, 300 * 11.390625 * 1.3)]
        [InlineData(21, 300 * 11.390625 * 13.785849 * 1.2)]
        [InlineData(27, 300 * 11.390625 * 13.785849 * 2.985984 * 1.1)]
        [InlineData(81, 300 * 11.390625 * 13.785849 * 2.985984 * 171.871 * 1.15)]
        public void FloorHealthGrowsByLevelBand(int level, double health)
        {
            PlayIn(NewFolder(TutorialPassed, data => data.Level = level));

            // The tolerance is relative, one part in ten thousand of the expected health.
            Assert.Equal(health, Get<double>(Find<Floor>(), "maxHealth"), health * 1e-4);
        }

        [Fact]
        public void OverkillPaysTheRemainingHealthAndTheFloorMoneyThenResetsTheFloor()
        {
            // With LevelProgress at 0.1, the level-1 floor of 15 has 1.5 health left.
            PlayIn(NewFolder(TutorialPassed, data => data.LevelProgress = 0.1f));
            var floor = Find<Floor>();

            Call(floor, "TakeDamage", 1.0);
            Assert.NotEmpty(floor.GetComponentsInChildren<Tile>());
            // The first hit paid 1 and left 0.5, so this 100-damage hit pays only that 0.5 plus
            // the floor money of 15. That makes 16.5 in total.
            Call(floor, "TakeDamage", 100.0);
            // After 45 frames the level-passed slowdown holds timeScale at 0.1 and shows the
            // passed level. 180 more frames finish it.
            Frames(45);
            Assert.Equal(0.1f, Time.timeScale, 3);
            Assert.Equal("1", Get<UnityEngine.UI.Text>(Find<UIManager>(), "levelPassedNumberText").text);
            Frames(180);

            Assert.Equal(2, ProgressManager.ProgressData.Level);
            Assert.Equal(1 + 0.5 + 15, ProgressManager.ProgressData.AccumulatedMoney, 4);
            // LevelProgress back at 1 and no tiles left mark a fresh floor.
            Assert.Equal(1, ProgressManager.ProgressData.LevelProgress);
            Assert.Equal(1, Time.timeScale);
            Assert.Empty(floor.GetComponentsInChildren<Tile>());
        }

        [Fact]
        public void DamageBelowOneTileIsCarriedOver()
        {
            PlayIn(NewFolder(TutorialPassed, data => data.Level = 3));
            var floor = Find<Floor>();
            int tiles = Get<int>(floor, "tilesCount");
            // perTile takes the level-3 floor health as 100, split evenly over tilesCount tiles.
            double perTile = 100.0 / tiles;
            // Chipped sums the tiles remaining across the floor's columns.
            int Chipped() => Get<List<List<Tile>>>(floor, "columns").Sum(x => x.Count);

            // 0.6 of a tile removes nothing. A second 0.6 makes 1.2, which removes one tile and
            // carries 0.2.
            Call(floor, "TakeDamage", perTile * 0.6);
            Assert.Equal(tiles, Chipped());
            Call(floor, "TakeDamage", perTile * 0.6);
            Assert.Equal(tiles - 1, Chipped());
            // Adding 2.5 removes two more tiles, and 0.2 of a tile is expected to be carried.
            Call(floor, "TakeDamage", perTile * 2.5);
            Assert.Equal(tiles - 3, Chipped());
            Assert.Equal(perTile * 0.2, Get<double>(floor, "accumulatedDamage"), 6);
        }

        [Fact]
        public void BallStepsUpOnTheStringAndDropsBackAtTheRoof()
        {
            PlayIn(NewFolder(TutorialPassed, data => data.balls[0] = 1));
            Ball ball = Find<BallManager>().Balls[0].Ball;
            // A zero-vector Collision2D on the floor's collider lets OnCollisionEnter2D be called
            // directly as a floor hit.
            var floor = new Collision2D(Find<Floor>().GetComponent<BoxCollider2D>(), Vector2.zero);

            // From the Common speed of 12, a string hit gives Combo at 18. A second string hit
            // with no floor hit in between keeps it at Combo.
            ball.HitString();
            Assert.Equal(BallState.Combo, ball.BallState);
            Assert.Equal(18, ball.Speed);
            ball.HitString();
            Assert.Equal(BallState.Combo, ball.BallState);
            Call(ball, "OnCollisionEnter2D", floor);
            // After a floor hit, the next string hit promotes the ball to Perfect at 24, and
            // further hits keep it at Perfect.
            ball.HitString();
            Assert.Equal(BallState.Perfect, ball.BallState);
            Assert.Equal(24, ball.Speed);
            Call(ball, "OnCollisionEnter2D", floor);
            ball.HitString();
            Assert.Equal(BallState.Perfect, ball.BallState);

            // Touching the roof drops the ball back to Common at 12.
            Call(Find<Roof>(), "OnCollisionEnter2D", new Collision2D(ball.GetComponent<BoxCollider2D>(), Vector2.zero));
            Assert.Equal(BallState.Common, ball.BallState);
            Assert.Equal(12, ball.Speed);
        }

        [Fact]
        public void PerfectStringAddsAThirdToComboAndPerfectFloorHits()
        {
            PlayIn(NewFolder(TutorialPassed, data =>
            {
                data.balls[0] = 3;
                data.Level = 3;
            }));
            Ball ball = Find<BallManager>().Balls[0].Ball;
            var hit = new Collision2D(ball.GetComponent<BoxCollider2D>(), Vector2.zero);
            var floor = Find<Floor>();
            // Deactivating the ball stops physics from adding its own floor hits, so only the four
            // calls below pay.
            ball.gameObject.SetActive(false);
            double before = ProgressManager.ProgressData.AccumulatedMoney;

            // A level-3 ball deals 4 a hit. Common pays 4, Combo pays 4, Combo on a Perfect string
            // pays 4 times 1.3, and Common on a Perfect string still pays 4.
            Call(floor, "OnCollisionEnter2D", hit);
            ball.SetState(BallState.Combo);
            Call(floor, "OnCollisionEnter2D", hit);
            Find<StringObject>().SetState(StringState.Perfect);
            Call(floor, "OnCollisionEnter2D", hit);
            ball.SetState(BallState.Common);
            Call(floor, "OnCollisionEnter2D", hit);

            Assert.Equal(4 + 4 + 4 * 1.3 + 4, ProgressManager.ProgressData.AccumulatedMoney - before, 4);
        }
    }
}
