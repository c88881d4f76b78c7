/*
 * Stretches x scale so the mesh spans the screen width in world units. The mesh width is measured
 * once in Awake, and Rescale reuses it whenever it is called.
 */
using UnityEngine;

namespace Assets.Scripts.Tools
{
    public class ScaleGameobjectX: MonoBehaviour
    {
        float cachedSizeX;

        void Awake()
        {
            cachedSizeX = GetComponent<MeshRenderer>().bounds.size.x;
            Rescale();
        }

        public void Rescale()
        {
            var leftAnchorPos = Camera.main.ScreenToWorldPoint(Vector3.zero).x;
            var rightAnchorPos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x;
            var newSize = rightAnchorPos - leftAnchorPos;

            // Example: a screen 10 world units wide and a mesh 5 units wide give an x scale of 2.
            float newScaleValue = newSize / cachedSizeX;
            transform.localScale = new Vector3(newScaleValue, transform.localScale.y, transform.localScale.z);
        }
    }
}
