/*
 * Default damage formula for a single ball, which the prestige subclasses override with values
 * taken from other balls.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Balls.PrestigeBalls
{
    [Serializable]
    public class DamageCalculation
    {
        /// <summary>
        /// Common balls use a fixed table through level 7, then grow from BaseDamage; other
        /// balls grow from level 1.
        /// </summary>
        public virtual double GetDamage(Ball ball)
        {
            if (ball.BallType == BallType.Common)
            {
                switch (ball.Level)
                {
                    case 0:
                        return 1;
                    case 1:
                        return 1;
                    case 2:
                        return 2;
                    case 3:
                        return 4;
                    case 4:
                        return 6;
                    case 5:
                        return 10;
                    case 6:
                        return 15;
                    case 7:
                        return 20;
                    default:
                        // Level 8 gives BaseDamage * DamageMultiplier^1 * the level multipliers,
                        // so growth restarts from BaseDamage and not from the table's 20.
                        return ball.BaseDamage * Mathf.Pow(ball.DamageMultiplier, ball.Level - 7) * ball.GetTotalMultipliersForLevel();
                }
            }

            // Max(0, ...) keeps the exponent at 0 for level 0, so levels 0 and 1 both give
            // BaseDamage times the multipliers. For example, base 5, multiplier 2 and level 3 give
            // 5 * 2^2 = 20 before the multipliers.
            return ball.BaseDamage * Mathf.Pow(ball.DamageMultiplier, Mathf.Max(0, ball.Level - 1)) * ball.GetTotalMultipliersForLevel();
        }
    }
}
