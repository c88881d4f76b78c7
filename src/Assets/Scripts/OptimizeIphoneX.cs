/*
 * Holds two serialized rect transform references and has an empty Awake.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class OptimizeIphoneX : MonoBehaviour
    {
        [SerializeField]
        RectTransform levelTextRectTransform, claimbuttonRectTransform;

        private void Awake()
        {
        }
    }
}
