/*
 * Provides the shared state and per-frame steps of a third-person camera that follows a Player,
 * using tuning values read from a GameplayCamera. Each frame, Update records whether the player
 * counts as grounded and then calls the subclass's UpdatePos. UpdatePos usually runs HandleLookAt,
 * HandleCamInput, HandleDragging and HandleObstructions in that order, because each step reads
 * lookAtPos or the orbit fade (manualOrbitFactor) that an earlier step left. position carries the
 * unobstructed camera point from frame to frame, while positionFinal, lookAtPos and tilt are the
 * outputs. Easing goes through LerpTo, which approaches its target exponentially so the speed does
 * not depend on frame rate.
 */
using UnityEngine;

namespace Reptile
{
    public abstract class CameraMode
    {
        //parameters
        protected const int maxObstructions = 32; //set a limit for now, iirc unity will probably complain if I have zero 
        /// <summary>
        /// Easing rate HandleDragging uses to pull the horizontal distance back to default while
        /// the player stands still and orbits.
        /// </summary>
        protected const float backToDefaultDistDamping = 1f;
        /// <summary>
        /// Squared-speed threshold below which the player counts as standing still; it matches a
        /// speed of about 0.0032.
        /// </summary>
        protected const float velocityZeroValueSq = 0.00001f;

        //input/internal
        protected Player player;
        protected GameplayCamera cam;
        /// <summary>
        /// Reusable hit buffer for the sphere cast in HandleObstructions; hits beyond
        /// maxObstructions are not reported.
        /// </summary>
        protected RaycastHit[] obstructions = new RaycastHit[maxObstructions];

        /// <summary>
        /// Sampled at the start of each Update. During UpdatePos, prevSortaGrounded still holds the
        /// previous frame's value, so a change from false to true marks a landing.
        /// </summary>
        protected bool sortaGrounded = true;
        public bool prevSortaGrounded = true;
        public bool inputEnabled; //turn free cam and input in the mode on and off here

        //output
        protected Vector3 position; //basically the previous output, so we can set this every mode back to gameplaycam

        public Vector3 positionFinal;
        public Vector3 lookAtPos;

        public float tilt;

        protected float targetLookAtY;
        internal float lookAtYOffset;

        /// <summary>
        /// Set while the last obstruction check hit something, so the first clear frame afterwards
        /// can use previousObstructedDistance instead of the full length.
        /// </summary>
        protected bool wasObstructed;

        /// <summary>
        /// When set, HandleDragging eases the distance back out to default instead of snapping to
        /// it. It is set after an obstruction clears, or after orbiting while standing still.
        /// </summary>
        protected bool lerpDefaultDistance;
        protected float previousObstructedDistance;
        protected Vector3 localFlatPos;
        protected float lastOrbitTimer; // time since orbiting last stopped and the camera started to fade back in
        /// <summary>
        /// Is 1 while orbit input is active, and at all times with mouse orbiting. After input
        /// stops it falls linearly to 0 over orbitFadeDuration seconds, and the Handle methods use
        /// it to blend between player-driven and automatic behavior.
        /// </summary>
        protected float manualOrbitFactor;
        protected bool straightToNormalHeight;
        protected float postureOffset;

        /// <summary>
        /// The camera's offset from lookAtPos left by the last HandleDragging call. It is zeroed on
        /// Activate so the first frame after activation drags normally.
        /// </summary>
        Vector3 prevDragOffset;

        public CameraMode()
        {
        }

        /// <summary>
        /// Takes over the previous mode's position and look-at point so that switching modes does
        /// not jump the camera; only a mode with no predecessor is placed from scratch by Reset.
        /// </summary>
        public virtual void Activate(Player player, CameraMode modePrev)
        {
            this.player = player;
            cam = player.cam;

            if (modePrev == null) Reset();
            else
            {
                position = modePrev.position;
                lookAtPos = modePrev.lookAtPos;
                targetLookAtY = lookAtPos.y;
            }

            prevDragOffset = Vector3.zero;
        }

