/*
 * Turns a press-and-hold into repeated purchases. While the pointer is down, Update fires the
 * Setup callback, plays a click sound and invokes the button's onClick at once, then again after
 * each 0.09 seconds of unscaled time. A press also disables the parent ScrollRect so the hold does
 * not scroll the list, tints the background and calls AnimateMoneyText(0.8f). Release or exit
 * undoes all three. Setup must run before the first press, because the callback and scroll rect
 * come only from it.
 */
using System;
using Assets.Scripts.Managers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Balls
{
    public class ButtonAutoBuy : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Color defaultBackgroundColor;
        [SerializeField] private Color boughtBackgroundColor;

        private ScrollRect scrollRect;
        private Button button;
        
        private bool isButtonDown;
        /// <summary>
        /// Seconds between repeats while held; the timer restarts from this value after each fire.
        /// </summary>
        private float time = 0.09f;
        private float timer;

        private UIManager uiManager;
        private Action OnClickCallback;
        
        private void Awake()
        {
            button = GetComponent<Button>();
            uiManager = FindObjectOfType<UIManager>();
        }
        
        public void Setup(Action callback, ScrollRect parentScrollRect)
        {
            OnClickCallback = callback;
            scrollRect = parentScrollRect;
        }
        
        private void Update()
        {
            if (isButtonDown == false) return;
            
            if (timer <= 0)
            {
                OnClickCallback.Invoke();
                SfxManager.instance.PlaySingle("UI Click");
                button.onClick.Invoke();
                timer = time;
            }
            else
            {
                // Unscaled time keeps repeats at the same pace even when Time.timeScale is changed
                // or 0.
                timer -= Time.unscaledDeltaTime;
            }
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            // A non-interactable button ignores the press, so no hold, tint or scroll lock starts.
            if (!button.interactable) return;
            
            scrollRect.enabled = false;
            isButtonDown = true;
            // Zeroing the timer makes the next Update fire at once, so even a quick tap buys once.
            timer = 0;
            
            // Killing by this panel's image stops its half-finished colour tween from fighting the
            // new one.
            DOTween.Kill(backgroundImage);
            backgroundImage.DOColor(boughtBackgroundColor, 0.1F).SetUpdate(true);
            uiManager.AnimateMoneyText(0.8f);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            scrollRect.enabled = true;
            isButtonDown = false;
            
            DOTween.Kill(backgroundImage);
            backgroundImage.DOColor(defaultBackgroundColor, 0.1f).SetUpdate(true);
            uiManager.AnimateMoneyText(1f);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            scrollRect.enabled = true;
            isButtonDown = false;
            
            DOTween.Kill(backgroundImage);
            backgroundImage.DOColor(defaultBackgroundColor, 0.1f).SetUpdate(true);
            uiManager.AnimateMoneyText(1f);
        }
    }
}
