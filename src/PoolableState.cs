/*
 * Whether a pooled object is waiting in its pool or in active use.
 */
namespace Reptile
{
    public enum PoolableState
    {
        Pooled,
        Active
    }
}
