/*
 * Serializable set of movement tuning values edited in the inspector: run and walk speed, ground
 * and air acceleration and deceleration, rotation speeds, grind speed, and slide deceleration.
 */
namespace Reptile
{
    [System.Serializable]
    public class MovementStats
    {
        public float runSpeed;
        public float walkSpeed;
        public float groundAcc;
        public float airAcc;
        public float groundDecc;
        public float airDecc;
        public float rotSpeedAtStill;
        public float rotSpeedAtMaxSpeed;
        public float rotSpeedInAir;
        public float grindSpeed;
        public float slideDeccHighSpeed;
        public float slideDeccLowSpeed;
    }
}
