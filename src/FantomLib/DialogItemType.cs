/*
 * Kinds of dialog items, marked serializable so they can be stored.
 */
using System;

namespace FantomLib
{
    [Serializable]
    public enum DialogItemType
    {
        Divisor,
        Text,
        Switch,
        Slider,
        Toggle,
        Check
    }
}
