/*
 * Serializable sensor delay choices, with Fastest first at value zero.
 */
using System;

namespace FantomLib
{
    [Serializable]
    public enum SensorDelay
    {
        Fastest,
        Game,
        UI,
        Normal,
    }
}
