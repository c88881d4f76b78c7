/*
 * Holds the player's progress in one static ProgressData, which Awake loads or creates fresh and
 * which StateSerializer writes back after every change and on every frame. Each static mutator
 * also stamps lastInGame with the current time, which BallManager uses to measure offline time.
 * Methods that change money or level then ask BallManager to refresh its panels, so they rely on
 * Awake having stored the manager references first.
 */
using Assets.Scripts.Balls;
using Assets.Scripts.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class ProgressManager : MonoBehaviour
    {
        public const string SaveFileName = "ProgressData";

        /// <summary>
        /// Static, so every manager reads and changes the same instance without holding a
        /// reference.
        /// </summary>
        public static ProgressData ProgressData { get; private set; }

        private static BallManager ballManager;
        private static UIManager uiManager;

        void Awake()
        {
            ballManager = FindObjectOfType<BallManager>();
            uiManager = FindObjectOfType<UIManager>();
            // The as cast gives null when the loaded object isn't a ProgressData, and that case
            // also falls back to fresh defaults.
            ProgressData = StateSerializer.LoadData(SaveFileName) as ProgressData;
            if (ProgressData == null)
                ProgressData = new ProgressData();
        }

        /// <summary>
        /// Adds the frame time to the play time and saves on every frame; lastInGame is not stamped
        /// here.
        /// </summary>
        void Update()
        {
            ProgressData.timeSpentInGame += Time.deltaTime;
            uiManager.UpdateTimer();
            StateSerializer.SaveData(ProgressData, SaveFileName);
        }

        #region accumulation
        public static void AddAccumulatedMoney(double sum)
        {
            ProgressData.AccumulatedMoney += sum;
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
        }

        public static void ResetAccumulatedMoney()
        {
            ProgressData.AccumulatedMoney = 0;
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
        }

        /// <summary>
        /// Pays out the pending sum times the multiplier, then zeroes it and counts a claim. For
        /// example, 50 pending at ×2 adds 100 money.
        /// </summary>
        public static void CollectAccumulatedMoney(int multiplier)
        {
            ProgressData.Money += ProgressData.AccumulatedMoney * multiplier;
            ResetAccumulatedMoney();
            IncrementClaims();
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
            ballManager.UpdatePanels();
        }

        public static void AddOfflineAccumulatedMoney(double sum)
        {
            ProgressData.OfflineAccumulatedMoney += sum;
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
        }

        public static void ResetOfflineAccumulatedMoney()
        {
            ProgressData.OfflineAccumulatedMoney = 0;
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
        }

        public static void CollectOfflineAccumulatedMoney(int multiplier)
        {
            ProgressData.Money += ProgressData.OfflineAccumulatedMoney * multiplier;
            ResetOfflineAccumulatedMoney();
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
            ballManager.UpdatePanels();
        }
        #endregion

        #region money
        public static void SubtractMoney(double sum)
        {
            ProgressData.Money -= sum;
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
            ballManager.UpdatePanels();
        }

        public static void ResetMoney()
        {
            ProgressData.Money = 0;
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
        }
        #endregion

        #region level
        public static void IncrementLevel()
        {
            ProgressData.Level += 1;
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
            ballManager.UpdatePanels();
        }

        public static void ResetLevel()
        {
            // Level progress goes back to 1 along with the level.
            ProgressData.Level = 1;
            ProgressData.LevelProgress = 1;
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
        }

        public static void UpdateLevelProgress(float value)
        {
            ProgressData.LevelProgress = value;
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
        }
        #endregion

        #region ball
        /// <summary>
        /// Tutorial and Common share the balls dictionary keyed by id, and the common ids start at
        /// 1 so they don't collide with the tutorial's 0. A ball's first upgrade inserts level 1.
        /// </summary>
        public static void UpgradeBall(int id, BallType ballType)
        {
            switch (ballType)
            {
                case BallType.Tutorial:
                case BallType.Common:
                    if (ProgressData.balls.ContainsKey(id))
                        ProgressData.balls[id]++;
                    else
                        ProgressData.balls.Add(id, 1);
                    break;
                case BallType.Prestige:
                    if (ProgressData.ballsPrestige.ContainsKey(id))
                        ProgressData.ballsPrestige[id]++;
                    else
                        ProgressData.ballsPrestige.Add(id, 1);
                    break;
            }
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
        }

        /// <summary>
        /// A ball with no entry has never been bought and reports level 0.
        /// </summary>
        public static int GetBallLevel(int id, BallType ballType)
        {
            switch (ballType)
            {
                case BallType.Tutorial:
                case BallType.Common:
                    if (ProgressData.balls.ContainsKey(id))
                        return ProgressData.balls[id];
                    break;
                case BallType.Prestige:
                    if (ProgressData.ballsPrestige.ContainsKey(id))
                        return ProgressData.ballsPrestige[id];
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Entries are created only on a first upgrade, so this counts the prestige balls bought at
        /// least once.
        /// </summary>
        public static int GetUnlockedPrestigeCount()
        {
            return ProgressData.ballsPrestige.Count;
        }

        public static void ResetBalls()
        {
            ProgressData.balls.Clear();
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
        }
        #endregion

        #region reset functions
        /// <summary>
        /// Prestige levels, offline money, claim count and play time are left untouched.
        /// </summary>
        public static void ResetProgressData()
        {
            ResetAccumulatedMoney();
            ResetMoney();
            ResetLevel();
            ResetBalls();
        }
        #endregion

        #region analytics
        public static void IncrementClaims()
        {
            ProgressData.ClaimClicks += 1;
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
        }

        public static void ResetClaims()
        {
            ProgressData.ClaimClicks = 0;
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
        }

        public static void ResetTime()
        {
            ProgressData.timeSpentInGame = 0;
            ProgressData.lastInGame = DateTime.Now;
            StateSerializer.SaveData(ProgressData, SaveFileName);
        }
        #endregion
    }

    [Serializable]
    public class ProgressData
    {
        /// <summary>
        /// A new save starts with 11 money at level 1.
        /// </summary>
        public double Money = 11;
        public double AccumulatedMoney;
        public double OfflineAccumulatedMoney;
        public int Level = 1;
        public float LevelProgress = 1;
        public float timeSpentInGame = 0;
        public int ClaimClicks = 0;

        /// <summary>
        /// Maps a ball id to its level; only bought balls have entries.
        /// </summary>
        public Dictionary<int, int> balls = new Dictionary<int, int>();
        public Dictionary<int, int> ballsPrestige = new Dictionary<int, int>();
        /// <summary>
        /// Defaults to the creation time, so a fresh save counts no offline time.
        /// </summary>
        public DateTime lastInGame = DateTime.Now;
    }
}
