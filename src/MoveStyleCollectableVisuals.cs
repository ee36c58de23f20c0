/*
 * Empty MonoBehaviour with no fields or methods of its own.
 */
namespace Reptile
{
    public class MoveStyleCollectableVisuals : UnityEngine.MonoBehaviour
    {
    }
}
