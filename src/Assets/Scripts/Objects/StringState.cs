/*
 * Two string states: Common, the zero default, and Perfect.
 */
namespace Assets.Scripts.Objects
{
    public enum StringState
    {
        Common = 0,
        Perfect
    }
}