        public void Update(int fixedFrameCounter)
        {
            // prevSortaGrounded is written only after UpdatePos, so the landing check in
            // HandleDragging can compare this frame with the last one.
            sortaGrounded = player.TreatPlayerAsSortaGrounded();
            UpdatePos(fixedFrameCounter);
            prevSortaGrounded = sortaGrounded;
        }

        protected abstract void UpdatePos(int fixedFrameCounter);



        protected float dt
        {
            get { return Time.deltaTime; }
        }

        public void Reset()
        {
            // Places the camera dragDistanceMax behind the player's motor direction and
            // defaultCamHeight above the player, looking at a point straight above the player.
            positionFinal = position = player.tf.position + cam.defaultCamHeight * Vector3.up + player.motor.dir * -cam.dragDistanceMax;

            Vector3 lookTemp = (cam.topLocalLookAt + cam.postureOffsetTarget) * Vector3.up;
            lookAtYOffset = lookTemp.y;
            lookAtPos = player.tf.position + lookTemp;
            targetLookAtY = this.lookAtPos.y;

            tilt = 0f;
        }

        /// <summary>
        /// Moves lookAtPos toward a point above the player. The height of that point comes either
        /// from offsetOverride or from the grounded and airborne rules below.
        /// </summary>
        protected void HandleLookAt(int fixedFrameCounter, Vector3? offsetOverride = null)
        {
            Vector3 playerPos = player.tf.position;
            Vector3 espectedLookAtPos = playerPos;

            // immediately set to target if required
            if (offsetOverride.HasValue)
            {
                espectedLookAtPos += offsetOverride.Value;
                targetLookAtY = espectedLookAtPos.y;
            }
            else
            {
                postureOffset = LerpTo(postureOffset, cam.postureOffsetTarget, cam.postureOffsetSharpness);

                if (sortaGrounded)
                    lookAtYOffset = LerpTo(lookAtYOffset, cam.topLocalLookAt * CamHeightFactor(), cam.lookAtVertSharpness);
                else
                {
                    // In the air, the look-at height stays fixed in the world as long as it lies
                    // within bottomLocalLookAt and topLocalLookAt of the player. For example,
                    // targetLookAtY 5, a player at 4 and a posture offset of 0 give an offset of
                    // 1, so a small hop does not move the view.
                    float yOffset = targetLookAtY - playerPos.y - postureOffset;
                    lookAtYOffset = Mathf.Clamp(yOffset, cam.bottomLocalLookAt, cam.topLocalLookAt);
                }

                targetLookAtY = playerPos.y + lookAtYOffset + postureOffset;
            }

                Vector3 vel = player.GetVelocity();
            Vector3 offset = espectedLookAtPos - lookAtPos;
            offset.y = targetLookAtY - lookAtPos.y;
            espectedLookAtPos.y = targetLookAtY;

            // Each axis is eased only while its gap is larger than the distance the player covers
            // in fixedFrameCounter fixed steps; a smaller gap is closed at once. For example, x
            // velocity 10, fixedDeltaTime 0.02 and one step give 0.2, so a 0.5 gap is eased and a
            // 0.1 gap snaps.
            if (Mathf.Abs(offset.x) > Mathf.Abs(vel.x * Time.fixedDeltaTime * fixedFrameCounter))
                espectedLookAtPos.x = LerpTo(lookAtPos.x, espectedLookAtPos.x, cam.lookAtSharpness);
            if (Mathf.Abs(offset.y) > Mathf.Abs(vel.y * Time.fixedDeltaTime * fixedFrameCounter))
                espectedLookAtPos.y = LerpTo(lookAtPos.y, targetLookAtY, cam.lookAtVertSharpness);
            if (Mathf.Abs(offset.z) > Mathf.Abs(vel.z * Time.fixedDeltaTime * fixedFrameCounter))
                espectedLookAtPos.z = LerpTo(lookAtPos.z, espectedLookAtPos.z, cam.lookAtSharpness);

            lookAtPos.x = espectedLookAtPos.x;
            // The vertical look-at never ends above targetLookAtY.
            lookAtPos.y = espectedLookAtPos.y;
            lookAtPos.z = espectedLookAtPos.z;
            if (lookAtPos.y > targetLookAtY) lookAtPos.y = targetLookAtY;
        }

