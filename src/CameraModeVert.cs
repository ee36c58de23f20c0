/*
 * Frames a vert (ramp) move until the player orbits by hand. From then on it uses the plain drag
 * camera until the next Activate. Otherwise it derives a phase from vertical speed: 0 while
 * climbing fast, up to 0.5 as the climb slows, and 1 once falling. The phase raises the look-at
 * along the player's up axis and blends the camera from the orbit captured while climbing to a
 * fixed fall orbit behind the player.
 */
using UnityEngine;

namespace Reptile
{
    public class CameraModeVert : CameraMode
    {
        private bool goingUp = false;
        private bool orbiting = false;
        private float phasePrev = 0f;
        private float phaseOrig = 0f;
        private float phaseTarget = 0f;
        private float phaseOrigTime = 0f;
        private float phaseTargetTime = 0f;
        private OrbitVector lookStart = new OrbitVector();

        VertAbility vertAbility;

        public CameraModeVert(VertAbility vertAbility)
        {
            this.vertAbility = vertAbility;
        }

        public override void Activate(Player player, CameraMode modePrev)
        {
            base.Activate(player, modePrev);
            inputEnabled = true;
            goingUp = true;
            orbiting = false;
        }

        protected override void UpdatePos(int fixedFrameCounter)
        {
            orbiting = orbiting || cam.orbitInput != Vector2.zero;
            if (orbiting)
            {
                HandleLookAt(fixedFrameCounter);
                position = HandleCamInput(position);
                position = HandleDragging(position);
            }
            else
            {
                float vertSpeed = player.reallyMovedVelocity.y;
                float threshold = cam.vertSpeedThreshold;
                // Once the player falls faster than the threshold, goingUp stays false until the
                // next Activate, so the phase stays at 1.
                if (goingUp && vertSpeed < -threshold) goingUp = false;

                float phase;
                if (!goingUp)
                {
                    phase = 1f;
                }
                else
                {
                    if (vertSpeed > threshold)
                    {
                        phase = 0f;
                        phaseTarget = 0f;
                    }
                    else
                    {
                        // Example: threshold 4 and a speed of 2 give 0.25, and a speed of -2 gives
                        // 0.75; the value is continuous at both thresholds.
                        phase = (1f - vertSpeed / threshold) * 0.5f;
                    }
                }

                if (phase != phasePrev)
                {
                    SetPhase(phase);
                    phasePrev = phase;
                }

                // Each phase change is spread over one fixed time step starting from the previous
                // target, and InverseLerp clamps the blend between 0 and 1.
                float smoothFactor = Mathf.InverseLerp(phaseOrigTime, phaseTargetTime, Time.time);
                float myFac = Mathf.Lerp(phaseOrig, phaseTarget, smoothFactor);
                HandleLookAt(fixedFrameCounter, player.visualTf.up * (1.5f * myFac));

                if (phase == 0f)
                {
                    // The orbit is re-captured every climbing frame, so the later blend starts
                    // from wherever the camera was when the climb slowed.
                    lookStart = OrbitVector.FromTo(position, lookAtPos);
                    position = HandleDragging(position);
                }
                else
                {
                    OrbitVector lookFinal = new OrbitVector();
                    // The negated forward direction makes the fall orbit sit behind the player.
                    lookFinal.angleHor = Mathf.Atan2(-player.tf.forward.z, -player.tf.forward.x) * Mathf.Rad2Deg;
                    lookFinal.angleVert = cam.vertFallAngle;
                    lookFinal.dist = cam.vertFallCamDist;
                    float fade = FadeInOut(myFac);
                    OrbitVector mixLook = OrbitVector.Lerp(lookStart, lookFinal, fade);
                    position = mixLook.GetPos(lookAtPos);
                }
            }
            positionFinal = HandleObstructions(position);
        }

        /// <summary>
        /// Smoothstep: 3f² - 2f³. For example, 0.5 gives 0.5 and 0.25 gives 0.15625.
        /// </summary>
        private float FadeInOut(float f)
        {
            return (3f - 2f * f) * f * f;
        }

        public void SetPhase(float phase)
        {
            phaseOrig = phaseTarget;
            phaseTarget = phase;
            phaseOrigTime = Time.time;
            phaseTargetTime = phaseOrigTime + Time.fixedDeltaTime;
        }
    }
}
