/*
 * Five intensity levels numbered 1 to 5; no member is 0, so default(ScanIntensity) matches none of
 * them.
 */
namespace DupeCat.Core
{
    public enum ScanIntensity
    {
        Lowest = 1,
        BelowNormal = 2,
        Normal = 3,
        High = 4,
        Extreme = 5
    }
}
