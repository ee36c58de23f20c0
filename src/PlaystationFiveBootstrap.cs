using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Reptile
{
    /// <summary>
    /// Responsible for starting and booting up the game.
    /// </summary>
    public class PlaystationFiveBootstrap : MonoBehaviour
    {
        /// <summary>
        /// Only this component is removed on wake, and the GameObject stays.
        /// </summary>
        private void Awake()
        {
            Destroy(this);
        }
    }
}
