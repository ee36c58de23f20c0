/*
 * Base asset for unlockable content: a uid that is serialized but hidden in the inspector, plus a
 * flag marking the item as available by default.
 */
using UnityEngine;

namespace Reptile
{
    public abstract class AUnlockable : ScriptableObject
    {
        public string Uid
        {
            get => uid;
            set => uid = value;
        }

        public bool IsDefault
        {
            get => isDefault;
            set => isDefault = value;
        }
        
        [SerializeField] [HideInInspector] protected string uid = string.Empty;
        [SerializeField] protected bool isDefault;
    }
}
