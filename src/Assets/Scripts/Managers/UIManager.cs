/*
 * Keeps the on-screen UI in step with ProgressManager.ProgressData and plays the game's UI
 * animations: header labels for level, money and collectable money, a rolling DPS readout,
 * floating damage and combo texts, the offline-earnings panel, the prestige popup, and the
 * level-passed and perfect effects. Other code calls the public methods after game state changes,
 * and each method reads the current values from ProgressData when it runs. Awake finds the
 * GameManager and BallManager in the scene, Start fills every header label, and Update trims the
 * damage queue that DamageDealt fills, refreshes the collect button and handles Escape. Temporary
 * text objects are created under tempTextContainerTransform and destroyed when their DOTween
 * animations finish.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Balls;
using Assets.Scripts.Tools;
using DG.Tweening;
using FantomLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Managers
{
    public class UIManager : MonoBehaviour
    {
        [SerializeField] private Text timerText;

        [SerializeField] private Text DPSText;

        [Header("Header")] [SerializeField] private Text levelText;

        [SerializeField] private Text moneyText;

        [SerializeField] private Slider levelSlider;
        [SerializeField] private Button collectButton;

        [SerializeField] private Text collectText;

        [SerializeField] private TMP_FontAsset temporaryTextFont;

        [SerializeField] private AnimationCurve collectAnimationCurve;

        [SerializeField] private Transform floorMoneySpawnTransform;

        [SerializeField] private AnimationCurve floorMoneyAnimationCurve;

        [Header("Footer")] [SerializeField] private HorizontalLayoutGroup ballsHorizontalGroup;

        [SerializeField] private BallPanel ballPanelPrefab;

        [SerializeField] private Toggle commonToggle;

        [SerializeField] private ScrollRect commonScrollRect;

        [SerializeField] private ScrollRect prestigeScrollRect;

        [Space] [SerializeField] private HorizontalLayoutGroup prestigeBallsHorizontalGroup;

        [Header("Offline")] [SerializeField] private GameObject offlineCanvas;

        [SerializeField] private Text offlineAmountText;

        [SerializeField] private Button offlineClaimButton;

        [Header("In Game Window")] [SerializeField]
        private Transform tempTextContainerTransform;

        [SerializeField] private Color commonColor;

        [SerializeField] private Color comboColor;

        [SerializeField] private Color perfectColor;

        [SerializeField] private Text perfectText;

        [SerializeField] private List<string> perfectTexts;

        [SerializeField] private CanvasGroup levelPassedCanvasGroup;

        [SerializeField] private Text levelPassedNumberText;

        [Header("Prestige Popup")] [SerializeField]
        private GameObject prestigeCanvasGameobject;

        [SerializeField] private CanvasGroup prestigeCanvasGroup;

        [SerializeField] private Image prestigeBallImage;

        [SerializeField] private Text prestigeBallDescription;

        [SerializeField] private Button prestigeButton;

        [SerializeField] private Button notYetButton;

        [SerializeField] private YesNoDialogController exitDialog;
        
        /// <summary>
        /// Holds damage events in arrival order; DamageDealt stamps each with DateTime.Now, so the
        /// oldest entry is always at the front, which the trimming loop in Update relies on.
        /// </summary>
        private Queue<DamageInfo> damageInfoQueue = new Queue<DamageInfo>();
        private GameManager gameManager;
        private BallManager ballManager;
        private int starsSelected = 0;

        private void Awake()
        {
            // Looked up in Awake so the references exist before Start and before other objects
            // call into this manager.
            gameManager = FindObjectOfType<GameManager>();
            ballManager = FindObjectOfType<BallManager>();
        }

        private void Start()
        {
            InitializeUI();

            notYetButton.onClick.AddListener(ClosePrestigePopup);
        }

        private void Update()
        {
            // DPS is averaged over a 2-second window: hits of 100 and 300 inside the window give
            // (100 + 300) / 2 = 200 DPS.
            var interval = 2d;
            if (damageInfoQueue.Count > 0)
            {
                // Drops entries older than the window from the front; the break below is needed
                // because Peek on an empty queue throws.
                while (damageInfoQueue.Peek().timeStamp.AddSeconds(interval) < System.DateTime.Now)
                {
                    damageInfoQueue.Dequeue();
                    if (damageInfoQueue.Count == 0)
                    {
                        break;
                    }
                }
                // Runs only when the queue had entries at the start of the frame, so once
                // everything expires the label shows a zero sum for one frame and then keeps that
                // text until new damage arrives.
                DPSText.text = "DPS: " + damageInfoQueue.Sum(x => x.damage / interval).ShortenDigits();
            }

            // Polled every frame so the collect button and amount follow AccumulatedMoney changes
            // made by other code.
            UpdateCollect();

            if (Input.GetKeyDown(KeyCode.Escape))
                EscapeButtonPressed();
        }

        public void EscapeButtonPressed()
        {
            // Escape closes an open prestige popup first and asks about quitting only when no
            // popup is showing.
            if (prestigeCanvasGameobject.activeSelf)
            {
                ClosePrestigePopup();
            }
            else
            {
                exitDialog.Show();
            }
        }

        public void ExitGame()
        {
            Application.Quit();
        }

        #region Data Management

        /// <summary>
        /// Fills every header element from the saved progress; called from Start and callable again
        /// after progress is replaced.
        /// </summary>
        public void InitializeUI()
        {
            UpdateLevel();
            UpdateLevelBar();
            UpdateMoney(false);
            UpdateCollect();
        }

        #region Header

        /// <summary>
        /// With animate set, the label flashes gold and grows to 1.4x over 0.1s, then returns to
        /// white and 1x; killing the "UpdateMoney" id first stops an earlier flash so repeated
        /// calls don't stack, and it also stops the scale tween from AnimateMoneyText, which shares
        /// that id.
        /// </summary>
        public void UpdateMoney(bool animate = false)
        {
            moneyText.text = "$ " + ProgressManager.ProgressData.Money.ShortenDigits();
            if (animate)
            {
                DOTween.Kill("UpdateMoney");
                moneyText.DOColor(new Color(1, 0.843f, 0), 0.1f).SetEase(Ease.Linear)
                    .OnComplete(() => moneyText.DOColor(Color.white, 0.1f)).SetId("UpdateMoney");
                moneyText.transform.DOScale(1.4f, 0.1f).SetEase(Ease.Linear)
                    .OnComplete(() => moneyText.transform.DOScale(1f, 0.1f)).SetId("UpdateMoney");
            }
        }

        /// <summary>
        /// Horizontal scrolling is switched off during the 0.5s snap back to the start so a drag
        /// can't fight the tween, and is switched on again when it completes.
        /// </summary>
        public void ResetCommonContentPosition()
        {
            commonToggle.isOn = true;
            commonScrollRect.horizontal = false;
            commonScrollRect.content.DOAnchorPos(Vector2.zero, 0.5f)
                .OnComplete(() => commonScrollRect.horizontal = true);
        }

        public void AnimateMoneyText(float scale)
        {
            DOTween.Kill("UpdateMoney");
            // SetUpdate(true) makes the scale tween run on unscaled time, so it still plays when
            // Time.timeScale is slowed or zero.
            moneyText.transform.DOScale(scale, 0.1f).SetEase(Ease.Linear).SetId("UpdateMoney")
                .SetUpdate(true);
        }

        public void UpdateLevelBar()
        {
            // The slider is filled inversely to progress: a LevelProgress of 0.25 gives a slider
            // value of 0.75.
            levelSlider.value = 1 - ProgressManager.ProgressData.LevelProgress;
        }

        public void UpdateLevel()
        {
            levelText.text = "Lvl " + ProgressManager.ProgressData.Level;
        }

        public void UpdateCollect()
        {
            // The button is disabled only when the amount is exactly zero.
            collectButton.interactable = ProgressManager.ProgressData.AccumulatedMoney != 0;
            collectText.text = ProgressManager.ProgressData.AccumulatedMoney.ShortenDigits();
        }

        public void UpdateTimer()
        {
            // The "n2" format gives two decimals with group separators in the current culture,
            // e.g. 1234.5 becomes "1,234.50" under an English culture.
            timerText.text = "Time spent ingame: " + ProgressManager.ProgressData.timeSpentInGame.ToString("n2");
        }

        #endregion

        #region BallPanel

        /// <summary>
        /// Prestige balls get their panel in the prestige row with the prestige scroll rect; every
        /// other ball type goes to the common row. The panel is returned so the caller can keep and
        /// update it.
        /// </summary>
        public BallPanel GenerateBallPanel(BallScriptableObject ballAsset, Ball ball, bool interactable,
            System.Action action)
        {
            BallPanel ballPanel = null;
            if (ballAsset.ballType == BallType.Prestige)
            {
                ballPanel = Instantiate(ballPanelPrefab, prestigeBallsHorizontalGroup.transform);
                ballPanel.Setup(ballAsset, ball, interactable, action, prestigeScrollRect);
            }
            else
            {
                ballPanel = Instantiate(ballPanelPrefab, ballsHorizontalGroup.transform);
                ballPanel.Setup(ballAsset, ball, interactable, action, commonScrollRect);
            }

            return ballPanel;
        }

        #endregion

        #region CollectOfflineMoney

        public void ShowOfflineAccumulatedPanel()
        {
            // Alpha and the claim button are reset because CollectOfflineMoney fades the panel to
            // 0 and disables the button, so a second showing must undo both.
            offlineCanvas.GetComponent<CanvasGroup>().alpha = 1;
            offlineClaimButton.interactable = true;
            offlineCanvas.SetActive(true);
            offlineAmountText.text = ProgressManager.ProgressData.OfflineAccumulatedMoney.ShortenDigits();
        }

        public void CollectOfflineMoney(int multiplier)
        {
            // Disabled first so another tap during the fade can't claim the money twice.
            offlineClaimButton.interactable = false;
            ProgressManager.CollectOfflineAccumulatedMoney(multiplier);
            // Unscaled time lets the fade finish and hide the panel even while Time.timeScale is
            // zero.
            offlineCanvas.GetComponent<CanvasGroup>().DOFade(0, 0.5f).SetUpdate(true)
                .OnComplete(() => { offlineCanvas.SetActive(false); });
            UpdateMoney(true);
        }

        #endregion

        #region CollectMoney

        /// <summary>
        /// Flies the amount as text from the floor spawn point to the collect label; the money is
        /// only added through GameManager.AccumulateMoney when the flight ends, so the collect
        /// figure rises as the text lands.
        /// </summary>
        public void CollectFloorMoney(double amount)
        {
            var textGO = new GameObject();
            var rectTransform = textGO.AddComponent<RectTransform>();
            rectTransform.SetParent(tempTextContainerTransform);
            var textMesh = textGO.AddComponent<TextMeshProUGUI>();

            rectTransform.localScale = Vector3.one;
            // A 200 by 200 box with auto-sizing between 10 and 70 lets longer shortened amounts
            // shrink to fit.
            rectTransform.sizeDelta = Vector2.one * 200;
            rectTransform.position = floorMoneySpawnTransform.position;
            textMesh.enableAutoSizing = true;
            textMesh.fontSizeMin = 10;
            textMesh.fontSizeMax = 70;
            textMesh.text = amount.ShortenDigits();
            textMesh.font = temporaryTextFont;
            textMesh.alignment = TextAlignmentOptions.Center;

            // The path bends through a point halfway across and 0.75 units below the collect
            // label: spawn x = -2 and label x = 4 give distance 6 and a waypoint x of 1, then the
            // path ends on the label.
            var distance = collectText.transform.position.x - floorMoneySpawnTransform.position.x;
            var movePath = new Vector3[2]
            {
                new Vector3(collectText.transform.position.x - distance / 2, collectText.transform.position.y - 0.75f),
                collectText.transform.position
            };

            rectTransform.DOPath(movePath, 0.5f, PathType.Linear,
                    PathMode.Full3D, 10)
                .SetEase(floorMoneyAnimationCurve).OnComplete(() =>
                {
                    gameManager.AccumulateMoney(amount);
                    // Two yoyo loops scale the label to 1.2 and back once as the money lands.
                    collectText.transform.DOScale(1.2f, 0.2f).SetLoops(2, LoopType.Yoyo);
                    // The text fades over 0.2s and its GameObject is destroyed when the fade
                    // completes.
                    textMesh.DOColor(Color.clear, 0.2f).OnComplete(() => { Destroy(textGO); });
                });
        }

        public void CollectMoney(int multiplier)
        {
            // Read before CollectAccumulatedMoney so the flying text uses the amount from before
            // collection: multiplier 2 with 150 accumulated shows 300.
            var amount = multiplier * ProgressManager.ProgressData.AccumulatedMoney;
            ProgressManager.CollectAccumulatedMoney(multiplier);
            UpdateCollect();
            var textGO = new GameObject();
            var rectTransform = textGO.AddComponent<RectTransform>();
            rectTransform.SetParent(tempTextContainerTransform);
            var textMesh = textGO.AddComponent<TextMeshProUGUI>();

            rectTransform.localScale = Vector3.one;
            rectTransform.sizeDelta = Vector2.one * 200;
            rectTransform.position = collectText.transform.position;
            textMesh.enableAutoSizing = true;
            textMesh.fontSizeMin = 10;
            textMesh.fontSizeMax = 70;
            textMesh.text = amount.ShortenDigits();
            textMesh.font = temporaryTextFont;
            textMesh.alignment = TextAlignmentOptions.Center;

            // The money label is refreshed only when the text reaches it, so the header total
            // changes as the flight ends.
            rectTransform.DOMove(moneyText.transform.position, 0.5f).SetEase(collectAnimationCurve).OnComplete(() =>
            {
                UpdateMoney(true);
                textMesh.DOColor(Color.clear, 0.2f).OnComplete(() => { Destroy(textGO); });
            });
        }

        #endregion

        #region In Game UI

        /// <summary>
        /// Only records the hit; Update turns the queued records into the DPS figure.
        /// </summary>
        public void DamageDealt(double damage)
        {
            var newDamageInfo = new DamageInfo();
            newDamageInfo.damage = damage;
            newDamageInfo.timeStamp = System.DateTime.Now;
            damageInfoQueue.Enqueue(newDamageInfo);
        }

        public void SpawnDamageText(Ball ball, double damage)
        {
            var textGO = new GameObject();
            textGO.transform.SetParent(tempTextContainerTransform);
            var textMesh = textGO.AddComponent<TextMeshPro>();

            textMesh.text = damage.ShortenDigits();
            textMesh.font = temporaryTextFont;
            // Font size ranks the ball: prestige balls get 960, the highest unlocked ball 768,
            // balls more than two ids below it 384, the rest 576. With highest id 10, id 10 gets
            // 768, ids 8 and 9 get 576, id 7 and below get 384.
            if (ball.BallType == BallType.Prestige)
            {
                textMesh.fontSize = 960;
            }
            else
            {
                int highestUnlockedId = ballManager.GetHighestUnlockedId();
                if (ball.Id == highestUnlockedId)
                {
                    textMesh.fontSize = 768;
                }
                else if (ball.Id < highestUnlockedId - 2)
                {
                    textMesh.fontSize = 384;
                }
                else
                {
                    textMesh.fontSize = 576;
                }
            }
            textMesh.autoSizeTextContainer = true;
            textMesh.alignment = TextAlignmentOptions.Center;

            // States without a case here keep the default text color.
            switch (ball.BallState)
            {
                case BallState.Common:
                    textMesh.color = commonColor;
                    break;
                case BallState.Combo:
                    textMesh.color = comboColor;
                    break;
                case BallState.Perfect:
                    textMesh.color = perfectColor;
                    break;
            }

            var position = ball.transform.position;
            // Z is zeroed so the text sits on the UI plane rather than at the ball's depth.
            position.z = 0f;
            textGO.transform.position = position;
            textGO.GetComponent<RectTransform>().localScale = Vector3.one;
            // The InExpo ease keeps the text nearly opaque for most of the second and drops it at
            // the end.
            textMesh.DOColor(Color.clear, 1f).SetEase(Ease.InExpo);
            StartCoroutine(RepositionText(textGO.GetComponent<RectTransform>()));
        }

        public void SpawnStringText(Vector3 position, BallState ballState)
        {
            // Common hits produce no label; only Combo ("2x") and Perfect ("3x") do.
            if (ballState == BallState.Common) return;
            var textGO = new GameObject();
            textGO.transform.SetParent(tempTextContainerTransform);
            var textMesh = textGO.AddComponent<TextMeshPro>();

            textMesh.font = temporaryTextFont;
            textMesh.fontSize = 2;
            textMesh.autoSizeTextContainer = true;
            textMesh.alignment = TextAlignmentOptions.Center;
            switch (ballState)
            {
                case BallState.Combo:
                    textMesh.text = "2x";
                    textMesh.color = comboColor;
                    break;
                case BallState.Perfect:
                    textMesh.text = "3x";
                    textMesh.color = perfectColor;
                    break;
            }

            position.z = 0f;
            textGO.transform.position = position;
            textMesh.DOColor(Color.clear, 1f).SetEase(Ease.InExpo);
            StartCoroutine(RepositionText(textGO.GetComponent<RectTransform>()));
        }

        private IEnumerator RepositionText(RectTransform rectTransform)
        {
            // Waits one frame so autoSizeTextContainer has sized the rect before its width is
            // read.
            yield return 0;

            var x = rectTransform.anchoredPosition.x;
            var y = rectTransform.anchoredPosition.y;
            var textMesh = rectTransform.GetComponent<TextMeshPro>();

            var width = rectTransform.rect.width;
            var screenWidthInPixels = Screen.width;

            // Clamps the text so its whole width stays inside a span of half the screen width
            // either side of zero: with Screen.width 1080, width 200 and x = -500, the left edge
            // at -600 is past -540, so x becomes 100 - 540 = -440.
            if (x < 0f)
            {
                // it's out of the left border
                if (-screenWidthInPixels / 2f > x - width / 2f)
                {
                    x = width / 2f - screenWidthInPixels / 2f;
                }
            }
            else if (x > 0f)
            {
                // it's out of the right border
                if (screenWidthInPixels / 2f < x + width / 2f)
                {
                    x = -width / 2f + screenWidthInPixels / 2f;
                }
            }

            rectTransform.anchoredPosition = new Vector2(x, y);

            // The text rises one world unit over 1s, matching its 1s fade, and is destroyed when
            // the move ends.
            rectTransform.DOMove(rectTransform.position + new Vector3(0, 1, 0), 1f).OnComplete(() =>
            {
                Destroy(rectTransform.gameObject);
            });
        }

        #endregion

        #region Prestige Popup

        /// <summary>
        /// Listeners are added on every showing and captured with this panel, so clicking prestige
        /// closes the popup and then unlocks this panel's ball id; ClosePrestigePopup removes them
        /// again so they don't accumulate across showings.
        /// </summary>
        public void ShowPrestigePopup(BallPanel ballPanel)
        {
            prestigeCanvasGameobject.SetActive(true);
            prestigeCanvasGroup.alpha = 0;
            prestigeCanvasGroup.DOFade(1, 0.3f);
            prestigeBallImage.sprite = ballPanel.Ball.BallImage;
            prestigeBallDescription.text = ballPanel.Ball.Description;
            prestigeButton.interactable = true;
            notYetButton.interactable = true;
            prestigeButton.onClick.AddListener(ClosePrestigePopup);
            prestigeButton.onClick.AddListener(() => { ballManager.PrestigeBallUnlocked(ballPanel.Ball.Id); });
        }

        public void ClosePrestigePopup()
        {
            // Buttons are disabled at once so nothing can be clicked during the 0.3s fade; the
            // canvas is deactivated only after the fade completes.
            prestigeCanvasGroup.DOFade(0, 0.3f).OnComplete(() => { prestigeCanvasGameobject.SetActive(false); });
            prestigeButton.interactable = false;
            notYetButton.interactable = false;
            prestigeButton.onClick.RemoveAllListeners();
        }

        #endregion

        #region Effects

        public void ShowPerfectText(bool firstTime)
        {
            // The first perfect always shows "Perfect!"; later ones pick a random entry, since the
            // integer Random.Range excludes the upper bound and so yields a valid index for a
            // non-empty list.
            perfectText.text = firstTime ? "Perfect!" : perfectTexts[UnityEngine.Random.Range(0, perfectTexts.Count)];
            perfectText.color = Color.white;

            var rectTransform = perfectText.GetComponent<RectTransform>();
            // An angle between -180 and 0 degrees puts the start point on the lower half circle at
            // radius 50 to 100, e.g. -90 degrees and radius 80 start at (0, -80), before the text
            // slides to the centre in 0.2s.
            var rad = Mathf.Deg2Rad * UnityEngine.Random.Range(-180f, 0f);

            rectTransform.anchoredPosition =
                new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * UnityEngine.Random.Range(50f, 100f);
            rectTransform.DOAnchorPos(Vector2.zero, 0.2f);
            perfectText.DOColor(Color.clear, 1.5f).SetEase(Ease.InExpo);
        }

        public void ShowLevelPassed()
        {
            levelPassedCanvasGroup.DOFade(1, 0.2f).SetUpdate(true);
            // The number shown is one less than the stored Level: a Level of 5 displays 4.
            levelPassedNumberText.text = (ProgressManager.ProgressData.Level - 1).ToString();

            // After one unscaled second, Time.timeScale is tweened from its current value to 1
            // over 0.2s; both the delay and the tween use unscaled time, because scaled timers
            // would stall while timeScale is low or zero.
            DOVirtual.DelayedCall(1, () => { DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 1, 0.2f).SetUpdate(true); }).SetUpdate(true);
            DOVirtual.DelayedCall(1, () => { levelPassedCanvasGroup.DOFade(0, 0.2f).SetUpdate(true); }).SetUpdate(true);
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// One DamageDealt record: the damage amount and the local time it was dealt, used for the DPS
    /// window.
    /// </summary>
    public class DamageInfo
    {
        public double damage = 0;
        public System.DateTime timeStamp;
    }
}
