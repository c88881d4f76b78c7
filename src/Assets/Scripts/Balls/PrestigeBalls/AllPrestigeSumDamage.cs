/*
 * Sums damage over the levelled balls in BallManager.BallsPrestige, or returns the first one's
 * damage when none is levelled. The ball argument is unused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;

namespace Assets.Scripts.Balls.PrestigeBalls
{
    [Serializable]
    public class AllPrestigeSumDamage : DamageCalculation
    {
        public override double GetDamage(Ball ball)
        {
            BallManager ballManager = UnityEngine.Object.FindObjectOfType<BallManager>();
            List<BallPanel> alreadyBought = ballManager.BallsPrestige.Where(x => x.Ball.Level > 0).ToList();

            if (alreadyBought.Count == 0)
            {
                return ballManager.BallsPrestige[0].Ball.GetDamage();
            }

            // Reverse then Skip(1) drops the last bought ball in list order: with bought balls at
            // indexes 0, 1 and 2, only 0 and 1 are summed. With one bought ball the sum is 0.
            return alreadyBought.AsEnumerable().Reverse().Skip(1).Sum(x => x.Ball.GetDamage());
        }
    }
}
