/*
 * Six hit directions numbered 0 for left to 5 for back, plus any at 6.
 */
namespace Reptile
{
    public enum HitDir
    {
        left,
        right,
        up,
        down,
        forward,
        back,
        any
    };
}
