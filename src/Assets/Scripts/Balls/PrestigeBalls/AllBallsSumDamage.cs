/*
 * Sums GetDamage over every ball in BallManager.Balls with a level above 0 and ignores its ball
 * argument. When none is bought, it falls back to the first ball's damage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;

namespace Assets.Scripts.Balls.PrestigeBalls
{
    [Serializable]
    public class AllBallsSumDamage : DamageCalculation
    {
        public override double GetDamage(Ball ball)
        {
            BallManager ballManager = UnityEngine.Object.FindObjectOfType<BallManager>();
            List<BallPanel> alreadyBought = ballManager.Balls.Where(x => x.Ball.Level > 0).ToList();

            if (alreadyBought.Count == 0)
            {
                return ballManager.Balls[0].Ball.GetDamage();
            }

            return alreadyBought.Sum(x => x.Ball.GetDamage());
        }
    }
}
