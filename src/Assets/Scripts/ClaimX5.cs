/*
 * Keeps a button off to the side until 20 seconds of scaled time pass, then slides it in and makes
 * it clickable. ResetButton slides it out, disables it and restarts the wait.
 */
using Assets.Scripts.Managers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class ClaimX5 : MonoBehaviour
    {
        private bool isButtonShown;
        private RectTransform buttonRect;
        private Button button;

        private float timer = 20f;
        
        private void Awake()
        {
            button = GetComponent<Button>();
            // The parent RectTransform is what moves, so the whole container slides with the
            // button.
            buttonRect = transform.parent.GetComponent<RectTransform>();

            // Placing it at x 400, against its shown x of 0, hides it to the side until the timer
            // runs out.
            buttonRect.anchoredPosition3D = new Vector3(400, -135.76f, 0);
        }

        private void Update()
        {
            if (isButtonShown) return;
            
            if (timer >= 0)
            {
                timer -= Time.deltaTime;

            }
            else
            {
                buttonRect.DOAnchorPos(new Vector3(0, -135.76f, 0), 0.3f);
                isButtonShown = true;
                // Only this line enables the button; until then, clickability is whatever the
                // scene set.
                button.interactable = true;
            }
        }
        
        public void ResetButton()
        {
            buttonRect.DOAnchorPos(new Vector3(400, -135.76f, 0), 0.3f);
            isButtonShown = false;
            timer = 20f;
            button.interactable = false;
        }
    }
}
