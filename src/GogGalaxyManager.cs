/*
 * An empty MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;

namespace Reptile
{
    public class GogGalaxyManager : MonoBehaviour
    {

    }
}
