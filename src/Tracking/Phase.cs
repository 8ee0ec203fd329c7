/*
 * Lifecycle phases; Stopped is numbered 5, not 3, so any stored or compared numbers must use 5.
 */
namespace Tracking
{
    internal enum Phase
    {
        Idle = 0,
        Starting = 1,
        Running = 2,
        Stopped = 5,
    }
}
