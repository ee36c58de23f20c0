/*
 * While a collider tagged MovingObject stays in this trigger, calls TriggerDetectLayer(17) on the
 * first MoveAlongPoints found on that object or its parents.
 */
using UnityEngine;

namespace Reptile
{
    public class EnemyStopMoveAlongPoints : MonoBehaviour
    {
        public void OnTriggerStay(Collider other)
        {
            if(other.gameObject.CompareTag("MovingObject"))
            {
                other.gameObject.GetComponentInParent<MoveAlongPoints>().TriggerDetectLayer(17);
            }
        }
    }
}
