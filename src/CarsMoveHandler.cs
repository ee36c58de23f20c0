/*
 * Drives cars on top of MoveAlongHandler. Each car's visual and audio state lives in a
 * CarVisualAudio record, kept in lists that UpdateCars reads at the same index as the base class's
 * moversHot. OnStageInitialized gathers every child Car, builds its record, puts all of them in
 * the spare lists, and then hooks UpdateCars into Core.OnUpdate. The SetMoverTo overrides move a
 * record and its Car between the spare and active lists at the index the base class passes.
 * UpdateCars animates chassis tilt, landing bounce and wheel spin, plays horn and engine sounds,
 * and turns colliders on or off by mover LOD.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    public class CarsMoveHandler : MoveAlongHandler
    {
        AudioManager coreAudioManager;

        /// <summary>
        /// Active records, where entry i belongs to moversHot[i]. UpdateCars copies each record
        /// out, changes it, and stores it back.
        /// </summary>
        List<CarVisualAudio> carsHot;
        List<CarVisualAudio> carsSparesHot;

        /// <summary>
        /// Car components in the same order as carsHot, which is how PlayerLandsOn finds a car's
        /// record.
        /// </summary>
        List<Car> carsCold;
        List<Car> carsSparesCold;

        /// <summary>
        /// Nothing is set up here. All setup waits for the stage-initialized event.
        /// </summary>
        public override void Awake()
        {
            StageManager.OnStageInitialized += OnStageInitialized;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            coreAudioManager = null;
            carsHot = null;
            carsCold = null;
            carsSparesHot = null;
            carsSparesCold = null;
            StageManager.OnStageInitialized -= OnStageInitialized;
            // Removes the handler that OnStageInitialized added.
            Core.OnUpdate -= UpdateCars;
        }

        public override void OnStageInitialized()
        {
            coreAudioManager = Core.Instance.AudioManager;

            Car[] carsTemp = GetComponentsInChildren<Car>();
            int carCount = carsTemp.Length;

            // 10 is only a starting capacity; the lists grow as cars become active.
            carsHot = new List<CarVisualAudio>(10);

            carsCold = new List<Car>(10);

            carsSparesHot = new List<CarVisualAudio>(carCount);

            carsSparesCold = new List<Car>(carCount);

            for(int i = 0; i < carCount; i++)
            {
                Car car = carsTemp[i];

                carsSparesHot.Add(car.InitHotData(this, new CarVisualAudio()));

                carsSparesCold.Add(car);
            }

            // Called after the spare lists are filled, because SetMoverToMove reads them by index.
            base.OnStageInitialized();

            Core.OnUpdate += UpdateCars;
        }

        void UpdateCars()
        {
            // Read once; the loop body never adds or removes entries.
            int count = carsHot.Count;
            Vector3 camPos = WorldHandler.instance.CurrentCameraPosition;
            for(int i = 0; i < count; i++)
            {
                CarVisualAudio performerHot = carsHot[i];
                MoveAlongPoints_Hot moverHot = moversHot[i];

                // Only LOD 0 gets tilt, wheel spin, sound and colliders. At any other LOD the
                // colliders are switched off.
                if(moverHot.moverLOD == 0)
                {
                    // Stopped. chassisAnimTimer counts down from 1, and the phase lengths depend
                    // on the speed at stop. At speed 1 the car pitches toward 2×roll until the
                    // timer falls to 0.5, then toward −roll until 0.2, then settles to 0. At speed
                    // 0.4 the first target is only 0.32×roll and that phase ends at 0.8.
                    if(moverHot.activelyMoving == false)
                    {
                        // Kept at 1 so the next start-up runs its full lean phase.
                        performerHot.chassisAnimTimer2 = 1;

                        performerHot.chassisAnimTimer -= Core.dt;

                        if(performerHot.chassisAnimTimer > 1 - performerHot.chassisPreviousSpeed / 2)
                        {
                            performerHot.chassisAngle = Mathf.Lerp(performerHot.chassisAngle, 2 * performerHot.chassisRoll * (performerHot.chassisPreviousSpeed * performerHot.chassisPreviousSpeed), Core.dt * (8 * performerHot.chassisPreviousSpeed));

                        }
                        else if(performerHot.chassisAnimTimer > 0.7f - performerHot.chassisPreviousSpeed / 2)
                        {
                            performerHot.chassisAngle = Mathf.Lerp(performerHot.chassisAngle, -1 * performerHot.chassisRoll * performerHot.chassisPreviousSpeed, Core.dt * 8);
                        }
                        else if(performerHot.chassisAnimTimer < 0.7f - performerHot.chassisPreviousSpeed / 2)
                        {
                            performerHot.chassisAngle = Mathf.Lerp(performerHot.chassisAngle, 0, Core.dt * 5);
                        }

                        // Clamped so the timer stays at zero while stopped.
                        if(performerHot.chassisAnimTimer < 0)
                        {
                            performerHot.chassisAnimTimer = 0;
                        }

                        //horn
                        if(moverHot.stoppedForPlayer)
                        {
                            // The horn sounds at most once every carHornCooldownDuration seconds
                            // while the car is held for the player.
                            if(performerHot.carHornCooldown <= 0 && performerHot.audioSource != null)
                            {
                                // The brake sound plays once per stop, and only if the mover was
                                // still above 0.9 time speed. Clearing playingEngineSoundAlready
                                // lets the engine loop restart when the car moves again.
                                if(performerHot.stoppedAlready == false)
                                {
                                    if(moverHot.timeSpeed > 0.9f)
                                    {
                                        coreAudioManager.StopLoopingSfx(performerHot.audioSource);
                                        performerHot.playingEngineSoundAlready = false;
                                        // Doppler is off for one-shots on a stopped car; the
                                        // moving branch turns it back to 1.
                                        performerHot.audioSource.dopplerLevel = 0;
                                        coreAudioManager.PlaySfxGameplay(SfxCollectionID.EnvironmentSfx, AudioClipID.CarBrake, performerHot.audioSource);
                                        performerHot.stoppedAlready = true;
                                    }
                                }

                                performerHot.audioSource.dopplerLevel = 0;
                                Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.EnvironmentSfx, AudioClipID.CarHorn, performerHot.audioSource, 0);
                                performerHot.carHornCooldown = performerHot.carHornCooldownDuration;
                            }
                        }

                        // The cooldown only ticks down while the car is stopped.
                        if(performerHot.carHornCooldown > 0)
                        {
                            performerHot.carHornCooldown -= Core.dt;
                        }
                    }
                    else
                    {
                        // Zeroed while moving, so the first honk of a new stop is immediate.
                        performerHot.carHornCooldown = 0;

                        performerHot.chassisAnimTimer = 1;

                        performerHot.chassisAnimTimer2 -= Core.dt;

                        // Stored every moving frame so that the stop animation uses the speed at
                        // the moment of stopping.
                        performerHot.chassisPreviousSpeed = moverHot.timeSpeed;

                        performerHot.stoppedAlready = true;

                        // chassisAnimTimer2 starts at 1, set while stopped. For its first 0.5 s
                        // the car leans back toward −2×roll, then eases to 0.
                        if(performerHot.chassisAnimTimer2 > 0.5f)
                        {
                            performerHot.chassisAngle = Mathf.Lerp(performerHot.chassisAngle, -2 * performerHot.chassisRoll, Core.dt * 5);
                        }
                        else
                        {
                            performerHot.chassisAngle = Mathf.Lerp(performerHot.chassisAngle, 0, Core.dt * 2);
                        }
                        if(performerHot.chassisAnimTimer2 < 0)
                        {
                            performerHot.chassisAnimTimer2 = 0;
                        }

                        performerHot.stoppedAlready = false;
                        // The flag makes the engine loop start only once per stretch of movement.
                        if(performerHot.playingEngineSoundAlready == false && performerHot.audioSource != null)
                        {
                            performerHot.audioSource.dopplerLevel = 1;

                            coreAudioManager.PlaySfxGameplayLooping(SfxCollectionID.EnvironmentSfx, AudioClipID.car_engine, performerHot.audioSource);
                            performerHot.playingEngineSoundAlready = true;
                        }

                    }

                    // Tilt is applied about the local x axis on top of the captured default
                    // rotation.
                    performerHot.chassis.localRotation = performerHot.chassisDefaultRotation * Quaternion.Euler(performerHot.chassisAngle, 0, 0);

                    RotateWheels(performerHot.wheels, moverHot);

                    // The first collider stands for all of them, so colliders must be non-empty.
                    if(carsHot[i].colliders[0].enabled == false)
                    {
                        for(int c = 0; c < carsHot[i].colliders.Length; c++)
                        {
                            carsHot[i].colliders[c].enabled = true;
                        }
                    }
                }
                else if(carsHot[i].colliders[0].enabled == true)
                {
                    for(int c = 0; c < carsHot[i].colliders.Length; c++)
                    {
                        carsHot[i].colliders[c].enabled = false;
                    }
                }

                // The bounce runs at any LOD. The timer runs from 1 to 0: for the first 0.15 s the
                // chassis dips toward −0.06, until 0.7 it rises toward 0.035, and after that it
                // settles to 0.
                if(performerHot.doBounce == true)
                {
                    performerHot.doBounceTimer -= Core.dt;

                    if(performerHot.doBounceTimer > 0.85f)
                    {
                        performerHot.chassisPos = Mathf.Lerp(performerHot.chassisPos, -0.06f, Core.dt * 6);
                    }
                    else if(performerHot.doBounceTimer > 0.7f)
                    {
                        performerHot.chassisPos = Mathf.Lerp(performerHot.chassisPos, 0.035f, Core.dt * 8);
                    }
                    else if(performerHot.doBounceTimer < 0.7f)
                    {
                        performerHot.chassisPos = Mathf.Lerp(performerHot.chassisPos, 0, Core.dt * 8);
                    }

                    performerHot.chassis.localPosition = new Vector3(performerHot.chassisDefaultPosition.x, performerHot.chassisDefaultPosition.y + performerHot.chassisPos, performerHot.chassisDefaultPosition.z);

                    // Reset so that a later landing starts a full bounce.
                    if(performerHot.doBounceTimer <= 0)
                    {
                        performerHot.doBounce = false;
                        performerHot.doBounceTimer = 1;

                        performerHot.chassis.localPosition = performerHot.chassisDefaultPosition;

                        performerHot.chassisPos = 0;
                    }
                }

                // Stores the changed copies back at the same index.
                moversHot[i] = moverHot;
                carsHot[i] = performerHot;
            }
        }

        /// <summary>
        /// Takes the spare record and Car at indexOfData and appends them to the ends of carsHot
        /// and carsCold.
        /// </summary>
        protected override void SetMoverToMove(MoveAlongPoints_Hot moverSpareHot, int indexOfData, int fromPoint)
        {
            base.SetMoverToMove(moverSpareHot, indexOfData, fromPoint);

            CarVisualAudio carHot = carsSparesHot[indexOfData];
            Car car = carsSparesCold[indexOfData];

            // RemoveAt shifts later spares down one place, so the same index must be removed from
            // both lists to keep them paired.
            carsSparesHot.RemoveAt(indexOfData);
            carsSparesCold.RemoveAt(indexOfData);

            carsHot.Add(carHot);

            carsCold.Add(car);
        }

        /// <summary>
        /// The reverse of SetMoverToMove: the active entry at indexOfData moves to the end of the
        /// spare lists.
        /// </summary>
        protected override void SetMoverToSpare(MoveAlongPoints_Hot moverHot, int indexOfData)
        {
            base.SetMoverToSpare(moverHot, indexOfData);

            CarVisualAudio carHot = carsHot[indexOfData];
            Car car = carsCold[indexOfData];

            carsHot.RemoveAt(indexOfData);
            carsCold.RemoveAt(indexOfData);

            carsSparesHot.Add(carHot);

            carsSparesCold.Add(car);
        }

        /// <summary>
        /// Expects the car to be active. For a spare car, IndexOf returns −1.
        /// </summary>
        public void PlayerLandsOn(Car car)
        {
            int index = carsCold.IndexOf(car);
            CarVisualAudio carsVis = carsHot[index];

            // Unity's object test is false for a null AudioSource.
            if(carsVis.audioSource)
            {
                carsVis.audioSource.dopplerLevel = 0;
                coreAudioManager.StopLoopingSfx(carsVis.audioSource);

                coreAudioManager.PlaySfxGameplay(SfxCollectionID.EnvironmentSfx, AudioClipID.car_hood_impact, carsVis.audioSource);
            }

            // The bounce itself is animated by UpdateCars.
            carsVis.doBounce = true;

            carsHot[index] = carsVis;
        }

        void RotateWheels(Transform[] wheels, MoveAlongPoints_Hot moverHot)
        {
            int wheelsLength = wheels.Length;
            // The spin is not scaled by dt: at time speed 1, each wheel turns 22° per update,
            // added to its current rotation.
            Quaternion rotationAmount = Quaternion.Euler(moverHot.timeSpeed * 22, 0, 0);

            for(int i = 0; i < wheelsLength; i++)
            {
                wheels[i].localRotation *= rotationAmount;
            }
        }
    }
}
