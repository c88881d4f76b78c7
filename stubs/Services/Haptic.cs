// Stand-in for the haptics plug-in (the phone's vibration device): each impact is written as a
// line.
using UnityEngine;

namespace JalroTra.Haptic
{
    public enum ImpactFeedback
    {
        Light,
        Medium,
        Heavy
    }

    public static class HapticManager
    {
        public static void Impact(ImpactFeedback feedback) => Debug.Log("Haptic: " + feedback);
    }
}