        /// <summary>
        /// Turns pos around lookAtPos by the orbit input and returns the new point. It also
        /// advances the orbit fade timer that sets manualOrbitFactor, so it runs every frame even
        /// when input is disabled.
        /// </summary>
        protected Vector3 HandleCamInput(Vector3 pos, Vector2? extraInput = null)
        {
            Vector2 orbitStruct = Vector2.zero;

            if (inputEnabled)
            {
                orbitStruct = cam.orbitInput * (cam.mouseForOrbit ? cam.mouseFactor : cam.joystickFactor);

                if (extraInput != null)
                    orbitStruct += extraInput.Value * cam.joystickFactor;
                // Scaling by 60 * dt keeps the turn rate per second the same at any frame rate; at
                // 60 frames per second one input unit turns one degree per frame.
                orbitStruct *= 60f * dt;
            }

            if (orbitStruct != Vector2.zero)
            {
                OrbitVector newPos = OrbitVector.FromTo(pos, lookAtPos);

                newPos.angleVert += orbitStruct.y;
                newPos.angleHor -= orbitStruct.x;
                // The vertical angle is clamped so the camera cannot go past lookAngleLowest or
                // lookAngleHighest.
                newPos.angleVert = Mathf.Clamp(newPos.angleVert, cam.lookAngleLowest, cam.lookAngleHighest);
                pos = newPos.GetPos(lookAtPos);
            }

            // Example: with orbitFadeDuration 2, one second after the last input the timer is 0.5,
            // so manualOrbitFactor is 0.5.
            if (orbitStruct != Vector2.zero || cam.mouseForOrbit) lastOrbitTimer = 0f;
            else lastOrbitTimer += dt / cam.orbitFadeDuration;

            manualOrbitFactor = Mathf.Clamp01(1f - lastOrbitTimer);

            return pos;
        }

