/*
 * Copies a car's serialized setup and starting animation values into a CarVisualAudio record for
 * CarsMoveHandler, and passes player landings on to that handler.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Reptile
{
    public class Car : MonoBehaviour
    {
        CarsMoveHandler handler;

        public Transform[] wheels;
        public Transform chassis;

        public float chassisRoll = 1f;
        [SerializeField] float carHornCooldownDuration = 3f;

        public Collider[] colliders;

        /// <summary>
        /// CarsMoveHandler.OnStageInitialized calls this once per car. The timers start at 1, the
        /// same values UpdateCars resets them to. The chassis default rotation and position are
        /// captured so that later tilt and bounce can be applied as offsets from them.
        /// </summary>
        public CarVisualAudio InitHotData(CarsMoveHandler moveHandler, CarVisualAudio carHot)
        {
            handler = moveHandler;

            carHot.chassisAnimTimer = 1;
            carHot.chassisAnimTimer2 = 0;
            carHot.chassisPreviousSpeed = 1;
            carHot.chassisAngle = 0;
            carHot.chassisPos = 0;
            carHot.doBounce = false;
            carHot.doBounceTimer = 1;
            carHot.carHornCooldown = 0;
            carHot.stoppedAlready = false;
            carHot.playingEngineSoundAlready = false;

            carHot.chassisDefaultRotation = chassis.localRotation;
            carHot.chassisDefaultPosition = chassis.localPosition;

            // This may be null; UpdateCars and PlayerLandsOn check for that before playing sound.
            carHot.audioSource = gameObject.GetComponent<AudioSource>();

            carHot.carTransform = transform;
            carHot.chassisRoll = chassisRoll;
            carHot.wheels = wheels;
            carHot.chassis = chassis;
            carHot.colliders = colliders;
            carHot.carHornCooldownDuration = carHornCooldownDuration;

            return carHot;
        }

        public void PlayerLandsOn()
        {
            // The handler is null until InitHotData runs, so landings before then are ignored.
            if(handler != null)
            {
                handler.PlayerLandsOn(this);
            }
        }
    }
}
