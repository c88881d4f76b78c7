/*
 * Sends game events to GameAnalytics through a static instance that is set in Start and is null
 * before then. The design events cover tutorial completion, first ball purchases, claim clicks,
 * play time and click time. Progression events cover completed levels. Claim and time counters are
 * read from ProgressManager and reset there before sending, so each event reports only what built
 * up since the last send. Ball ids and levels are zero-padded so event names have fixed-width
 * fields.
 */
using GameAnalyticsSDK;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class AnalyticsManager : MonoBehaviour
    {
        private const int MaxLevelDigits = 5;
        private const int MaxIdDigits = 2;

        public static AnalyticsManager instance;
        
        private void Start()
        {
            GameAnalytics.Initialize();
            instance = this;
        }

        public void TutorialPass()
        {
            GameAnalytics.NewDesignEvent("tutorial:complete");
        }
        
        public void CommonUpgrade(int prestigeLevel, int ballId, int ballLevel)
        {
            // Levels above 1 return early, so only a ball's first purchase is reported, not later
            // upgrades.
            if (ballLevel > 1) return;
            
            string formattedBallId = FormatNumber(ballId, MaxIdDigits);
            string formattedLevel = FormatNumber(ballLevel, MaxLevelDigits);
            GameAnalytics.NewDesignEvent($"Prestige_{prestigeLevel}:Common:Ball_{formattedBallId}:{formattedLevel}");
        }

        public void PrestigeUpgrade(int prestigeLevel, int ballId, int ballLevel)
        {
            if (ballLevel > 1) return;
            
            string formattedBallId = FormatNumber(ballId, MaxIdDigits);
            string formattedLevel = FormatNumber(ballLevel, MaxLevelDigits);
            GameAnalytics.NewDesignEvent($"Prestige_{prestigeLevel}:Prestige:Ball_{formattedBallId}:{formattedLevel}");
        }
        
        public void ClaimClicks()
        {
            int count = ProgressManager.ProgressData.ClaimClicks;
            if (count == 0) return;
            // The counter is reset before sending; a zero count sends nothing and resets nothing.
            ProgressManager.ResetClaims();
            GameAnalytics.NewDesignEvent("claimCount", count);
        }

        public void TimePlayed()
        {
            // Time is floored to whole seconds, so under one second counts as 0 and is neither
            // sent nor reset.
            int time = Mathf.FloorToInt(ProgressManager.ProgressData.timeSpentInGame);
            if (time == 0) return;
            ProgressManager.ResetTime();
            GameAnalytics.NewDesignEvent("time_played_this_session", time);
        }

        public void TimeClicked(float time)
        {
            // The value is floored, so under a second sends nothing; nothing is reset here.
            int totalTimeClicked = Mathf.FloorToInt(time);
            if (totalTimeClicked == 0) return;
            GameAnalytics.NewDesignEvent("time_clicked", totalTimeClicked);
        }
        
        public void LevelComplete(int prestigeLevel, int completeLevel)
        {
            string formattedLevel = FormatNumber(completeLevel, MaxLevelDigits);
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, $"Prestige_{prestigeLevel}", formattedLevel);
        }

        /// <summary>
        /// Left-pads with zeros to digitsCount characters: (7, 5) gives "00007" and (3, 2) gives
        /// "03". A number already that long or longer comes back unpadded. A minus sign counts as a
        /// digit, so (-5, 2) gives "-5".
        /// </summary>
        private string FormatNumber(int number, int digitsCount)
        {
            string str = string.Empty;
            
            int digits = number.ToString().Length;
            int zeroCount = digitsCount - digits;
            
            for (int i = 0; i < zeroCount; i++)
            {
                str += "0";
            }
            
            str += number;
            
            return str;
        }
    }
}
