/*
 * Turns its own GameObject off as soon as it wakes.
 */
using UnityEngine;

namespace Reptile
{
    public class DeactivateOnAwake : MonoBehaviour
    {
        private void Awake()
        {
            base.gameObject.SetActive(false);
        }
    }
}