        /// <summary>
        /// Moves the camera along with the player, keeps its horizontal distance between the
        /// default and the maximum, and eases its height. Each optional argument replaces one
        /// default: a fixed height offset from the look-at point, a pull toward behind the player,
        /// or a different distance.
        /// </summary>
        protected Vector3 HandleDragging(Vector3 pos, float? heightOffset = null, float? pushBehind = null,
            float? horDistMaxOverride = null, float? horDistDefaultOverride = null)
        {
            Vector3 playerPos = player.tf.position;
            Vector3 velocity = player.GetPracticalWorldVelocity();

            float minMoveSpeed = player.minMoveSpeed + 0.1f;
            bool movementEnough = (velocity.x * velocity.x + velocity.z * velocity.z) > minMoveSpeed * minMoveSpeed;
            float idealCamHeight = playerPos.y + cam.defaultCamHeight * CamHeightFactor();

            bool isInputting = cam.orbitInput != Vector2.zero;

            // With no stick input and the fade still at 1, the camera holds its last offset from
            // the look-at point. With mouse orbiting this happens on every idle frame, because the
            // fade timer never advances.
            if (!isInputting && manualOrbitFactor == 1 && prevDragOffset != Vector3.zero)
            {
                return lookAtPos + prevDragOffset;
            }

            // While orbiting, the camera moves with the player's velocity so the chosen angle is
            // kept. Once the fade reaches 0, it is carried only by the distance rules below.
            Vector3 temp = movementEnough ? velocity * manualOrbitFactor : Vector3.zero;
            if (sortaGrounded)
                temp.y = velocity.y;
            else
            {
                // Falling or rising below 10 adds no vertical follow, 12 gives half and 14 or more
                // gives full; for example, velocity.y -12 gives (12 - 10) / 4 = 0.5.
                float airFalsification = Mathf.Clamp01((Mathf.Abs(velocity.y) - 10f) / 4f);
                temp.y = airFalsification * velocity.y * manualOrbitFactor;
            }

            pos += temp * dt;

            localFlatPos = pos - playerPos;
            localFlatPos.y = 0f;

            float horDistDefault = horDistDefaultOverride != null ? horDistDefaultOverride.Value : cam.dragDistanceDefault;
            float horDistMax = horDistMaxOverride != null ? horDistMaxOverride.Value : cam.dragDistanceMax;
            float horDist = localFlatPos.magnitude;

            // move cam in 
            if (horDist > horDistMax)
            {
                horDist = horDistMax;
            }
            // let cam drift out after speeding up
            else if (horDist < horDistDefault && velocity.sqrMagnitude > velocityZeroValueSq)
            {
                if (lerpDefaultDistance)
                {
                    horDist = LerpTo(horDist, horDistDefault, cam.orbitDistanceSharpness);
                    // The flag is cleared only when the eased value lands exactly on the default.
                    if (horDist == horDistDefault) lerpDefaultDistance = false;
                }
                else horDist = horDistDefault;
            }
            // restore to default distance slowly after orbiting cam by input.
            else if (isInputting && velocity.sqrMagnitude <= velocityZeroValueSq)
            {
                horDist = LerpTo(horDist, horDistDefault, backToDefaultDistDamping);
                lerpDefaultDistance = true;
            }

            // The pull toward behind the player has rate 0 while manualOrbitFactor is 1, because
            // exp(0) leaves the direction unchanged; it reaches full strength once the fade ends.
            if (pushBehind != null)
                localFlatPos = horDist * (LerpTo(localFlatPos.normalized, -player.dir, pushBehind.Value * (1f - manualOrbitFactor)));
            else
                localFlatPos = horDist * localFlatPos.normalized;

            previousObstructedDistance = LerpTo(previousObstructedDistance, horDistDefault, 1f);

            // A landing without mouse orbiting makes the camera return straight to its ideal
            // height; input, being airborne or using the mouse cancels this.
            if (!cam.mouseForOrbit && (!prevSortaGrounded && sortaGrounded))
            {
                straightToNormalHeight = true;
            }

            if (isInputting || !sortaGrounded || cam.mouseForOrbit)
            {
                straightToNormalHeight = false;
            }

            float myCurrentTargetHeight = pos.y;
            if (heightOffset != null)
            {
                // Factor 1 keeps the current height, and factor 0 sets the height to lookAtPos.y
                // plus the given offset.
                myCurrentTargetHeight = Mathf.Lerp(lookAtPos.y + heightOffset.Value, myCurrentTargetHeight, manualOrbitFactor);
            }
            else
            {
                float playerYPos = playerPos.y;
                // The height is clamped within maxBelowPlayer and maxAbovePlayer of the player
                // before any easing.
                if (pos.y < playerYPos - cam.maxBelowPlayer) myCurrentTargetHeight = pos.y = playerYPos - cam.maxBelowPlayer;
                if (pos.y > playerYPos + cam.maxAbovePlayer) myCurrentTargetHeight = pos.y = playerYPos + cam.maxAbovePlayer;

                // cam should return to straight view after the player lands, though manual cam input overrides this. Same thing for mouse controls
                if (straightToNormalHeight)
                    myCurrentTargetHeight = idealCamHeight;
                else if (sortaGrounded && !isInputting && movementEnough)
                {
                    myCurrentTargetHeight = Mathf.Lerp(idealCamHeight, myCurrentTargetHeight, manualOrbitFactor);
                }
            }

            Vector3 retVal = playerPos + localFlatPos;
            retVal.y = LerpTo(pos.y, myCurrentTargetHeight, cam.camHeightSharpness);
            // The offset is stored so the hold case at the top of this method can reuse it.
            prevDragOffset = retVal - lookAtPos;
            return retVal;
        }

        protected Vector3 HandleObstructions(Vector3 pos)
        {
            return HandleObstructions(pos, lookAtPos);
        }

