/*
 * Builds the ball objects and their shop panels from two configured lists, common and prestige,
 * taking each ball's level from ProgressManager's saved data. It keeps the panels, the
 * notification badges and the prestige markers in step with that data. Start must run
 * GenerateBalls first, because offline earnings, the panel refresh and the prestige markers all
 * read the panel lists it fills. Panels call back into UpdatePanels after a change, and
 * UpdatePanels also drives the animated badges. Pausing saves progress with a timestamp, and
 * resuming uses that timestamp to credit up to one day of offline income.
 */
using Assets.Scripts.Balls;
using Assets.Scripts.Objects;
using Assets.Scripts.Tools;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Managers
{
    public class BallManager : MonoBehaviour
    {
        [SerializeField]
        private Ball ballPrefab;

        [SerializeField]
        private CanvasGroup commonBallsNotificationCanvasGroup;
        [SerializeField]
        private Transform commonBallsNotificationIconTransform;
        [SerializeField]
        private CanvasGroup prestigeBallsNotificationCanvasGroup;
        [SerializeField]
        private Transform prestigeBallsNotificationIconTransform;
        [SerializeField]
        private ScrollRect commonScrollRect;

        /// <summary>
        /// Index 0 is set up as the tutorial ball and the rest as common balls; a ball's index here
        /// is also its id in the saved progress.
        /// </summary>
        [SerializeField]
        private List<BallScriptableObject> balls = new List<BallScriptableObject>();
        [SerializeField]
        private List<BallScriptableObject> ballsPrestige = new List<BallScriptableObject>();


        /// <summary>
        /// GenerateBalls fills these in the same order as the configured lists, so index i matches
        /// ball id i, and the unlock and refresh checks rely on that order.
        /// </summary>
        private List<BallPanel> ballPanels = new List<BallPanel>();
        private List<BallPanel> ballPrestigePanels = new List<BallPanel>();


        private GameManager gameManager;
        private UIManager uiManager;
        private Floor floor;

        /// <summary>
        /// Each flag is set when its badge starts fading in and cleared only when its fade-out
        /// ends, so repeated CheckNotification calls don't restart the animation.
        /// </summary>
        private bool commonNotificationIsOn;
        private bool prestigeNotificationIsOn;

        /// <summary>
        /// 86400 seconds, used to cap offline income at one day's worth.
        /// </summary>
        private const int SecondsInDay = 24 * 60 * 60;

        public List<BallPanel> Balls => ballPanels;
        public List<BallPanel> BallsPrestige => ballPrestigePanels;

        /// <summary>
        /// Counts only common panels, the tutorial one included, whose ball has a level above zero.
        /// </summary>
        public int UnlockedBallsCount => ballPanels.Count(x => x.Ball.Level > 0);

        void Awake()
        {
            // References are found in Awake so they are ready when Start and the panel callbacks
            // use them.
            gameManager = FindObjectOfType<GameManager>();
            uiManager = FindObjectOfType<UIManager>();
            floor = FindObjectOfType<Floor>();
        }

        void Start()
        {
            GenerateBalls();
            CalculateOfflineDamage();
            UpdatePanels();
            UpdatePrestigeAffection();
        }

        void GenerateBalls()
        {
            // instantiate tutorial ball
            var ball = Instantiate(ballPrefab);
            int ballLevel = ProgressManager.GetBallLevel(0, BallType.Tutorial);
            bool buttonIsActive = true;
            // A ball that has not been bought stays hidden, but the tutorial ball's buy button is
            // always active.
            if (ballLevel == 0)
                ball.gameObject.SetActive(false);
            ball.Setup(0, balls[0], ballLevel);
            var tutorialBallPanel = uiManager.GenerateBallPanel(balls[0], ball, buttonIsActive, UpdatePanels);
            TutorialManager.instance.SetTutorialBall(tutorialBallPanel);
            ballPanels.Add(tutorialBallPanel);

            // instantiate other common balls
            for (int i = 1; i < balls.Count; i++)
            {
                ball = Instantiate(ballPrefab);
                ballLevel = ProgressManager.GetBallLevel(i, BallType.Common);
                buttonIsActive = true;
                // In this loop i is at least 1, so each common ball's button is active only when
                // the previous ball has been bought.
                if (i != 0)
                    buttonIsActive = ballPanels[i - 1].Ball.Level != 0;
                if (ballLevel == 0)
                    ball.gameObject.SetActive(false);
                ball.Setup(i, balls[i], ballLevel);
                var ballPanel = uiManager.GenerateBallPanel(balls[i], ball, buttonIsActive, UpdatePanels);
                ballPanels.Add(ballPanel);
            }

            // instantiate other prestige balls
            for (int i = 0; i < ballsPrestige.Count; i++)
            {
                ball = Instantiate(ballPrefab);
                // Prestige balls are drawn at 70% size, with their trail width and trail lifetime
                // doubled.
                ball.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                var trail = ball.GetComponent<TrailRenderer>();
                trail.startWidth *= 2;
                trail.time *= 2;
                ballLevel = ProgressManager.GetBallLevel(i, BallType.Prestige);
                // The first prestige ball's button opens once the player level reaches
                // levelToOpen; for every later one, the next check replaces this with whether the
                // previous prestige ball has been bought.
                buttonIsActive = ProgressManager.ProgressData.Level >= ballsPrestige[i].levelToOpen;
                if (i != 0)
                    buttonIsActive = ballPrestigePanels[i - 1].Ball.Level != 0;
                if (ballLevel == 0)
                    ball.gameObject.SetActive(false);
                ball.Setup(i, ballsPrestige[i], ballLevel);
                var ballPanel = uiManager.GenerateBallPanel(ballsPrestige[i], ball, buttonIsActive, UpdatePanels);
                ballPrestigePanels.Add(ballPanel);
            }
        }

        /// <summary>
        /// Refreshes panels in order and stops at the first one whose predecessor is unbought. For
        /// example, with levels 3, 2, 0, 0 it refreshes indices 0 to 2, so the next ball to buy is
        /// still shown, and it skips index 3.
        /// </summary>
        public void UpdatePanels()
        {
            for (int i = 0; i < ballPanels.Count; i++)
            {
                if (i != 0 && ballPanels[i - 1].Ball.Level == 0)
                    break;
                ballPanels[i].UpdateUI();
            }
            for (int i = 0; i < ballPrestigePanels.Count; i++)
            {
                if (i != 0 && ballPrestigePanels[i - 1].Ball.Level == 0)
                    break;
                ballPrestigePanels[i].UpdateUI();

            }
            CheckNotification();
        }

        /// <summary>
        /// The show branch starts the fade-in and the looping scale and rotation only when the flag
        /// is off. The hide branch runs on every call while no panel has a notification.
        /// </summary>
        private void CheckNotification()
        {
            if (ballPanels.Any(x => x.IsNotificationOn))
            {
                if (!commonNotificationIsOn)
                {
                    commonNotificationIsOn = true;
                    commonBallsNotificationIconTransform.rotation = Quaternion.Euler(new Vector3(0, 0, 30));
                    commonBallsNotificationIconTransform.localScale = Vector3.one;
                    commonBallsNotificationCanvasGroup.DOFade(1, 0.3f).SetId("common notification fade").OnComplete(() =>
                    {
                        commonBallsNotificationIconTransform.DOScale(1.1f, 0.3f).SetLoops(-1, LoopType.Yoyo);
                        commonBallsNotificationIconTransform.DOLocalRotate(new Vector3(0, 0, -60), 0.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
                    });
                }
            }
            else
            {
                // Killing the fade-in by its id stops its OnComplete from starting the looping
                // tweens after the hide has begun. The fade-out's completion then kills the loops,
                // which target the icon transform.
                DOTween.Kill("common notification fade");
                commonBallsNotificationCanvasGroup.DOFade(0, 0.3f).OnComplete(() =>
                {
                    DOTween.Kill(commonBallsNotificationIconTransform);
                    commonNotificationIsOn = false;
                });
            }

            if (ballPrestigePanels.Any(x => x.IsNotificationOn))
            {
                if (!prestigeNotificationIsOn)
                {
                    prestigeNotificationIsOn = true;
                    prestigeBallsNotificationIconTransform.rotation = Quaternion.Euler(new Vector3(0, 0, 30));
                    prestigeBallsNotificationIconTransform.localScale = Vector3.one;
                    prestigeBallsNotificationCanvasGroup.DOFade(1, 0.3f).SetId("prestige notification fade").OnComplete(() =>
                    {
                        prestigeBallsNotificationIconTransform.DOScale(1.1f, 0.3f).SetLoops(-1, LoopType.Yoyo);
                        prestigeBallsNotificationIconTransform.DOLocalRotate(new Vector3(0, 0, -60), 0.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
                    });
                }
            }
            else
            {
                DOTween.Kill("prestige notification fade");
                prestigeBallsNotificationCanvasGroup.DOFade(0, 0.3f).OnComplete(() =>
                {
                    DOTween.Kill(prestigeBallsNotificationIconTransform);
                    prestigeNotificationIsOn = false;
                });
            }
        }

        /// <summary>
        /// On pause, progress is saved with lastInGame set to now; on resume, the gap since that
        /// save is credited as offline income.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                // save progress before paused
                AnalyticsManager.instance.ClaimClicks();
                AnalyticsManager.instance.TimePlayed();
                ProgressManager.ProgressData.lastInGame = DateTime.Now;
                StateSerializer.SaveData(ProgressManager.ProgressData, ProgressManager.SaveFileName);
            }
            else
                // calculate offline accumulated money
                CalculateOfflineDamage();
        }

        /// <summary>
        /// Offline income is 3% of the summed damage of bought balls per second of absence. For
        /// example, a damage total of 100 gives 3 per second, and 1000 seconds away gives 3000. The
        /// stored offline total is capped at 3 × 86400 = 259200.
        /// </summary>
        void CalculateOfflineDamage()
        {
            double commonBallDamage, prestigeBallDamage, damage;
            double percentPerSecond = 0.03;
            double incomePerSecond;
            double elapsedSeconds;
            commonBallDamage = ballPanels.Where(x => x.Ball.Level > 0).Sum(x => x.Ball.GetDamage());
            prestigeBallDamage = ballPrestigePanels.Where(x => x.Ball.Level > 0).Sum(x => x.Ball.GetDamage());
            elapsedSeconds = (DateTime.Now - ProgressManager.ProgressData.lastInGame).TotalSeconds;
            if (elapsedSeconds < 1)
                elapsedSeconds = 0;

            incomePerSecond = commonBallDamage + prestigeBallDamage;

            incomePerSecond = incomePerSecond * percentPerSecond;

            damage = elapsedSeconds * incomePerSecond;

            // A negative gap, such as a clock moved back, gives zero. Otherwise the amount is
            // trimmed so the stored offline money doesn't exceed one day's income. If that total
            // is already at the cap, the trimmed amount is zero or less and nothing is added.
            if (damage < 0)
                damage = 0;
            else if (damage + ProgressManager.ProgressData.OfflineAccumulatedMoney > incomePerSecond * SecondsInDay)
                damage = incomePerSecond * SecondsInDay - ProgressManager.ProgressData.OfflineAccumulatedMoney;

            if (damage > 0)
            {
                ProgressManager.AddOfflineAccumulatedMoney(damage);
                uiManager.ShowOfflineAccumulatedPanel();
            }
        }

        /// <summary>
        /// Returns the largest id among bought common balls; LINQ's Max throws if no common ball
        /// has a level above zero.
        /// </summary>
        public int GetHighestUnlockedId()
        {
            return ballPanels.Select(x => x.Ball).Where(x => x.Level != 0).Max(x => x.Id);
        }

        /// <summary>
        /// Wipes common progress (money, accumulated money, level and common ball levels), hides
        /// and resets every common ball to level 0, and then upgrades the chosen prestige ball.
        /// Prestige levels are kept.
        /// </summary>
        public void PrestigeBallUnlocked(int prestigeBallId)
        {
            ProgressManager.ResetProgressData();
            uiManager.InitializeUI();
            floor.ResetFloor();
            uiManager.ResetCommonContentPosition();
            for (int i = 0; i < ballPanels.Count; i++)
            {
                ballPanels[i].Ball.gameObject.SetActive(false);
                ballPanels[i].Ball.Setup(i, balls[i], 0);
                // Only the first panel, the tutorial ball, gets an active button, which restarts
                // the unlock chain.
                ballPanels[i].Setup(balls[i], ballPanels[i].Ball, i == 0, UpdatePanels, commonScrollRect);
            }
            // Single throws unless exactly one prestige panel has this id.
            var unlockedPanel = ballPrestigePanels.Single(x => x.Ball.Id == prestigeBallId);
            unlockedPanel.RemoveButton();
            unlockedPanel.Upgrade();
            UpdatePanels();
        }

        /// <summary>
        /// Clears all prestige markers and then, for each bought prestige ball in list order, marks
        /// the panels its calculation type affects.
        /// </summary>
        public void UpdatePrestigeAffection()
        {
            foreach (var panel in ballPanels)
                panel.RemovePrestigeAffections();
            foreach (var panel in ballPrestigePanels)
                panel.RemovePrestigeAffections();

            var upgradedPanels = ballPrestigePanels.Select(x => x.Ball);

            foreach (var ballPrestige in upgradedPanels)
            {
                // This break leaves the foreach, so processing stops at the first unbought
                // prestige ball; the breaks inside the switch only leave the switch.
                if (ballPrestige.Level == 0)
                    break;
                switch (ballPrestige.CalculationType)
                {
                    case CalculationType.ThirdHighest:
                        var panelsWithLevel = ballPanels.Where(x => x.Ball.Level > 0).ToList();
                        if (panelsWithLevel.Count == 0)
                            break;
                        // Indexes ballPanels directly at count minus 3. For example, 5 bought
                        // balls give index 2, and fewer than 3 give index 0.
                        var panelIndex = Mathf.Max(0, panelsWithLevel.Count - 3);
                        ballPanels[panelIndex].AddPrestigeAffection(ballPrestige.BallImage);
                        break;
                    case CalculationType.FourHighestSum:
                        panelsWithLevel = ballPanels.Where(x => x.Ball.Level > 0).ToList();
                        if (panelsWithLevel.Count == 0)
                            break;
                        // Reversing and taking four keeps the last four bought panels in list
                        // order. For example, 6 bought balls mark the panels at positions 5, 4, 3
                        // and 2 of that list.
                        if (panelsWithLevel.Count > 4)
                            panelsWithLevel = panelsWithLevel.Reverse<BallPanel>().Take(4).ToList();
                        foreach (var panel in panelsWithLevel)
                            panel.AddPrestigeAffection(ballPrestige.BallImage);
                        break;
                    case CalculationType.AllBallsSum:
                        panelsWithLevel = ballPanels.Where(x => x.Ball.Level > 0).ToList();
                        foreach (var panel in panelsWithLevel)
                            panel.AddPrestigeAffection(ballPrestige.BallImage);
                        break;
                    case CalculationType.HighestBall:
                        panelsWithLevel = ballPanels.Where(x => x.Ball.Level > 0).ToList();
                        if (panelsWithLevel.Count == 0)
                            break;
                        panelsWithLevel.Last().AddPrestigeAffection(ballPrestige.BallImage);
                        break;
                    case CalculationType.AllPrestigeSum:
                        // Marks every other bought prestige panel, leaving out the prestige ball
                        // being processed.
                        panelsWithLevel = ballPrestigePanels.Where(x => x.Ball.Level > 0 && x.Ball != ballPrestige).ToList();
                        foreach (var panel in panelsWithLevel)
                            panel.AddPrestigeAffection(ballPrestige.BallImage);
                        break;
                    default:
                        break;
                }
            }
        }

    }
}
