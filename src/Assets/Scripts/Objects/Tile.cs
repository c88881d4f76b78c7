/*
 * Holds a grid tile's row and column, which SetValues assigns. Awake hides the tile after caching
 * its local position and scale. Animate shows it at sorting order 1 and fades its sprite from
 * white to black over one second. ResetTile hides it and drops it back to order 0.
 */
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.Objects
{
    public class Tile : MonoBehaviour
    {        
        public int Row { get; private set; }
        public int Column { get; private set; }

        Vector3 cachedPosition;
        Vector3 cachedScale;
        SpriteRenderer spriteRenderer;

        void Awake()
        {
            cachedPosition = transform.localPosition;
            cachedScale = transform.localScale;
            spriteRenderer = GetComponent<SpriteRenderer>();

            gameObject.SetActive(false);
        }

        public void SetValues(int rowIndex, int columnIndex)
        {
            Row = rowIndex;
            Column = columnIndex;
        }

        public void Animate()
        {
            gameObject.SetActive(true);
            spriteRenderer.sortingOrder = 1;
            spriteRenderer.color = Color.white;
            spriteRenderer.DOColor(Color.black, 1f);
        }

        public void ResetTile()
        {
            gameObject.SetActive(false);
            spriteRenderer.sortingOrder = 0;
        }
    }
}
