/*
 * Any ball that hits the roof drops back to Common state, which ends its Combo or Perfect bonus on
 * the floor.
 */
using Assets.Scripts.Balls;
using UnityEngine;

namespace Assets.Scripts.Objects
{
    public class Roof : MonoBehaviour
    {
        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.collider.tag == "Ball")
            {
                var ball = collision.collider.GetComponent<Ball>();

                ball.SetState(BallState.Common);
            }
        }
    }
}
