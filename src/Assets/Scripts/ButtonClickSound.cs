/*
 * Plays the "Claim Coins" sound through SfxManager as soon as the pointer presses this object,
 * before any release.
 */
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts
{
    public class ButtonClickSound : MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            SfxManager.instance.PlaySingle("Claim Coins");
        }
    }
}
