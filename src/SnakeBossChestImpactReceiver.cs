/*
 * Holds a hit flag that other code sets and reads; nothing here clears it once it is set.
 */
using UnityEngine;

namespace Reptile
{
    public class SnakeBossChestImpactReceiver : MonoBehaviour
    {
        private bool wasHit;

        public bool WasHit
        {
            get
            {
                return wasHit;
            }
            set
            {
                wasHit = value;
            }
        }
    }
}
