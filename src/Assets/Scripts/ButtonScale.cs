/*
 * Gives a pressed feel by tweening target to scaleTo over 0.2 seconds on press, and back to
 * defaultScale when the pointer is released or leaves. These tweens use scaled time, so they stall
 * while Time.timeScale is 0.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class ButtonScale : MonoBehaviour, IPointerDownHandler, IPointerExitHandler, IPointerUpHandler
    {
        [SerializeField] private Transform target;
        [SerializeField] private float defaultScale;
        [SerializeField] private float scaleTo;
        
        public void OnPointerDown(PointerEventData eventData)
        {
            target.DOScale(scaleTo, 0.2f);
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            target.DOScale(defaultScale, 0.2f);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            target.DOScale(defaultScale, 0.2f);
        }
    }
}
