/*
 * Returns six times the damage of one ball from BallManager.Balls, picked from the count of
 * levelled balls, or of the first ball when none is levelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;

namespace Assets.Scripts.Balls.PrestigeBalls
{
    [Serializable]
    public class ThirdHighestDamage : DamageCalculation
    {
        public override double GetDamage(Ball ball)
        {
            BallManager ballManager = UnityEngine.Object.FindObjectOfType<BallManager>();
            List<BallPanel> alreadyBought = ballManager.Balls.Where(x => x.Ball.Level > 0).ToList();

            if (alreadyBought.Count == 0)
            {
                return ballManager.Balls[0].Ball.GetDamage() * 6;
            }

            // The index is used on the full Balls list, not the bought list. With 5 bought it
            // picks Balls[2]; with 1 or 2 bought it clamps to Balls[0].
            int index = UnityEngine.Mathf.Max(0, alreadyBought.Count - 3);
            return ballManager.Balls[index].Ball.GetDamage() * 6;
        }
    }
}
