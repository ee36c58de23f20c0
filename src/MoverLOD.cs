/*
 * Two detail levels for a mover: near and far.
 */
namespace Reptile
{
    public enum MoverLOD
    {
        Near,
        Far
    }
}
