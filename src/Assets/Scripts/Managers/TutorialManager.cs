/*
 * Runs a staged first-play tutorial whose progress is saved as an integer under the
 * "TutorialStage" PlayerPrefs key, so a restarted game resumes at the saved stage. Each stage dims
 * the screen with a fading overlay, lifts one target above it by giving it a canvas with
 * overrideSorting and sortingOrder 10, points a hand at it and sets a caption. InitiateSequence
 * sets up a stage directly, or for Claim and Upgrade clears isOn so Update waits until the player
 * has enough money. Click handlers, and the ball trigger for the string step, unhook themselves,
 * undo the highlight and call TutorialStagePassed, which saves the next stage and sets it up. At
 * Passed, the hand, the overlay and this object are destroyed.
 */
using Assets.Scripts.Balls;
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Managers {
    /// <summary>
    /// Manages tutorial in the game.
    /// </summary>
    public class TutorialManager : MonoBehaviour {
        /// <summary>
        /// Set in Awake by whichever instance wakes last.
        /// </summary>
        public static TutorialManager instance;
        [SerializeField] private Canvas tutorialBallPanelCanvas;
        [SerializeField] private Transform tutorialBallPanelBuyTransform;
        [SerializeField] private Button tutorialBallPanelBuyButton;
        [SerializeField] private Toggle commonBallsToggle;
        [SerializeField] private RectTransform commonBallsContent;
        [SerializeField] private Canvas claimCanvas;
        [SerializeField] private Transform claimTransform;
        [SerializeField] private Button claimButton;
        [SerializeField] private CanvasGroup fadeCanvasGroup;
        [SerializeField] private Image fadeImage;
        [SerializeField] private Text tutorialText;
        [SerializeField] private Transform tutorialHandTransform;
        [SerializeField] private Transform stringTransform;
        [SerializeField] private BoxCollider2D triggerCollider;
        [SerializeField] private ScrollRect ballsScrollRect;

        /// <summary>
        /// Read from prefs in Start and advanced only by TutorialStagePassed.
        /// </summary>
        private TutorialStage tutorialStage;
        /// <summary>
        /// Set by SetTutorialBall; the Upgrade stage compares money with this panel's ball price.
        /// </summary>
        private BallPanel tutorialBallPanel;

        /// <summary>
        /// While false, Update may show a pending Claim or Upgrade stage and OnTriggerEnter2D may
        /// start the string step. Each of them sets it to true, so its setup runs only once.
        /// </summary>
        private bool isOn;

        private void Awake() {
            instance = this;
        }

        /// <summary>
        /// The stage setup uses panel references that SetTutorialBall replaces, so it waits two
        /// frames instead of running in the first frame.
        /// </summary>
        private IEnumerator Start() {
            yield return null;
            yield return null;
            tutorialStage = (TutorialStage)PlayerPrefs.GetInt("TutorialStage", 0);
            // A finished tutorial removes its hand, its overlay and this object at once, without
            // showing anything.
            if (tutorialStage == TutorialStage.Passed) {
                Destroy(tutorialHandTransform.gameObject);
                Destroy(fadeCanvasGroup.gameObject);
                Destroy(gameObject);
            } else {
                InitiateSequence();
            }
        }

        private void Update() {
            if (!isOn) {
                if (tutorialStage == TutorialStage.Claim) {
                    // Claim waits until at least 10 money has accumulated, checking again every
                    // frame.
                    if (ProgressManager.ProgressData.AccumulatedMoney < 10.0) {
                        return;
                    }
                    // The String stage turned raycast blocking off. It is turned back on so that,
                    // through the overlay, only the sorted-up claim button can be clicked.
                    fadeImage.raycastTarget = true;
                    fadeCanvasGroup.interactable = true;
                    fadeCanvasGroup.blocksRaycasts = true;
                    fadeCanvasGroup.gameObject.SetActive(true);
                    // Killing by id first keeps an earlier fade-out from completing after this
                    // fade-in and deactivating the overlay.
                    DOTween.Kill("tutorial fade");
                    fadeCanvasGroup.DOFade(1f, 0.3f).SetId("tutorial fade");
                    claimButton.onClick.AddListener(ClaimClicked);
                    tutorialHandTransform.gameObject.SetActive(true);
                    tutorialHandTransform.position = claimTransform.position - Vector3.forward;
                    claimCanvas.overrideSorting = true;
                    claimCanvas.sortingOrder = 10;
                    tutorialText.text = "Claim your Earnings";
                    isOn = true;
                }
                if (tutorialStage == TutorialStage.Upgrade) {
                    // Checked every frame until the player can afford the tutorial ball.
                    if (ProgressManager.ProgressData.Money < tutorialBallPanel.Ball.GetPrice()) {
                        return;
                    }
                    fadeCanvasGroup.gameObject.SetActive(true);
                    DOTween.Kill("tutorial fade");
                    fadeCanvasGroup.DOFade(1f, 0.3f).SetId("tutorial fade");
                    // Invoking the listeners directly switches to the common balls tab even when
                    // the toggle is already on. The toggle is then locked and the list is scrolled
                    // back to its start.
                    commonBallsToggle.onValueChanged.Invoke(true);
                    commonBallsToggle.interactable = false;
                    commonBallsToggle.isOn = true;
                    commonBallsContent.anchoredPosition = Vector2.zero;
                    tutorialBallPanelBuyButton.onClick.AddListener(TutorialBallUpgradeClicked);
                    tutorialHandTransform.gameObject.SetActive(true);
                    // The String stage set the hand's scale to 0.35, so this stage sets its own
                    // scale.
                    tutorialHandTransform.localScale = Vector3.one * 0.2f;
                    tutorialHandTransform.position = tutorialBallPanelBuyTransform.position - Vector3.forward;
                    tutorialBallPanelCanvas.overrideSorting = true;
                    tutorialBallPanelCanvas.sortingOrder = 10;
                    tutorialText.text = "Upgrade your First Ball";
                    isOn = true;
                }
            }
        }

        /// <summary>
        /// Sets up the current stage. It is called from Start, and again through TurnOnNextStage
        /// after each advance.
        /// </summary>
        private void InitiateSequence() {
            switch (tutorialStage) {
            case TutorialStage.Start:
                // Horizontal scrolling of the balls list stays off until the upgrade click turns
                // it back on.
                ballsScrollRect.horizontal = false;
                fadeCanvasGroup.gameObject.SetActive(true);
                DOTween.Kill("tutorial fade");
                fadeCanvasGroup.DOFade(1f, 0.3f).SetId("tutorial fade");
                commonBallsToggle.onValueChanged.Invoke(true);
                commonBallsToggle.interactable = false;
                commonBallsToggle.isOn = true;
                commonBallsContent.anchoredPosition = Vector2.zero;
                tutorialBallPanelBuyButton.onClick.AddListener(TutorialBallClicked);
                // Pulses the buy button between scale 1 and 1.1 without end; TutorialBallClicked
                // kills this tween by its id.
                tutorialBallPanelBuyButton.transform.DOScale(1.1f, 0.7f).SetLoops(-1, LoopType.Yoyo).SetId("tutorialBallPanelBuyTransform scale");
                tutorialHandTransform.gameObject.SetActive(true);
                tutorialHandTransform.position = tutorialBallPanelBuyTransform.position - Vector3.forward;
                tutorialBallPanelCanvas.overrideSorting = true;
                tutorialBallPanelCanvas.sortingOrder = 10;
                tutorialText.text = "Buy your First Ball";
                break;
            case TutorialStage.String:
                // The overlay stops catching input so the player can reach the game while the hand
                // points at the string. The caption and fade are added later by OnTriggerEnter2D.
                fadeImage.raycastTarget = false;
                fadeCanvasGroup.interactable = false;
                fadeCanvasGroup.blocksRaycasts = false;
                triggerCollider.enabled = true;
                tutorialHandTransform.position = stringTransform.position - new Vector3(0f, 0.15f, 1f);
                tutorialHandTransform.localScale = Vector3.one * 0.35f;
                break;
            case TutorialStage.Claim:
                // Clearing isOn hands control to Update, which shows the stage once enough money
                // is available.
                isOn = false;
                break;
            case TutorialStage.Upgrade:
                isOn = false;
                break;
            case TutorialStage.Passed:
                AnalyticsManager.instance.TutorialPass();
                tutorialText.text = "Great! Go on!";
                DOTween.Kill("tutorial fade");
                // Fades in the closing caption, holds for 0.5 seconds, then fades out. The objects
                // are destroyed about 0.3 + 0.5 + 0.3 = 1.1 seconds after this stage starts.
                fadeCanvasGroup.DOFade(1f, 0.3f).SetId("tutorial fade").OnComplete(() => {
                    fadeCanvasGroup.DOFade(0f, 0.3f).SetDelay(0.5f).OnComplete(() => {
                        Destroy(tutorialHandTransform.gameObject);
                        Destroy(fadeCanvasGroup.gameObject);
                        Destroy(gameObject);
                    });
                });
                break;
            }
        }

        private void TurnOnNextStage() {
            InitiateSequence();
        }

        /// <summary>
        /// A Canvas and a GraphicRaycaster on the panel let it be drawn above the overlay through
        /// overrideSorting and still receive clicks. TutorialBallUpgradeClicked removes both.
        /// </summary>
        public void SetTutorialBall(BallPanel ballPanel) {
            tutorialBallPanel = ballPanel;
            tutorialBallPanelBuyTransform = ballPanel.ChildImageTransform;
            tutorialBallPanelBuyButton = ballPanel.BuyButton;
            tutorialBallPanelCanvas = ballPanel.gameObject.AddComponent<Canvas>();
            ballPanel.gameObject.AddComponent<GraphicRaycaster>();
        }

        private void TutorialBallClicked() {
            tutorialHandTransform.gameObject.SetActive(false);
            // Removing the listener keeps later buys from running this step again.
            tutorialBallPanelBuyButton.onClick.RemoveListener(TutorialBallClicked);
            DOTween.Kill("tutorialBallPanelBuyTransform scale");
            tutorialBallPanelBuyButton.transform.DOScale(1f, 0.3f);
            DOTween.Kill("tutorial fade");
            // The overlay is deactivated only when the fade ends. The id lets the next stage's
            // fade cancel this one.
            fadeCanvasGroup.DOFade(0f, 0.3f).OnComplete(() => fadeCanvasGroup.gameObject.SetActive(false)).SetId("tutorial fade");
            TutorialStagePassed();
            tutorialBallPanelCanvas.overrideSorting = false;
            tutorialBallPanelCanvas.sortingOrder = 0;
        }

        private void TutorialBallUpgradeClicked() {
            tutorialHandTransform.gameObject.SetActive(false);
            tutorialBallPanelBuyButton.onClick.RemoveListener(TutorialBallUpgradeClicked);
            DOTween.Kill("tutorial fade");
            fadeCanvasGroup.DOFade(0f, 0.3f).OnComplete(() => fadeCanvasGroup.gameObject.SetActive(false)).SetId("tutorial fade");
            TutorialStagePassed();
            // Restores the horizontal scrolling that the Start stage turned off.
            ballsScrollRect.horizontal = true;
            // GraphicRaycaster requires a Canvas, so it is destroyed before the canvas itself.
            Destroy(tutorialBallPanelCanvas.GetComponent<GraphicRaycaster>());
            Destroy(tutorialBallPanelCanvas);
        }

        private void ClaimClicked() {
            tutorialHandTransform.gameObject.SetActive(false);
            claimButton.onClick.RemoveListener(ClaimClicked);
            DOTween.Kill("tutorial fade");
            fadeCanvasGroup.DOFade(0f, 0.3f).OnComplete(() => fadeCanvasGroup.gameObject.SetActive(false)).SetId("tutorial fade");
            TutorialStagePassed();
            // Removes the raycaster first, then the canvas, which drops the claim button back to
            // normal sorting.
            Destroy(claimCanvas.GetComponent<GraphicRaycaster>());
            Destroy(claimCanvas);
        }

        public void TutorialStagePassed() {
            // The stage is saved before the next one is set up, so quitting in the middle of a
            // stage resumes at that stage.
            PlayerPrefs.SetInt("TutorialStage", (int)++tutorialStage);
            TurnOnNextStage();
        }

        private void OnTriggerEnter2D(Collider2D collision) {
            // Only the first ball to enter starts the string part; the Claim stage clears isOn.
            if (isOn) return;
            isOn = true;
            tutorialHandTransform.gameObject.SetActive(true);
            fadeCanvasGroup.gameObject.SetActive(true);
            DOTween.Kill("tutorial fade");
            fadeCanvasGroup.DOFade(1f, 0.3f).SetId("tutorial fade");
            tutorialText.text = "Tap to Activate the string";
            // Eases Time.timeScale to 0.01 over 0.1 seconds, nearly freezing play while the
            // caption shows.
            DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 0.01f, 0.1f);
            // The delayed call ignores timeScale, so the step ends after 2 real seconds despite
            // the slowdown.
            DOVirtual.DelayedCall(2f, TurnOffStringTutorialPart, true);
        }

        private void TurnOffStringTutorialPart() {
            tutorialHandTransform.gameObject.SetActive(false);
            // Eases game speed back to normal.
            DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 1f, 0.1f);
            TutorialStagePassed();
            // TutorialStagePassed has just cleared isOn for the Claim stage. The trigger is
            // disabled so that further balls cannot start this step again.
            triggerCollider.enabled = false;
            DOTween.Kill("tutorial fade");
            fadeCanvasGroup.DOFade(0f, 0.3f).OnComplete(() => fadeCanvasGroup.gameObject.SetActive(false)).SetId("tutorial fade");
        }
    }
}
