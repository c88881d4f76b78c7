/*
 * Holds the editable data for one ball, which Ball.Setup copies into a live ball. It also builds
 * the damage calculator named by calculationType.
 */
using Assets.Scripts.Balls.PrestigeBalls;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Balls
{
    [CreateAssetMenu(fileName = "NewBall", menuName = "Ball")]
    public class BallScriptableObject : ScriptableObject
    {
        public BallType ballType;
        public int levelToOpen;

        public string description;
        public string shortDescription;
        public Sprite sprite;
        /// <summary>
        /// The default particle colors are black at half and at one-fifth opacity. Ball.Setup uses
        /// them as start colors for its string and floor particle systems.
        /// </summary>
        public Color stringHitColor = new Color(0, 0, 0, 0.5f);
        public Color floorHitColor = new Color(0, 0, 0, 0.2f);
        public Gradient trailColor = new Gradient();
        public double basePrice;
        public double baseDamage;
        public float costMultiplier;

        public CalculationType calculationType;

        public float damageMultiplier;

        /// <summary>
        /// Each default threshold adds a factor of 2 to Ball.GetTotalMultipliersForLevel, nine in
        /// all, so from level 1000 the product is 2⁹ = 512. Ball turns this list into a dictionary
        /// keyed by level, so levels must not repeat.
        /// </summary>
        public List<MultiplierEntry> damageMultiplierDictionary = new List<MultiplierEntry>()
        {
            new MultiplierEntry(25, 2),
            new MultiplierEntry(50, 2),
            new MultiplierEntry(100, 2),
            new MultiplierEntry(200, 2),
            new MultiplierEntry(300, 2),
            new MultiplierEntry(400, 2),
            new MultiplierEntry(500, 2),
            new MultiplierEntry(600, 2),
            new MultiplierEntry(1000, 2)
        };

        /// <summary>
        /// Returns a new calculator on each call, so every Ball holds its own instance. A type not
        /// listed returns null.
        /// </summary>
        public DamageCalculation CreateDamageCalculator()
        {
            switch (calculationType)
            {
                case CalculationType.Common:
                    return new DamageCalculation();

                case CalculationType.ThirdHighest:
                    return new ThirdHighestDamage();

                case CalculationType.FourHighestSum:
                    return new FourHighestSumDamage();

                case CalculationType.AllBallsSum:
                    return new AllBallsSumDamage();

                case CalculationType.HighestBall:
                    return new HighestBallDamage();

                case CalculationType.AllPrestigeSum:
                    return new AllPrestigeSumDamage();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Serializable so Unity can store and edit the list in the asset, since Unity does not
        /// serialize a Dictionary field.
        /// </summary>
        [Serializable]
        public class MultiplierEntry
        {
            public int level;
            public double multiplier;

            public MultiplierEntry(int level, double multiplier)
            {
                this.level = level;
                this.multiplier = multiplier;
            }
        }
    }
}
