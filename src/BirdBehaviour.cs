/*
 * Drives shaken birds each frame. They climb, fly off along their move direction, level out after
 * a few seconds, and are reset once they are out of view. One timer per bird in the updated span
 * is kept between frames, indexed relative to startIndex.
 */
using UnityEngine;

namespace Reptile{
    public class BirdBehaviour : StreetLifeBehaviour{
        /// <summary>
        /// One entry per bird in the span, so the constructor's length must be at least every
        /// length passed to UpdateStreetLife.
        /// </summary>
        private float[] stopVerticalSpeedTimers;

        public BirdBehaviour(int length){
            this.stopVerticalSpeedTimers = new float[length];
        }

        ~BirdBehaviour(){
            this.stopVerticalSpeedTimers = null;
        }


        public override void UpdateStreetLife(StreetLifeCluster cluster, StreetLifeHot[] streetLifeHotArray, int startIndex, int length){
            float dt = Core.dt;

            for(int i = startIndex; i < (startIndex + length); i++){
                float stopVertTimer = this.stopVerticalSpeedTimers[i - startIndex];

                if(streetLifeHotArray[i].isShook){
                    VerticalSpeed(ref streetLifeHotArray[i], dt);

                    stopVertTimer += dt;
                    // The timer only grows while the bird is shaken. After 3.8 s the climb stops:
                    // acceleration is zeroed and vertical speed drops by 2 per second without
                    // going below zero, so 5 reaches 0 in 2.5 s.
                    if(stopVertTimer > 3.8f){
                        streetLifeHotArray[i].verticalAcc = 0.0f;
                        streetLifeHotArray[i].verticalSpeed = Mathf.Max(streetLifeHotArray[i].verticalSpeed - 2.0f * dt, 0.0f);

                    }
                    streetLifeHotArray[i].transform.position += streetLifeHotArray[i].moveDir * streetLifeHotArray[i].moveAwaySpeed * dt;
                }

                // Restoring 30 matches Bird's initial value and undoes the zeroing above before
                // the reset.
                if(streetLifeHotArray[i].wasShook && IsNotInView(cluster, ref streetLifeHotArray[i])){
                    stopVertTimer = 0.0f;
                    streetLifeHotArray[i].verticalAcc = 30.0f;
                    ResetBack(cluster, ref streetLifeHotArray[i], true);
                }

                this.stopVerticalSpeedTimers[i - startIndex] = stopVertTimer;
            }
        }

        public override void Move(StreetLifeCluster cluster, StreetLife life, ref StreetLifeHot streetLifeHot, Transform otherTransform){
            // Starts the climb at 60% of the cap; with Bird's 7.5 cap that gives 4.5.
            streetLifeHot.verticalSpeed = streetLifeHot.maxVerticalSpeed * 0.6f;
            base.Move(cluster, life, ref streetLifeHot, otherTransform);
        }
    }
}
