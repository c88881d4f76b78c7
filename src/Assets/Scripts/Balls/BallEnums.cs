/*
 * Declares ball kinds, ball states and calculation modes; each enum starts at zero, so its first
 * member is its default value.
 */
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.Balls
{
    public enum BallType
    {
        Tutorial = 0,
        Common,
        Prestige
    }

    public enum BallState
    {
        Common = 0,
        Combo,
        Perfect
    }

    [System.Serializable]
    public enum CalculationType
    {
        Common = 0,
        ThirdHighest,
        FourHighestSum,
        AllBallsSum,
        HighestBall,
        AllPrestigeSum
    }
}
