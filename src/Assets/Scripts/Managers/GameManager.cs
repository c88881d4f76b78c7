/*
 * Caps the frame rate at 60 and forwards money actions. Collecting goes to the UI, while
 * accumulating adds to the stored pending sum and then refreshes the collect display.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class GameManager : MonoBehaviour
    {
        private UIManager uiManager;

        void Awake()
        {
            Application.targetFrameRate = 60;
            uiManager = FindObjectOfType<UIManager>();
        }

        public void CollectMoney(int multiplier)
        {
            uiManager.CollectMoney(multiplier);
        }
        public void AccumulateMoney(double sum)
        {
            ProgressManager.AddAccumulatedMoney(sum);
            uiManager.UpdateCollect();
        }
        public void AccumulateMoney(float sum)
        {
            ProgressManager.AddAccumulatedMoney(sum);
            uiManager.UpdateCollect();
        }
    }
}
