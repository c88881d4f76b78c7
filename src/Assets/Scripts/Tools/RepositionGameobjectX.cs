/*
 * In Awake, moves the object once to the left or right screen edge in world x, keeping y and z. It
 * uses the main camera's mapping of the bottom screen corners.
 */
using UnityEngine;

namespace Assets.Scripts.Tools
{
    public class RepositionGameobjectX : MonoBehaviour
    {
        [SerializeField]
        bool isLeft;

        void Awake()
        {
            if (isLeft)
            {
                var xPos = Camera.main.ScreenToWorldPoint(Vector3.zero).x;
                transform.position = new Vector3(xPos, transform.position.y, transform.position.z);
            }
            else
            {
                var xPos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x;
                transform.position = new Vector3(xPos, transform.position.y, transform.position.z);
            }
        }
    }
}
