/*
 * Doubles the summed damage of the last four levelled balls in BallManager.Balls list order. When
 * none is bought, it doubles the first ball's damage. The ball argument is unused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;

namespace Assets.Scripts.Balls.PrestigeBalls
{
    [Serializable]
    public class FourHighestSumDamage : DamageCalculation
    {
        public override double GetDamage(Ball ball)
        {
            BallManager ballManager = UnityEngine.Object.FindObjectOfType<BallManager>();
            List<BallPanel> alreadyBought = ballManager.Balls.Where(x => x.Ball.Level > 0).ToList();

            if (alreadyBought.Count == 0)
            {
                return ballManager.Balls[0].Ball.GetDamage() * 2;
            }

            // With fewer than four bought, Take(4) simply sums them all.
            return alreadyBought.AsEnumerable().Reverse().Take(4).Sum(x => x.Ball.GetDamage()) * 2;
        }
    }
}
