/*
 * Adds nothing to TextMeshProMenuButton and behaves exactly like its base.
 */
using Rewired;
using UnityEngine.EventSystems;

namespace Reptile
{
    public class YesNoButton : TextMeshProMenuButton
    {
    }
}
