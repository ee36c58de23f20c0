using UnityEngine;

namespace Reptile
{
    /// <summary>
    /// An object kept in a pool by name and taken out again when Pooled.
    /// </summary>
    public interface IPoolable
    {
        PoolableState State { get; set; }
        string PoolableName { get; set; }

        void InitPoolable(Vector3 position, Quaternion rotation);
    }
}