        protected Vector3 HandleObstructions(Vector3 pos, Vector3 target)
        {
            // Sphere-casts from the target back toward pos and moves the camera to the nearest
            // hit. obstrDir is flipped so that it points from target to pos.
            Vector3 obstrDir = target - pos;
            float obstrLen = obstrDir.magnitude;
            obstrDir = -obstrDir / obstrLen;

            const int layerMask = 8388625;
            int obstrCount = Physics.SphereCastNonAlloc(target, cam.obstructionCheckRadius, obstrDir,
                obstructions, obstrLen, layerMask, QueryTriggerInteraction.Ignore);

            float minObstr = float.MaxValue;

            for (int i = 0; i < obstrCount; i++)
            {
                // Hits at distance 0, which overlap the cast's start, and colliders in
                // IgnoredColliders are skipped.
                if (obstructions[i].distance > 0f
                    && obstructions[i].distance < minObstr
                    && !cam.IgnoredColliders.Contains(obstructions[i].collider)
                   )
                {
                    minObstr = obstructions[i].distance;
                }
            }

            if (minObstr < float.MaxValue)
            {
                previousObstructedDistance = obstrLen = minObstr;
                wasObstructed = true;
            }
            else if (wasObstructed)
            {
                // On the first clear frame after an obstruction, the camera stays at the eased
                // distance and lerpDefaultDistance makes the drag ease outward instead of jumping.
                obstrLen = previousObstructedDistance;
                lerpDefaultDistance = true;
                wasObstructed = false;
            }

            return target + obstrLen * obstrDir;
        }

        protected void HandleTilt(float angle)
        {
            tilt = LerpTo(tilt, angle, 6f);
        }

        /// <summary>
        /// Returns the player's up.y, with negative values scaled by 0.4; for example, upright
        /// gives 1 and upside down gives -0.4.
        /// </summary>
        protected float CamHeightFactor()
        {
            float playerUpY = player.tf.up.y;
            if (playerUpY < 0f)
                playerUpY *= 0.4f;
            return playerUpY;
        }

        /// <summary>
        /// Closes the fraction 1 - exp(-rate * dt) of the gap each call; for example, rate 6 at dt
        /// 1/60 moves about 9.5% of the way. A rate of 0 leaves val unchanged.
        /// </summary>
        protected float LerpTo(float val, float target, float rate)
        {
            return Mathf.Lerp(target, val, Mathf.Exp(-rate * dt));
        }

        protected Vector3 LerpTo(Vector3 val, Vector3 target, float rate)
        {
            return Vector3.Lerp(target, val, Mathf.Exp(-rate * dt));
        }

        /// <summary>
        /// Spherical camera offset: the horizontal angle in degrees from the x axis, the elevation
        /// angle in degrees, and the distance. FromTo and GetPos convert back and forth around a
        /// look-at point.
        /// </summary>
        protected struct OrbitVector
        {
            public float angleHor;
            public float angleVert;
            public float dist;

            public static OrbitVector Lerp(OrbitVector look1, OrbitVector look2, float f)
            {
                OrbitVector ret = new OrbitVector();
                // LerpAngle takes the shorter way around the circle, so 350 and 10 blend through
                // 0.
                ret.angleHor = Mathf.LerpAngle(look1.angleHor, look2.angleHor, f);
                ret.angleVert = Mathf.LerpAngle(look1.angleVert, look2.angleVert, f);
                ret.dist = Mathf.Lerp(look1.dist, look2.dist, f);
                return ret;
            }

            public static OrbitVector FromTo(Vector3 pos, Vector3 lookAt)
            {
                OrbitVector orbitVector = new OrbitVector();
                Vector3 orbitDir = pos - lookAt;
                orbitVector.angleHor = Mathf.Atan2(orbitDir.z, orbitDir.x) * Mathf.Rad2Deg;
                // Rotating by angleHor around up brings the offset into the XY plane with zero z.
                // Its x is then the horizontal length, so the elevation is atan2(y, x).
                Vector3 temp = Quaternion.AngleAxis(orbitVector.angleHor, Vector3.up) * orbitDir;
                orbitVector.dist = temp.magnitude;
                orbitVector.angleVert = Mathf.Atan2(temp.y, temp.x) * Mathf.Rad2Deg;
                return orbitVector;
            }

            public Vector3 GetPos(Vector3 lookAt)
            {
                // Builds the offset in the XY plane from the elevation and distance, then undoes
                // the FromTo rotation with -angleHor.
                Vector3 temp = new Vector3(Mathf.Cos(angleVert * Mathf.Deg2Rad), Mathf.Sin(angleVert * Mathf.Deg2Rad), 0f) * dist;
                temp = Quaternion.Euler(0f, -angleHor, 0f) * temp;
                return lookAt + temp;
            }
        }
    }
}
