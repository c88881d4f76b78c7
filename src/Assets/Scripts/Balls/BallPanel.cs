/*
 * Shows and drives the shop row for one Ball: its level, damage, price or unlock level, progress
 * toward the next damage multiplier, and a pulsing notification. Setup picks the layout by ball
 * type and unlock state. It wires the auto-buy button to OnClick, which either opens the prestige
 * popup for a locked prestige ball or calls Upgrade. Upgrade rechecks money, asks the Ball to
 * upgrade itself, then refreshes the texts and animates the multiplier bar. UpdateUI and
 * UpdateInteractability refresh the row after money or level change without running Setup again.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Tools;
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Balls
{
    public class BallPanel : MonoBehaviour
    {
        public Ball Ball { get; private set; }

        public Transform ChildImageTransform => buttonChildImage.transform;
        public Button BuyButton => upgradeButton;
        /// <summary>
        /// Mirrors whether the notification is shown, so ToggleNotification can skip repeated
        /// requests.
        /// </summary>
        public bool IsNotificationOn { get; private set; }

        [SerializeField] private Text levelText;
        [SerializeField] private Image ballImage;
        [SerializeField] private RectTransform ballTransform;

        [SerializeField] private Text damageText;
        [SerializeField] private Text upgradeText;

        [SerializeField] private Button upgradeButton;

        [SerializeField] private Text descriptionText;
        [SerializeField] private ButtonAutoBuy autoBuy;

        [SerializeField] private CanvasGroup notificationCanvasGroup;
        [SerializeField] private Transform notificationIconTransform;

        [Header("Multiplier")]
        [SerializeField] private GameObject multiplierGameobject;
        [SerializeField] private Image multiplierBackgroundImage;
        [SerializeField] private TextMeshProUGUI backgroundMultiplierText;
        [SerializeField] private TextMeshProUGUI foregroundMultiplierText;
        [SerializeField] private GameObject multiplierPrefab;

        [Header("Prestige Affection")]
        [SerializeField] private RectTransform prestigeVerticalRectTransform;
        [SerializeField] private GameObject prestigeEffectPrefab;

        [Header("Button child")]
        [SerializeField] private Image buttonChildImage;
        [SerializeField] private Image buttonChildShadowImage;
        [SerializeField] private Sprite arrowSprite;
        [SerializeField] private Sprite arrowShadowSprite;
        [SerializeField] private Sprite lockSprite;
        [SerializeField] private Sprite lockShadowSprite;
        [SerializeField] private Color childImageCommonColor;
        [SerializeField] private Color childImageDisabledColor;

        private GameManager gameManager;
        private UIManager uiManager;
        private BallManager ballManager;

        private void Awake()
        {
            // Looks up the managers in the scene by type once. OnClick and Upgrade rely on them
            // being found.
            gameManager = FindObjectOfType<GameManager>();
            uiManager = FindObjectOfType<UIManager>();
            ballManager = FindObjectOfType<BallManager>();
        }

        /// <summary>
        /// Fills the row from the asset and the Ball. The interactable flag can disable buying
        /// regardless of money, and callback runs after OnClick on each auto-buy click.
        /// </summary>
        public void Setup(BallScriptableObject ballAsset, Ball ball, bool interactable, Action callback, ScrollRect parentScrollRect)
        {
            Ball = ball;

            ballImage.sprite = ballAsset.sprite;

            levelText.text = "Lvl. " + ball.Level.ToString();
            damageText.text = "Dmg " + TextConverter.ShortenDigits(ball.GetDamage());
            descriptionText.text = ballAsset.shortDescription;
            descriptionText.gameObject.SetActive(false);

            // Level 0 means not yet bought, so the button shows a lock instead of an arrow.
            buttonChildImage.sprite = ball.Level == 0 ? lockSprite : arrowSprite;
            buttonChildShadowImage.sprite = ball.Level == 0 ? lockShadowSprite : arrowShadowSprite;

            if (ballAsset.ballType == BallType.Prestige)
            {
                multiplierGameobject.SetActive(false);
                levelText.gameObject.SetActive(false);

                // An unlocked prestige ball is not bought again from this row. Its button
                // container is hidden, the description and damage are shown, and auto-buy is
                // removed, just as RemoveButton does.
                if (Ball.Level > 0)
                {
                    upgradeButton.transform.parent.gameObject.SetActive(false);
                    descriptionText.gameObject.SetActive(true);
                    damageText.gameObject.SetActive(true);
                    Destroy(autoBuy);
                }
                else
                {
                    damageText.gameObject.SetActive(false);
                    // A locked prestige ball shows the player level needed to open it instead of a
                    // price.
                    upgradeText.text = "Lvl. " + ballAsset.levelToOpen;
                    autoBuy.Setup(() =>
                    {
                        OnClick();
                        callback.Invoke();
                    }, parentScrollRect);
                }
            }
            else
            {
                upgradeText.text = TextConverter.ShortenDigits(ball.GetPrice());
                autoBuy.Setup(() =>
                {
                    OnClick();
                    callback.Invoke();
                }, parentScrollRect);

                // Kept invisible until the first purchase, when Upgrade fades it in.
                if (Ball.Level == 0)
                    multiplierGameobject.GetComponent<CanvasGroup>().alpha = 0;

                // The bar fills toward the next threshold. Once none are left, the whole
                // multiplier block is hidden.
                if (Ball.HasMultiplierLeft())
                {
                    multiplierBackgroundImage.fillAmount = Ball.GetNextMultiplierProgress();
                    string multiplierText = Ball.GetNextMultiplierText();
                    backgroundMultiplierText.text = multiplierText;
                    foregroundMultiplierText.text = multiplierText;
                }
                else
                {
                    multiplierGameobject.SetActive(false);
                }
            }

            // Setup checks money for both types, whereas UpdateInteractability checks the player
            // level for prestige balls.
            if (interactable && ProgressManager.ProgressData.Money >= Ball.GetPrice())
            {
                upgradeButton.interactable = true;
                // The notification highlights only affordable balls that have not been bought yet.
                ToggleNotification(Ball.Level == 0);
            }
            else
            {
                upgradeButton.interactable = false;
                ToggleNotification(false);
            }

            // The child icon tint follows only the interactable flag, not money.
            buttonChildImage.color = interactable ? childImageCommonColor : childImageDisabledColor;
        }

        private void OnClick()
        {
            // A locked prestige ball is opened through the popup, which receives this panel. Every
            // other case upgrades directly.
            if (Ball.BallType == BallType.Prestige && Ball.Level == 0)
                uiManager.ShowPrestigePopup(this);
            else
                Upgrade();
        }

        public void RemovePrestigeAffections()
        {
            // Destroys the game object of each Image found under the container, which clears the
            // icons added by AddPrestigeAffection.
            foreach (Image image in prestigeVerticalRectTransform.GetComponentsInChildren<Image>())
                Destroy(image.gameObject);
        }

        public void AddPrestigeAffection(Sprite prestigeEffect)
        {
            // Each call adds one more icon to the container, and RemovePrestigeAffections clears
            // them.
            GameObject prestigeImage = Instantiate(prestigeEffectPrefab, prestigeVerticalRectTransform);
            prestigeImage.GetComponent<Image>().sprite = prestigeEffect;
        }

        public void Upgrade()
        {
            // When the current price exceeds the money, nothing happens and no message is shown.
            if (ProgressManager.ProgressData.Money >= Ball.GetPrice())
            {
                ballTransform.DOScale(1.2f, 0.1f).OnComplete(() =>
                {
                    ballTransform.DOScale(1f, 0.1f);
                });

                buttonChildImage.sprite = arrowSprite;
                buttonChildShadowImage.sprite = arrowShadowSprite;

                // Makes the ball active in play, then plays its size pop.
                Ball.gameObject.SetActive(true);
                Ball.Scale();

                if (Ball.BallType == BallType.Prestige)
                    damageText.gameObject.SetActive(true);

                // Level is read before Ball.Upgrade increments it, so this is true only on the
                // first purchase. That purchase fades in the block Setup left at alpha 0.
                if (Ball.Level == 0)
                    multiplierGameobject.GetComponent<CanvasGroup>().DOFade(1, 0.5f);

                // Ball.Upgrade subtracts the price and raises Level, and everything below reads
                // the new level.
                Ball.Upgrade();
                ballManager.UpdatePrestigeAffection();

                if (Ball.HasMultiplierLeft())
                {
                    float progress = Ball.GetNextMultiplierProgress();
                    multiplierBackgroundImage.fillAmount = progress;

                    // Progress is 0 only when the new level sits exactly on a threshold. For
                    // example, going from 24 to 25 with the default entries gives (25 − 25) / (50
                    // − 25) = 0. A copy of the multiplier label then flies to the damage text,
                    // fades out and is destroyed while the damage text pulses.
                    if (progress == 0)
                    {
                        GameObject multiplier = Instantiate(multiplierPrefab);
                        multiplier.transform.SetParent(multiplierGameobject.transform);
                        // The copy starts at the block's origin with double scale and zero size
                        // delta before it flies.
                        multiplier.transform.localScale = Vector3.one * 2;
                        multiplier.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                        multiplier.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
                        multiplier.transform.DOMove(damageText.transform.position, 0.3f).OnComplete(() =>
                        {
                            multiplier.GetComponent<TextMeshProUGUI>().DOColor(Color.clear, 0.1f).OnComplete(() => Destroy(multiplier));
                            multiplier.transform.DOScale(0, 0.1f);
                            damageText.transform.DOScale(2, 0.1f).SetLoops(2, LoopType.Yoyo);
                        });
                    }

                    // Set after the threshold check, so the label now names the following
                    // multiplier.
                    string multiplierText = Ball.GetNextMultiplierText();
                    backgroundMultiplierText.text = multiplierText;
                    foregroundMultiplierText.text = multiplierText;
                }
                else
                {
                    multiplierGameobject.SetActive(false);
                }

                // Ball.Upgrade changed the money, so the money display is refreshed along with the
                // row's texts.
                uiManager.UpdateMoney();

                levelText.text = "Lvl. " + Ball.Level.ToString();
                damageText.text = "Dmg " + TextConverter.ShortenDigits(Ball.GetDamage());
                // The price shown is for the next level.
                upgradeText.text = TextConverter.ShortenDigits(Ball.GetPrice());
            }
        }

        public void RemoveButton()
        {
            // Hides the button's whole container, not only the button, and removes auto-buy so no
            // further clicks reach OnClick.
            upgradeButton.transform.parent.gameObject.SetActive(false);
            descriptionText.gameObject.SetActive(true);
            Destroy(autoBuy);
        }

        public void UpdateUI()
        {
            levelText.text = "Lvl. " + Ball.Level.ToString();
            damageText.text = "Dmg " + TextConverter.ShortenDigits(Ball.GetDamage());

            // A prestige row keeps its unlock-level text instead of a price.
            if (Ball.BallType != BallType.Prestige)
                upgradeText.text = TextConverter.ShortenDigits(Ball.GetPrice());

            UpdateInteractability();
        }

        public void UpdateInteractability()
        {
            bool buttonInteractable = false;

            // Common balls need enough money. Prestige balls need the player's level to reach the
            // ball's required level, whatever its price.
            if (Ball.BallType != BallType.Prestige)
                buttonInteractable = ProgressManager.ProgressData.Money >= Ball.GetPrice();
            else
                buttonInteractable = ProgressManager.ProgressData.Level >= Ball.RequiredLevel;

            upgradeButton.interactable = buttonInteractable;
            buttonChildImage.color = buttonInteractable ? childImageCommonColor : childImageDisabledColor;
            // The notification shows only for rows that can be bought and are still at level 0.
            ToggleNotification(buttonInteractable && Ball.Level == 0);
        }

        private void ToggleNotification(bool active)
        {
            // Skipping unchanged requests keeps the infinite loops from being started twice.
            if (IsNotificationOn == active)
                return;
            IsNotificationOn = active;

            if (active)
            {
                // Resets the group's rotation and scale, because killing the loop tweens leaves
                // their targets wherever they stopped.
                notificationCanvasGroup.transform.rotation = Quaternion.identity;
                notificationCanvasGroup.transform.localScale = Vector3.one;
                notificationCanvasGroup.DOFade(1, 0.3f).OnComplete(() =>
                {
                    // Once visible, the group pulses to 1.1 scale forever. The icon turns to 30
                    // degrees and then swings between 30 and −60 degrees.
                    notificationCanvasGroup.transform.DOScale(1.1f, 0.3f).SetLoops(-1, LoopType.Yoyo);

                    notificationIconTransform.DOLocalRotate(new Vector3(0, 0, 30), 0.25f).OnComplete(() =>
                    {
                        notificationIconTransform.DOLocalRotate(new Vector3(0, 0, -60), 0.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
                    });
                });
            }
            else
            {
                notificationCanvasGroup.DOFade(0, 0.3f).OnComplete(() =>
                {
                    // The loops are infinite, so they are killed only after the fade-out finishes,
                    // which lets them keep moving while the notification fades.
                    DOTween.Kill(notificationCanvasGroup.transform);
                    DOTween.Kill(notificationIconTransform);
                });
            }
        }
    }
}
