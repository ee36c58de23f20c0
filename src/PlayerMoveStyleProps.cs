/*
 * Serializable set of references to the equipment models, assigned in the inspector: the BMX
 * frame, handlebars, wheels, gear and pedals, the skateboard, left and right skates, and a special
 * skateboard.
 */
namespace Reptile
{
    using UnityEngine;

    [System.Serializable]
    public class PlayerMoveStyleProps
    {
        public GameObject bmxFrame;
        public GameObject bmxHandlebars;
        public GameObject bmxWheelF;
        public GameObject bmxWheelR;
        public GameObject bmxGear;
        public GameObject bmxPedalL;
        public GameObject bmxPedalR;
        public GameObject skateboard;
        public GameObject skateR;
        public GameObject skateL;
        public GameObject specialSkateBoard;
    }
}
