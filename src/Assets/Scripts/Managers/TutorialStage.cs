/*
 * Names the tutorial steps in declared order, Start through Passed.
 */
using Assets.Scripts.Balls;
using System;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public enum TutorialStage
    {
        Start = 0,
        String,
        Claim,
        Upgrade,
        Passed
    }
}
