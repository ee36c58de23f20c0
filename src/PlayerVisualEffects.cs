/*
 * Serializable bundle of references to the player's effect and prop objects. It covers boost,
 * jump, friction and boostpack effects with blue variants, the spray can parts and paint, graffiti
 * slash and finish effects, phone, dust, ring and hit effects. Each stays null until it is
 * assigned in the inspector.
 */
namespace Reptile
{
    using UnityEngine;

    [System.Serializable]
    public class PlayerVisualEffects
    {
        public GameObject circleBoostEffect = null;
        public GameObject jumpEffect = null;
        public GameObject frictionEffect = null;
        public GameObject frictionBlueEffect = null;
        public GameObject boostpackEffect = null;
        public GameObject boostpackBlueEffect = null;
        public GameObject boostpackTrail = null;
        public GameObject spraycan = null;
        public GameObject spraycanCap = null;
        public GameObject spraycanJunk = null;
        public GameObject spraypaint = null;
        public GameObject graffitiSlash = null;
        public GameObject graffitiFinishEffect = null;
        public GameObject graffitiFinishLargeEffect = null;
        public GameObject phone = null;
        public GameObject dust = null;
        public GameObject ring = null;
        public GameObject hitEffect = null;
        public GameObject getHitEffect = null;
        public GameObject highJumpEffect = null;
    }
}
