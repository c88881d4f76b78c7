/*
 * Returns three times the damage of the last levelled ball in BallManager.Balls list order, or of
 * the first ball when no level is above 0. The ball argument is unused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;

namespace Assets.Scripts.Balls.PrestigeBalls
{
    [Serializable]
    public class HighestBallDamage : DamageCalculation
    {
        public override double GetDamage(Ball ball)
        {
            BallManager ballManager = UnityEngine.Object.FindObjectOfType<BallManager>();
            List<BallPanel> alreadyBought = ballManager.Balls.Where(x => x.Ball.Level > 0).ToList();

            if (alreadyBought.Count == 0)
            {
                return ballManager.Balls[0].Ball.GetDamage() * 3;
            }

            return alreadyBought.Last().Ball.GetDamage() * 3;
        }
    }
}
