/*
 * Hands out reusable objects keyed by name. The first pooled instance with a matching name is
 * reused; otherwise the prefab is instantiated, tagged with that name and kept in the list for
 * later reuse.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    public class PoolableInstantiator : MonoBehaviour
    {
        public IPoolable GetPoolableFromPoolOrInstantiate(PoolableObjectToName poolableObject)
        {
            IPoolable poolable = null;
            for (int i = 0; i < poolables.Count; i++)
            {
                if (poolables[i].PoolableName == poolableObject.name && poolables[i].State == PoolableState.Pooled)
                {
                    poolable = poolables[i];
                    break;
                }
            }
            if (poolable == null)
            {
                // Instances are never removed from the list; the callers here activate each
                // returned object through InitPoolable.
                poolable = Instantiate(poolableObject.obj).GetComponent<IPoolable>();
                poolable.PoolableName = poolableObject.name;
                poolables.Add(poolable);
            }
            return poolable;
        }

        private List<IPoolable> poolables = new List<IPoolable>();
    }
}
