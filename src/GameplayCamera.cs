/*
 * Drives the gameplay camera each time UpdateCamera is called: it conditions the two camera input
 * axes, picks one camera mode by priority, blends out of the previous mode after a switch, and
 * writes the result to the camera transform and the sun camera. Modes change only through
 * SetCameraMode, which keeps the outgoing mode so the blend can run; a reset skips the blend.
 * Nothing happens until SetPlayerToFollow has supplied a player. Screen shakes start through
 * static methods that act on the instance stored in Awake, and each update applies them on top of
 * the final camera transform.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Kaj.SimpleEasing;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;

namespace Reptile
{
    public class GameplayCamera : MonoBehaviour
    {
        /// <summary>
        /// Stores this component in the static instance used by the screen-shake methods. It
        /// expects the scene to contain a SunFlareGPU with a child Camera, because the lookup is
        /// chained with no null check.
        /// </summary>
        private void Awake()
        {
            instance = this;
            realTf = base.transform;
            this.sunCamTf = UnityEngine.Object.FindObjectOfType<SunFlareGPU>().GetComponentInChildren<Camera>().transform;
            this.cam = base.GetComponent<Camera>();
            this.gameInput = Core.Instance.GameInput;
            this.cameraModeDrag = new CameraModeDrag();
        }

        /// <summary>
        /// The player is assigned before the reset because the reset activates the drag mode with
        /// this.player. The ignored collider list is rebuilt rather than appended to, so colliders
        /// from a previously followed player are dropped.
        /// </summary>
        public void SetPlayerToFollow(Player p)
        {
            this.player = p;
            this.ResetCameraPositionRotation();
            this.IgnoredColliders.Clear();
            this.IgnoredColliders.AddRange(p.GetComponentsInChildren<Collider>());
        }

        public void SetSunCamTransform(Transform sunCameraTransform)
        {
            sunCamTf = sunCameraTransform;
        }

        /// <summary>
        /// Leaves any camera zone and snaps to the drag mode; passing reset true clears the
        /// previous mode, so no blend runs from where the camera was.
        /// </summary>
        public void ResetCameraPositionRotation()
        {
            this.cameraZone = null;
            this.SetCameraMode(this.cameraModeDrag, true);
        }

        public void SetCustomStartPos(Vector3 pos)
        {
        }

        /// <summary>
        /// Per-frame entry point. Order matters: input is processed before the mode is chosen and
        /// updated, the blend and rotation are computed from the mode outputs, and shakes are added
        /// last so they sit on top of this frame's transform.
        /// </summary>
        public void UpdateCamera()
        {
            if (this.player && (base.isActiveAndEnabled))
            {
                // During a hitpause the whole update is skipped, including shakes, but only while
                // the player is not moving; a moving player keeps the camera updating and the
                // hitpause does not count down.
                if (this.hitpause > 0f && this.player.GetVelocity() == Vector3.zero)
                {
                    this.hitpause -= this.dt;
                    return;
                }

                // Kept so a NaN result from the mode can fall back to where the mode was before
                // this update.
                Vector3 startPos = this.cameraMode.positionFinal;
                this.UpdateCameraInput();
                // Mode priority: an explicit lock, then an active zone, then the ability's own
                // mode, then drag. A switch happens only when the wanted mode differs from the
                // current one, so each SetCamLock call, which builds a new lock object, causes a
                // fresh transition even for the same target.
                if (this.camLock != null)
                {
                    CameraModeLock cameraModeLock = this.cameraMode as CameraModeLock;
                    if (cameraModeLock == null)
                    {
                        this.SetCameraMode(this.camLock, false);
                    }
                    else if (cameraModeLock != this.camLock)
                    {
                        this.SetCameraMode(this.camLock, false);
                    }
                }
                else if (this.CameraZoneActive())
                {
                    CameraModeZone cameraModeZone = this.cameraMode as CameraModeZone;
                    if (cameraModeZone == null)
                    {
                        // A new zone mode object is built for each zone change, and it blends in
                        // from whatever mode was active.
                        this.SetCameraMode(this.cameraZone);
                    }
                    else if (cameraModeZone.cameraZone != this.cameraZone)
                    {
                        this.SetCameraMode(this.cameraZone);
                    }
                }
                else if (this.player.ability != null && this.player.ability.customCameraMode != null)
                {
                    if (this.cameraMode != this.player.ability.customCameraMode)
                    {
                        this.SetCameraMode(this.player.ability.customCameraMode, false);
                    }
                }
                else if (this.cameraMode != this.cameraModeDrag)
                {
                    this.SetCameraMode(this.cameraModeDrag, false);
                }
                this.cameraMode.Update(this.fixedFrameCounter);
                Vector3 positionFinal = this.cameraMode.positionFinal;
                Vector3 lookAtPos = this.cameraMode.lookAtPos;
                float tilt = this.cameraMode.tilt;
                // While a previous mode exists both modes keep updating, so the blend runs between
                // two live results instead of a frozen snapshot.
                if (this.cameraModePrev != null)
                {
                    // update previous camera
                    this.cameraModePrev.Update(this.fixedFrameCounter);

                    // With the default transition speed of 2, the fade reaches 1 after 0.5
                    // seconds, and on that frame the current mode's values are used unblended.
                    this.cameraModeFade += this.dt * this.cameraModeTransitionSpeed;
                    if (this.cameraModeFade >= 1f)
                    {
                        // transition done, drop previous camera
                        this.cameraModePrev = null;
                    }
                    else
                    {
                        // transition between camera values
                        float t = this.FadeOut3(this.cameraModeFade);
                        positionFinal = Vector3.Lerp(this.cameraModePrev.positionFinal, positionFinal, t);
                        lookAtPos = Vector3.Lerp(this.cameraModePrev.lookAtPos, lookAtPos, t);
                        tilt = Mathf.Lerp(this.cameraModePrev.tilt, tilt, t);
                    }
                }
                // Pitch and yaw come from the look direction; the roll is then replaced by the
                // mode's tilt, so any roll from LookRotation is discarded.
                Quaternion rotation = Quaternion.LookRotation(lookAtPos - positionFinal, Vector3.up);
                Vector3 eulerAngles = rotation.eulerAngles;
                rotation = Quaternion.Euler(new Vector3(eulerAngles.x, eulerAngles.y, tilt));

                // Only the x component is tested. The mode's own position is reset too, so its
                // next update starts from the last good point.
                if (float.IsNaN(positionFinal.x))
                {
                    cameraMode.positionFinal = startPos;
                    positionFinal = startPos;
                }

                this.realTf.SetPositionAndRotation(positionFinal, rotation);
                if (sunCamTf != null)
                {
                    // The sun camera follows position only; its rotation is left alone.
                    sunCamTf.position = positionFinal;
                }
                this.UpdateScreenShakes();
                // Passed to both modes' Update; before the first completed update it is the
                // default 0, and afterwards it stays at 2.
                this.fixedFrameCounter = 2;
            }
        }

        private bool CameraZoneActive()
        {
            // A zone marked onlyOnGrinds counts as active only while the player grinds; otherwise
            // the priority chain falls through to the next mode.
            return this.cameraZone != null && (!this.cameraZone.onlyOnGrinds || this.player.IsGrinding());
        }

        /// <summary>
        /// Activate receives the outgoing mode, or null on a reset. The fade restarts at 0 on every
        /// switch, so switching again mid-blend drops the older previous mode and blends from the
        /// one just left.
        /// </summary>
        private void SetCameraMode(CameraMode mode, bool reset = false)
        {
            this.cameraModePrev = ((!reset) ? this.cameraMode : null);
            this.cameraMode = mode;
            mode.Activate(this.player, this.cameraModePrev);
            this.cameraModeFade = 0f;
        }

        private void SetCameraMode(CameraZone camZone)
        {
            this.SetCameraMode(new CameraModeZone(camZone));
        }

        /// <summary>
        /// Cubic ease-out on 0..1: the blend moves fast at first and settles slowly. For f = 0.5, 1
        /// - 0.5³ = 0.875.
        /// </summary>
        private float FadeOut3(float f)
        {
            f = 1f - f;
            return 1f - f * f * f;
        }

        /// <summary>
        /// The first axis feeds horizontal orbit and the second vertical orbit. The second is
        /// negated by default through inverted, and CalculateNormalOrbitInput negates it again when
        /// the invertY setting is on, so with invertY on the two flips cancel.
        /// </summary>
        private void UpdateCameraInput()
        {
            float axis = this.gameInput.GetAxis(13);
            float axis2 = this.gameInput.GetAxis(14);
            if (this.ignoreInput)
            {
                axis2 = (axis = 0f);
            }
            if (this.inverted)
            {
                axis2 = -axis2;
            }
            // Mouse mode turns on as soon as the mouse drives either action. Another device can
            // take over only after 0.2 seconds without mouse movement, so tiny stick noise does
            // not cancel mouse orbiting.
            if (axis != 0f || axis2 != 0f)
            {
                // mouse check
                if (gameInput.IsInputSourceForAction(ControllerType.Mouse, 13) ||
                    gameInput.IsInputSourceForAction(ControllerType.Mouse, 14))
                {
                    // mouse input -> camera orbit
                    mouseForOrbit = true;
                }
                else if (lastCamMouseOrbitInputTimer > 0.2f)
                {
                    // other input,
                    // reset input only once it's been some time since we overrode camera input from mouse.
                    mouseForOrbit = false;
                }
            }

            if (this.mouseForOrbit)
            {
                if (axis == 0f && axis2 == 0f)
                {
                    this.lastCamMouseOrbitInputTimer += dt;
                }
                else
                {
                    this.lastCamMouseOrbitInputTimer = 0f;
                }
                // Mouse values are per-frame deltas, so they are rescaled to a 60 fps frame. At
                // 120 fps Core.dt is 1/120 and the scale is 0.5, keeping the orbit speed the same
                // across frame rates.
                float s = 0.016666668f / Core.dt;
                axis *= s;
                axis2 *= s;
                // Mouse mode persists until there have been mouseOrbitDoneDelay seconds, 2 by
                // default, with no camera input.
                this.mouseForOrbit = (this.lastCamMouseOrbitInputTimer < this.mouseOrbitDoneDelay);
            }
            // Stick path only: with the 0.15 dead zone, 0.1 becomes 0, 0.9 snaps to 1, -0.9 to -1,
            // and 0.5 passes unchanged. Mouse deltas skip this clamping.
            if (!this.mouseForOrbit)
            {
                if (axis < this.inputDeadZone && axis > -this.inputDeadZone)
                {
                    axis = 0f;
                }
                else if (axis > 1f - this.inputDeadZone || axis < -1f + this.inputDeadZone)
                {
                    axis = ((axis < 0f) ? -1 : 1);
                }
                if (axis2 < this.inputDeadZone && axis2 > -this.inputDeadZone)
                {
                    axis2 = 0f;
                }
                else if (axis2 > 1f - this.inputDeadZone || axis2 < -1f + this.inputDeadZone)
                {
                    axis2 = ((axis2 < 0f) ? -1 : 1);
                }
            }
            // Modes that disable input get a zero orbitInput rather than a stale value from an
            // earlier frame.
            if (this.cameraMode.inputEnabled)
            {
                this.CalculateOrbitInput(axis, axis2);
            }
            else
            {
                this.orbitInput = Vector2.zero;
            }
        }

        public void SetCamLock(Transform tf)
        {
            camLock = new CameraModeLock(tf, null, false);
        }

        /// <summary>
        /// The lock gets a predicate that stays true while the enemy is not dead, and the lambda
        /// captures the enemy object. The lock remains set until UnsetCamLock is called.
        /// </summary>
        public void SetCamLock(BasicEnemy enemy)
        {
            camLock = new CameraModeLock(enemy.transform, () => !enemy.IsDead(), true);
        }

        public void UnsetCamLock()
        {
            this.camLock = null;
        }

        private void CalculateOrbitInput(float camXInput, float camYInput)
        {
            this.orbitInput = this.CalculateNormalOrbitInput(camXInput, camYInput);
        }

        /// <summary>
        /// The aim sensitivity setting maps onto 0.75..1.8 through Mathf.Lerp, which clamps to that
        /// range; a setting of 0.5 gives 1.275 on both axes.
        /// </summary>
        private Vector2 CalculateNormalOrbitInput(float camXInput, float camYInput)
        {
            float aimSensitivity = Core.Instance.SaveManager.Settings.gameplaySettings.aimSensitivity;
            float sensitivityFactor = Mathf.Lerp(0.75f, 1.8f, aimSensitivity);
            bool invertY = Core.Instance.SaveManager.Settings.gameplaySettings.invertY;
            return new Vector2(camXInput * sensitivityFactor, camYInput * sensitivityFactor * ((!invertY) ? 1 : -1));
        }

        /// <summary>
        /// Overwrites any running hitpause instead of adding to it.
        /// </summary>
        public void StartHitpause(float duration)
        {
            hitpause = duration;
        }

        private void OnDestroy()
        {
            instance = null;
        }

        /// <summary>
        /// Unscaled frame time used for the hitpause countdown, the mode fade and the mouse idle
        /// timer; shake timing and the mouse rescale use Core.dt instead.
        /// </summary>
        public float dt
        {
            get
            {
                return Time.deltaTime;
            }
        }

        private void UpdateScreenShakes()
        {
            // Ends only once the time passes the duration, so the last applied frame runs slightly
            // past it.
            if (screenShaking)
            {
                this.screenShakeTime += Core.dt;
                this.DoScreenShake(this.curShakeTf, this.screenShakeTime, this.screenShakeDuration, this.screenShakeContinuous);
                if (this.screenShakeTime > this.screenShakeDuration)
                {
                    this.screenShaking = false;
                }
            }
        }

        /// <summary>
        /// Shakes the camera's own transform in a random direction in the XY plane. Like the
        /// overload below, it goes through the static instance, so it needs a live GameplayCamera.
        /// </summary>
        public static void StartScreenShake(ScreenShakeType size, float duration = 0.3f, bool continuous = false)
        {
            GameplayCamera.StartScreenShake(instance.realTf, size, duration, UnityEngine.Random.insideUnitCircle.normalized, continuous);
        }

        /// <summary>
        /// Starting a shake while one runs replaces it completely and restarts its time. The frame
        /// counter starts at 1, so the first frame computes a fresh offset.
        /// </summary>
        public static void StartScreenShake(Transform onTransform, ScreenShakeType profile, float duration, Vector3 dir, bool continous)
        {
            instance.curShakeType = profile;
            instance.screenShaking = true;
            instance.curShakeTf = onTransform;
            instance.screenShakeTime = 0f;
            instance.screenShakeDuration = duration;
            instance.screenShakeOriginPos = onTransform.position;
            instance.screenShakeLocalOriginRot = onTransform.localEulerAngles;
            instance.screenShakeContinuous = continous;
            instance.lastScreenShakeLocalPos = Vector3.zero;
            instance.screenShakeFrameCounter = 1;
            instance.screenShakeDir = dir;
        }

        private void DoScreenShake(Transform shakeTf, float shakeTime, float shakeduration, bool continuous)
        {
            // LIGHT and any unmatched type both use the light profile.
            ScreenShake screenShake = instance.screenShakeProfileLight;
            if (this.curShakeType == ScreenShakeType.ULTRALIGHT)
                screenShake = instance.screenShakeProfileUltraLight;
            else if (this.curShakeType == ScreenShakeType.EXTRALIGHT)
                screenShake = instance.screenShakeProfileExtraLight;
            else if (this.curShakeType == ScreenShakeType.JUST_A_BIT_LIGHTER)
                screenShake = instance.screenShakeProfileJustABitLighter;
            else if (this.curShakeType == ScreenShakeType.MEDIUM)
                screenShake = instance.screenShakeProfileMedium;
            else if (this.curShakeType == ScreenShakeType.HEAVY)
                screenShake = instance.screenShakeProfileHeavy;

            // Decay factor from the profile's easing, called with a start of 1, a change of -1 and
            // the shake duration; it scales both the positional and rotational shake.
            float decay = SimpleEasing.SimpleEase(screenShake.shakeDecayEase, shakeTime, 1f, -1f, shakeduration);
            float rollAngle = 15f * Mathf.Sin(Time.time * (screenShake.shakePosSpeed * 0.45f));
            Matrix4x4 rollMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(new Vector3(0f, 0f, rollAngle)), Vector3.one);
            // Reflect across up negates the direction's y. The result is rolled about z by an
            // angle swinging within ±15 degrees, so the shake axis wobbles over time.
            Vector3 shakeDir = rollMatrix.MultiplyPoint(Vector3.Reflect(instance.screenShakeDir, Vector3.up));
            float wave = Time.time * screenShake.shakePosSpeed;
            // Continuous shakes use the fractional part of time × speed, a repeating 0-to-1 ramp;
            // one-shot shakes use a cosine in -1..1.
            if (continuous)
            {
                wave -= (int)wave;
            }
            else
            {
                wave = Mathf.Cos(wave);
            }
            // With the default profile, a magnitude of 0.08, decay 1 and wave 1 give an offset of
            // 0.08 units along shakeDir.
            Vector3 shakeOffset = shakeDir * screenShake.shakePosMagnitude * (wave * decay);
            // The counter cycles 1, 2, 0: new offsets are computed on two frames, and on the third
            // the last offset is reused, which holds the shake still for one frame in three.
            if (instance.screenShakeFrameCounter == 0)
            {
                shakeOffset = instance.lastScreenShakeLocalPos;
            }
            else
            {
                instance.lastScreenShakeLocalPos = shakeOffset;
            }
            instance.screenShakeFrameCounter++;
            if (instance.screenShakeFrameCounter >= 3)
            {
                instance.screenShakeFrameCounter = 0;
            }
            // Pitch and yaw jitter roughly within ±half the rotation magnitude, for example ±1
            // degree with the default 2, scaled by decay. The different noise rows make the two
            // axes move independently.
            Vector3 shakeEuler = new Vector3
            {
                x = (screenShake.shakeRotMagnitude * -0.5f + Mathf.PerlinNoise(Time.time * screenShake.shakeRotSpeed, 6f) * screenShake.shakeRotMagnitude) * decay,
                y = (screenShake.shakeRotMagnitude * -0.5f + Mathf.PerlinNoise(Time.time * screenShake.shakeRotSpeed, 7f) * screenShake.shakeRotMagnitude) * decay,
                z = 0f
            };
            // The offset is applied in the transform's local space and added to its current pose.
            // On the camera this does not build up, because UpdateCamera rewrites its position and
            // rotation every frame before shaking.
            shakeTf.position = shakeTf.position + shakeTf.TransformVector(shakeOffset);
            shakeTf.localRotation = Quaternion.Euler(shakeTf.localEulerAngles + shakeEuler);
        }
        
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; the static shake methods rely on it.
        /// </summary>
        private static GameplayCamera instance;

        internal Player player;

        private CameraMode cameraMode;

        /// <summary>
        /// The mode being blended away from; null when no transition is running.
        /// </summary>
        private CameraMode cameraModePrev;

        /// <summary>
        /// Blend progress from 0 to 1; values at or above 1 end the transition.
        /// </summary>
        private float cameraModeFade;

        [NonSerialized]
        public float postureOffsetTarget;

        internal CameraZone cameraZone;

        public float lookAngleLowest = -45f;

        public float lookAngleHighest = 50f;

        public float lookAtSharpness = 50f;

        public float lookAtVertSharpness = 25f;

        public float postureOffsetSharpness = 10f;

        public float topLocalLookAt = 1.4f;

        public float bottomLocalLookAt = -0.18f;

        public float obstructionCheckRadius = 0.15f;

        /// <summary>
        /// Remaining hitpause seconds; it counts down only while the player's velocity is zero.
        /// </summary>
        private float hitpause;

        internal Transform realTf;

        internal Transform sunCamTf;

        internal Camera cam;

        public List<Collider> IgnoredColliders = new List<Collider>();

        /// <summary>
        /// Passed to the camera modes' Update each frame.
        /// </summary>
        internal int fixedFrameCounter;

        [NonSerialized]
        public bool ignoreInput;

        [NonSerialized]
        public bool mouseForOrbit;

        [NonSerialized]
        public Vector2 orbitInput;

        private GameInput gameInput;

        private CameraModeLock camLock;

        public float joystickFactor = 1.5f;

        public float mouseFactor = 0.5f;

        /// <summary>
        /// Negates the second camera axis before the user's invertY setting is applied.
        /// </summary>
        private bool inverted = true;

        /// <summary>
        /// Stick values below this magnitude become 0, and values within this distance of ±1 snap
        /// to ±1.
        /// </summary>
        private float inputDeadZone = 0.15f;

        /// <summary>
        /// Seconds since mouse orbit input last moved; reset to 0 on any camera input while in
        /// mouse mode.
        /// </summary>
        private float lastCamMouseOrbitInputTimer;

        [Tooltip("Delay after mouse stopped moving before it starts fading back to automatic camera control")]
        public float mouseOrbitDoneDelay = 2f;

        [Tooltip("Duration of fade to automatic camera control when no longer orbiting manually")]
        public float orbitFadeDuration = 5f;

        /// <summary>
        /// With the default of 2, a mode transition completes in 0.5 seconds.
        /// </summary>
        [Tooltip("Default speed of transition between camera modes")]
        public float cameraModeTransitionSpeed = 2f;

        public float maxBelowPlayer;

        public float maxAbovePlayer;

        public float dragDistanceDefault;

        public float dragDistanceMax;

        [Header("Drag")]
        public float defaultCamHeight = 2f;

        public float camHeightSharpness = 60f;

        public float orbitDistanceSharpness = 10f;

        [NonSerialized]
        public CameraModeDrag cameraModeDrag;

        [Header("Grind")]
        [Tooltip("Cam y offset from lookat when grinding horizontally")]
        public float grindHeightOffsetDefault = 0.7f;

        [Tooltip("Cam y offset goes 1 up/down for each these degrees (up to min/max below)")]
        public float grindHeightOffsetAngleQuotient = 18f;

        public float grindHeightOffsetMin = -1f;

        public float grindHeightOffsetMax = 3.5f;

        [Tooltip("How quick camera is pushed behind the player")]
        public float grindPushBehind = 3f;

        public float grindTiltMax = 13f;

        public float grindTiltSpeed = 6f;

        [Header("Wallrun")]
        [Tooltip("How much player is from screen center horizontally")]
        public float wallrunPlayerCenterOffset = 1f;

        [Tooltip("Y pos player on screen")]
        public float wallrunPlayerYOffset = 1f;

        [Tooltip("How much camera drags behind player (fade value)")]
        public float wallrunDragBehind = 5.5f;

        [Tooltip("How much camera looks away from/to wallrun (also influenced by dragBehind)")]
        public float wallrunAwayFromWall = 1.3f;

        public float wallrunTiltAngle = 33f;

        [Header("Vert")]
        [Tooltip("When speed is getting lower than this, start fading to descend cam (with fade done when speed is the same but going downwards)")]
        public float vertSpeedThreshold = 8f;

        [Tooltip("Max angle looking down during descend")]
        public float vertFallAngle = 80f;

        [Tooltip("Max cam dist during descend")]
        public float vertFallCamDist = 5f;

        [Header("Handplant")]
        public float handplantCamDist = 3.5f;

        public float handplantHeightOffsetDefault = 1f;

        [Header("Screenshake")]
        public ScreenShake screenShakeProfileUltraLight;

        public ScreenShake screenShakeProfileExtraLight;

        public ScreenShake screenShakeProfileJustABitLighter;

        public ScreenShake screenShakeProfileLight;

        public ScreenShake screenShakeProfileMedium;

        public ScreenShake screenShakeProfileHeavy;

        private bool screenShaking;

        private Transform curShakeTf;

        private float screenShakeTime;

        private float screenShakeDuration;

        /// <summary>
        /// Cycles 1, 2, 0 while shaking; on 0 the previous offset is reused.
        /// </summary>
        private int screenShakeFrameCounter;

        /// <summary>
        /// Direction given when the shake started; it is reflected and rolled each frame rather
        /// than used directly.
        /// </summary>
        private Vector3 screenShakeDir;

        private Vector3 lastScreenShakeLocalPos;

        private Vector3 screenShakeOriginPos;

        private Vector3 screenShakeLocalOriginRot;

        private bool screenShakeContinuous;

        private ScreenShakeType curShakeType;

        /// <summary>
        /// Tuning for one shake strength: the magnitudes scale the offset and rotation, the speeds
        /// scale time inside the wave, the roll and the noise, and the ease shapes the decay over
        /// the shake's duration.
        /// </summary>
        [Serializable]
        public class ScreenShake
        {
            public float shakePosMagnitude = 0.08f;

            public float shakeRotMagnitude = 2f;

            public float shakePosSpeed = 150f;

            public float shakeRotSpeed = 27.5f;

            public SimpleEasing.EaseType shakeDecayEase = SimpleEasing.EaseType.EaseLinear;
        }
    }
}
