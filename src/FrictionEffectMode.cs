/*
 * Three friction effect states: off, on, and a blue variant.
 */
namespace Reptile
{
    public enum FrictionEffectMode 
    {
        OFF, 
        ON, 
        BLUE
    }
}
