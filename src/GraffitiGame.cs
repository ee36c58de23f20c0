/*
 * Runs the graffiti minigame at one spot, from the first aim input to painting the finished piece.
 * Init must run first: it builds one Target per child of the size-specific root, centres the
 * active target, sets up the cameras and the character puppet, and switches input to a dedicated
 * map. Update drives GraffitiGameState, and SetState does the one-time entry work. In MAIN_STATE,
 * each accepted flick from the active target to another appends that target's index to
 * targetsHitSequence, starts a new line segment and restarts the GrafCamState camera sequence. The
 * art is then chosen by sequence, or by character for S spots, and painted. End restores input and
 * destroys this object along with the camera and puppet it parented to the spot.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Kaj.SimpleEasing;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering;

namespace Reptile
{
    public class GraffitiGame : MonoBehaviour
    {
        /// <summary>
        /// Filled in Init only for spots larger than S, with art of the spot's size whose
        /// unlockable is unlocked for the platform user. GetAvailableTargets uses it to decide
        /// which targets stay reachable.
        /// </summary>
        private List<GraffitiArt> unlockedGraffiti = new List<GraffitiArt>();

        /// <summary>
        /// Result of GetAvailableTargets, tested per target index through TargetIsNotAllowed. It is
        /// recomputed by RefreshLockedTargets after each hit, as the sequence grows.
        /// </summary>
        private int availableTargets;

        private EffectsUI effectsUI;

        private Material m_LineMaterial;

        /// <summary>
        /// Normalized aim from the previous frame. A zero value counts as "no previous aim", and
        /// TargetingUpdate treats that as a reload of the spray.
        /// </summary>
        private Vector3 lastAim;

        private Vector3 aim = Vector3.zero;

        private GraffitiGame.GraffitiGameState state;

        private float stateTimer;

        private Transform UICameraTf;

        /// <summary>
        /// Seconds after Init and after every hit during which TargetingUpdate zeroes the aim, so a
        /// flick cannot chain straight into the next target.
        /// </summary>
        private float sprayWaitDuration = 0.14f;

        private GraffitiSpot gSpot;

        /// <summary>
        /// Accumulates time while aim magnitude exceeds 0.6 and resets only on a hit. A hit check
        /// needs more than 0.04 s, and more than 1.5 s forces a reload.
        /// </summary>
        private float shootTargetTimer;

        /// <summary>
        /// Cleared after each hit so a held direction cannot trigger again. It is set back when the
        /// aim changes direction, is released, or has been held past 1.5 s.
        /// </summary>
        private bool reloadedSpray;

        private float sprayWait;

        /// <summary>
        /// Array indices of the hit targets, in hit order; a target's array index equals its
        /// sibling index. The starting target is not added. Reaching targets.Length entries means
        /// every target is done, and the last entry is removed before FindBySequence in SHOW_PIECE.
        /// </summary>
        private List<int> targetsHitSequence = new List<int>();

        private Vector3 slashCardinal;

        private Player player;

        private GraffitiArtInfo graffitiArtInfo;

        /// <summary>
        /// Base distance of the graffiti camera from the spot. Each hit picks a distance within
        /// ±0.25 of it.
        /// </summary>
        private float distanceToGrafSpot = 2.65f;

        private GraffitiGame.Target lastActiveTarget;

        private GraffitiGame.Target activeTarget;

        /// <summary>
        /// One entry per child of the chosen size root. Index 0 is special: it can only be hit when
        /// one target is left, and it shows the centre sprite while open.
        /// </summary>
        private GraffitiGame.Target[] targets;

        public GameObject LinePrefab;

        /// <summary>
        /// The segment currently being drawn. Each hit pins its end on the hit target and clones it
        /// so the next segment starts there, leaving earlier segments on screen.
        /// </summary>
        private LineRenderer line;

        public Sprite targetOpenSprite;

        public Sprite targetActiveSprite;

        public Sprite targetLockedSprite;

        public Sprite targetOpenCenterSprite;

        public Sprite targetBackgroundCleared;

        public GameObject backgroundCircle;

        private Vector3 originalTargetScale = Vector3.one;

        /// <summary>
        /// The timer starts at target count × this value and drains at 0.2 per second. For example,
        /// 5 targets × 1.5 = 7.5 units lasts 37.5 seconds.
        /// </summary>
        public float TimePerTarget = 1.5f;

        private float timeRemaining;

        /// <summary>
        /// Set to 25 on entering SHOW_PIECE. After 0.2 s it decays by 75 or 150 per second down to
        /// a floor of 0.35.
        /// </summary>
        private float showPieceCamSpeed;

        private readonly float startZoomDistance = 0.2f;

        private readonly float fastCamDuration = 0.1f;

        private readonly float hitlagCamDuration = 0.18f;

        private readonly float flashDuration = 0.03f;

        private readonly float flashFade = 0.03f;

        private readonly float showPieceDuration_S_M = 1.25f;

        private readonly float showPieceDuration_L_XL = 1.45f;

        private AudioManager audioManager;

        private GameInput gameInput;

        private BaseModule baseModule;

        private Vector2 mouseInput;

        /// <summary>
        /// True while the pointer axes come from the mouse, in which case aim uses the accumulated
        /// mouseInput instead of the stick. It is cleared on MAIN_STATE entry, on every hit and on
        /// recentring.
        /// </summary>
        private bool mouseWasUsed;

        private const float MouseInputSqrDeadzone = 0.05f;

        /// <summary>
        /// A hit counts as QUICK when timeRemaining fell by at most this much since the previous
        /// hit. At the 0.2 per second drain that is 0.35 s of real time.
        /// </summary>
        private const float QuickThreshold = 0.07f;

        /// <summary>
        /// Value of timeRemaining at the previous hit. Init seeds it with the starting value so the
        /// first hit has a reference.
        /// </summary>
        private float previousHitTime;

        private GraffitiGame.Target previousHitTarget;

        private IGameTextLocalizer localizer;

        /// <summary>
        /// Localized label refreshed on every language change. It is shown under the title in
        /// SHOW_PIECE when the player's newGraffitiBonusMulti is not 1.
        /// </summary>
        private string graffitiNewText = string.Empty;

        private const string GRAFFITI_NEW_LOCALIZATION_KEY = "GAMEPLAY_NEW";

        /// <summary>
        /// Wraps the art title in single quotes for the on-screen title.
        /// </summary>
        private const string GRAFFITI_DISPLAY_FORMAT = "'{0}'";

        private CharacterVisual characterPuppet;

        /// <summary>
        /// Advances 1.64 per second, and its fractional part samples targetScale. That gives one
        /// pulse about every 0.61 s.
        /// </summary>
        private float targetScaleAnimTime;

        /// <summary>
        /// Cycles 0, 1, 2. On the 0 call the previous position offset is reused, so the position
        /// shake changes on two of every three calls.
        /// </summary>
        private int posShakeFramer;

        private Vector3 lastPosShake;

        private GraffitiArt grafArt;

        /// <summary>
        /// Camera sub-state used only inside MAIN_STATE. It stays at its default, STARTZOOM, until
        /// the first hit. Each hit then runs FAST, then HITLAG, then SLOW.
        /// </summary>
        private GraffitiGame.GrafCamState grafCamState;

        /// <summary>
        /// Culling mask saved in InitVisual. COMPLETE_TARGETS removes layer 15 from it, and
        /// SHOW_PIECE restores it.
        /// </summary>
        private int graffitiCamDefaultCulling;

        /// <summary>
        /// Start of the current camera move, captured by SetCameraTarget from the camera's position
        /// at that moment.
        /// </summary>
        private Vector3 lastCamPos;

        /// <summary>
        /// End of the current camera move. SLOW also uses it, with lastCamPos, to drift past the
        /// target.
        /// </summary>
        private Vector3 camTargetPos;

        private Transform graffitiCameraTf;

        private Transform closeUpCameraTf;

        private Transform closeUpCameraRotatorTf;

        private GraffitiEffect graffitiSlash;

        /// <summary>
        /// Set to 100 whenever a slash or finish effect spawns, then decayed each frame. It drives
        /// the effect speed and, once low, the puppet animation speed in SLOW.
        /// </summary>
        private float effectSpeed;

        /// <summary>
        /// 0 during HITLAG and 1 otherwise, passed to the slash effect every MAIN_STATE frame.
        /// </summary>
        private float effectStun;

        private float camTimer;

        /// <summary>
        /// One of eight directions from GetClosestCardinalDirection. Its name builds the puppet
        /// slash animation state name.
        /// </summary>
        private Side slashSide;

        private GraffitiGame.HitSpeed currentHitSpeed;

        /// <summary>
        /// Built by CreateProperties from InitVisual and looked up by currentHitSpeed in
        /// ScreenShakeGraffitiCam. A shake before InitVisual would find no dictionary.
        /// </summary>
        private Dictionary<GraffitiGame.HitSpeed, GraffitiGame.VisualProperties> visualPropertiesDict;

        private Vector3 lastSlashDir;

        /// <summary>
        /// World position the shake offsets are applied around. It is captured at HITLAG start and
        /// at SHOW_PIECE entry, and SHOW_PIECE moves it along with the camera drift.
        /// </summary>
        private Vector3 screenShakeOriginPos;

        /// <summary>
        /// Local Euler rotation that the rotation shake is added to, captured at the same moments
        /// as screenShakeOriginPos.
        /// </summary>
        private Vector3 screenShakeLocalOriginRot;

        [SerializeField]
        protected AnimationCurve targetScale;

        public void Init(Player p, GraffitiSpot g)
        {
            // Update reads baseModule, which stays null until this runs, so Init must run before
            // the first Update.
            this.gameInput = Core.Instance.GameInput;
            this.baseModule = Core.Instance.BaseModule;
            this.effectsUI = Core.Instance.UIManager.effects;
            this.player = p;
            this.gSpot = g;
            this.graffitiArtInfo = g.GraffitiArtInfo;
            this.audioManager = p.AudioManager;
            // Lets the spot enter its own graffiti mode before any targets or visuals exist.
            this.gSpot.StartGraffitiMode(this.player);
            this.UICameraTf = base.transform.Find("UICamera");
            this.sprayWait = this.sprayWaitDuration;
            this.reloadedSpray = true;
            this.backgroundCircle.SetActive(true);
            // The child of "Targets" at the numeric value of the spot size is used, so those
            // children must be ordered like GraffitiSize.
            Transform targetsRoot = base.transform.Find("Targets").GetChild((int)this.gSpot.size);
            targetsRoot.gameObject.SetActive(true);
            this.targets = new GraffitiGame.Target[targetsRoot.childCount];
            for (int i = 0; i < targetsRoot.childCount; i++)
            {
                Transform targetTf = targetsRoot.GetChild(i);
                // The array index i equals the child's sibling index, and HitTarget relies on this
                // when it records sibling indices as array indices.
                this.targets[i] = new GraffitiGame.Target(
                    targetTf,
                    TransformExtentions.FindRecursive(targetTf, "TargetSprite").GetComponent<SpriteRenderer>(),
                    TransformExtentions.FindRecursive(targetTf, "BackgroundSprite").GetComponent<SpriteRenderer>(),
                    TransformExtentions.FindRecursive(targetTf, "Ring"),
                    this,
                    i);
                // The first child snaps to the UI camera position. UpdateMainStateVisual then
                // eases it back to local zero at 30% per frame, so the targets fly in from the
                // camera.
                targetTf.GetChild(0).position = this.UICameraTf.position;
            }
            // All open targets pulse relative to target 0's sprite scale.
            this.originalTargetScale = this.targets[0].TargetTransform.localScale;
            // S spots leave unlockedGraffiti empty, because their art is chosen by character in
            // SHOW_PIECE rather than by sequence.
            if (this.gSpot.size != GraffitiSize.S)
            {
                List<GraffitiArt> artOfSize = this.graffitiArtInfo.FindBySize(this.gSpot.size);
                AUser user = Core.Instance.Platform.User;
                for (int i = 0; i < artOfSize.Count; i++)
                {
                    GraffitiArt art = artOfSize[i];
                    if (user.GetUnlockableSaveDataFor(art.unlockable).IsUnlocked)
                    {
                        this.unlockedGraffiti.Add(art);
                    }
                }
            }
            // Computed with an empty sequence, giving the targets reachable by the first flick.
            this.availableTargets = this.graffitiArtInfo.GetAvailableTargets(this.unlockedGraffiti, this.targetsHitSequence, this.gSpot.size);
            // Must precede InitVisual, which starts the first line segment at the active target.
            this.SetActiveTargetToCenter();
            this.previousHitTarget = this.activeTarget;
            // For example, 5 targets with TimePerTarget 1.5 start at 7.5.
            this.timeRemaining = (float)this.targets.Length * this.TimePerTarget;
            // Seeding with the starting value means the first hit is QUICK only if it lands within
            // 0.07 of drain, or 0.35 s.
            this.previousHitTime = this.timeRemaining;
            this.InitVisual();
            this.SetState(GraffitiGame.GraffitiGameState.MAIN_STATE);
            // Only controller map 4 stays enabled for player 0 during the minigame. End re-enables
            // the in-game maps.
            this.gameInput.DisableAllControllerMaps(0);
            this.gameInput.EnableControllerMap(4, 0);
            // Gameplay loops are paused for the minigame, and End resumes them.
            this.audioManager.PauseAllGameplayLoopingSfx();
        }

        /// <summary>
        /// Records the state and restarts stateTimer, runs the entry work for the new state, and
        /// then always calls SetStateVisual. The visual entry for SHOW_PIECE reads grafArt, which
        /// is set here first.
        /// </summary>
        private void SetState(GraffitiGame.GraffitiGameState setState)
        {
            this.state = setState;
            this.stateTimer = 0f;
            switch (this.state)
            {
                case GraffitiGame.GraffitiGameState.MAIN_STATE:
                    this.mouseWasUsed = false;
                    this.mouseInput = Vector2.zero;
                    this.lastAim = Vector3.zero;
                    break;
                case GraffitiGame.GraffitiGameState.COMPLETE_TARGETS:
                    this.UICameraTf.gameObject.SetActive(false);
                    this.player.ui.graffitiTimerBar.fillAmount = 0f;
                    this.player.ui.graffitiTimerBackdrop.gameObject.SetActive(false);
                    this.backgroundCircle.SetActive(false);
                    break;
                case GraffitiGame.GraffitiGameState.SHOW_PIECE:
                {
                    // S spots take the character's art and discard the line and every target
                    // object, because no sequence picks their art.
                    if (this.gSpot.size == GraffitiSize.S)
                    {
                        this.grafArt = this.graffitiArtInfo.FindByCharacter(this.player.character);
                        this.line.gameObject.SetActive(false);
                        foreach (GraffitiGame.Target target in this.targets)
                        {
                            if (target != null)
                            {
                                Destroy(target.Transform.gameObject);
                            }
                        }
                    }
                    else
                    {
                        // The last recorded hit is dropped, and the art is found from the
                        // remaining sequence.
                        this.targetsHitSequence.RemoveAt(this.targetsHitSequence.Count - 1);
                        this.grafArt = this.graffitiArtInfo.FindBySequence(this.targetsHitSequence);
                    }
                    // Maps spot size to trick type, defaulting to GRAFFITI_S.
                    Player.TrickType trickType = Player.TrickType.GRAFFITI_S;
                    if (this.gSpot.size == GraffitiSize.M)
                    {
                        trickType = Player.TrickType.GRAFFITI_M;
                    }
                    if (this.gSpot.size == GraffitiSize.L)
                    {
                        trickType = Player.TrickType.GRAFFITI_L;
                    }
                    if (this.gSpot.size == GraffitiSize.XL)
                    {
                        trickType = Player.TrickType.GRAFFITI_XL;
                    }
                    this.player.DoTrick(trickType, this.grafArt.title, 0);
                    // Ownership is read before Paint is called, and the result is passed to
                    // GiveRep.
                    bool ownedBefore = this.gSpot.bottomCrew == Crew.PLAYERS || this.gSpot.bottomCrew == Crew.ROGUE;
                    this.gSpot.Paint(Crew.PLAYERS, this.grafArt, null);
                    this.gSpot.GiveRep(false, ownedBefore);
                    break;
                }
                // Completes the spot, spawns rep, and then End destroys this object.
                case GraffitiGame.GraffitiGameState.FINISHED:
                    this.gSpot.SetLastPlayer(this.player);
                    this.gSpot.SetState(GraffitiState.FINISHED);
                    this.gSpot.SpawnRep();
                    this.End();
                    break;
                // Reached through CancelGame. It ends the game without painting or rep.
                case GraffitiGame.GraffitiGameState.CLOSED:
                    this.End();
                    break;
            }
            this.SetStateVisual(this.state);
        }

        /// <summary>
        /// Advances the state machine each frame while the game is not paused. stateTimer and every
        /// timer here use Core.dt, so they all stop during pause.
        /// </summary>
        private void Update()
        {
            if (this.baseModule.IsInGamePaused)
            {
                return;
            }
            this.stateTimer += Core.dt;
            switch (this.state)
            {
                case GraffitiGame.GraffitiGameState.MAIN_STATE:
                {
                    this.gSpot.ManualAnimateExtraSlotAIPlayers();
                    // The stick comes from axes 5 and 6; the pointer or mouse comes from axes 13
                    // and 14.
                    Vector3 stickInput = new Vector3(this.gameInput.GetAxis(5, 0), this.gameInput.GetAxis(6, 0), 0f);
                    Vector3 pointerInput = new Vector3(this.gameInput.GetAxis(13, 0), this.gameInput.GetAxis(14, 0), 0f);
                    // Mouse mode switches on whenever the mouse feeds either pointer axis. It
                    // switches off only when both stick and pointer are non-zero from some other
                    // source.
                    if (this.gameInput.IsInputSourceForAction(ControllerType.Mouse, 13, 0) || this.gameInput.IsInputSourceForAction(ControllerType.Mouse, 14, 0))
                    {
                        this.mouseWasUsed = true;
                    }
                    else if (stickInput != Vector3.zero && pointerInput != Vector3.zero)
                    {
                        this.mouseWasUsed = false;
                    }
                    if (this.mouseWasUsed)
                    {
                        // Mouse deltas build a virtual stick clamped to the unit circle. For
                        // example, a delta of 30 on x adds 0.51.
                        this.mouseInput += (Vector2)pointerInput * 0.017f;
                        if (this.mouseInput.magnitude > 1f)
                        {
                            this.mouseInput.Normalize();
                        }
                    }
                    // In mouse mode the accumulated mouseInput replaces the stick entirely;
                    // otherwise stick and pointer are added together.
                    this.aim = stickInput;
                    if (this.mouseWasUsed)
                    {
                        this.aim = this.mouseInput;
                    }
                    else
                    {
                        this.aim += pointerInput;
                    }
                    if (this.aim.magnitude > 1f)
                    {
                        this.aim.Normalize();
                    }
                    // No floor is applied; sprayWait simply goes negative once the wait is over.
                    this.sprayWait -= Core.dt;
                    this.TargetingUpdate();
                    this.UpdateMainStateVisual();
                    // S spots complete as soon as targets are done. Larger spots wait until the
                    // camera has spent more than 0.2 s in SLOW, so the last hit's camera sequence
                    // plays out.
                    if (this.AllTargetsDone() && ((this.grafCamState == GraffitiGame.GrafCamState.SLOW && this.camTimer > 0.2f) || this.gSpot.size == GraffitiSize.S))
                    {
                        this.SetState(GraffitiGame.GraffitiGameState.COMPLETE_TARGETS);
                        return;
                    }
                    // The cancel button, action 54, ends the game without painting.
                    if (this.gameInput.GetButtonNew(54, 0))
                    {
                        this.CancelGame();
                        return;
                    }
                    break;
                }
                case GraffitiGame.GraffitiGameState.COMPLETE_TARGETS:
                {
                    foreach (GraffitiGame.Target target in this.targets)
                    {
                        if (target != null)
                        {
                            // Targets shrink at 5 units per second and are clamped at zero by
                            // their x scale.
                            target.Transform.localScale -= Vector3.one * 5f * Core.dt;
                            if (target.Transform.localScale.x < 0f)
                            {
                                target.Transform.localScale = Vector3.zero;
                            }
                        }
                    }
                    // Line widths shrink by 1 per second and the line alpha by 3 per second, on
                    // the line's material instance.
                    this.line.startWidth -= Core.dt;
                    this.line.endWidth -= Core.dt;
                    Color lineColor = this.m_LineMaterial.color;
                    lineColor.a -= Core.dt * 3f;
                    this.m_LineMaterial.color = lineColor;
                    Camera uiCamera = this.UICameraTf.GetComponent<Camera>();
                    // The UI camera eases its orthographic size toward 3 at 15% per frame.
                    uiCamera.orthographicSize = Mathf.Lerp(uiCamera.orthographicSize, 3f, 0.15f);
                    this.gSpot.ReleaseExtraSlotPlayers(null);
                    // After 0.6 s of shrinking, the piece is shown.
                    if (this.stateTimer > 0.6f)
                    {
                        this.SetState(GraffitiGame.GraffitiGameState.SHOW_PIECE);
                        return;
                    }
                    break;
                }
                case GraffitiGame.GraffitiGameState.SHOW_PIECE:
                {
                    // For the first 0.2 s the camera moves 1 unit per second along the spot's
                    // forward. After that the move is scaled by showPieceCamSpeed, which falls
                    // from 25 to 0.35, taking about 0.33 s for L and XL and 0.16 s for S and M.
                    Vector3 camMove = this.gSpot.transform.forward * Core.dt;
                    if (this.stateTimer >= 0.2f)
                    {
                        camMove *= this.showPieceCamSpeed;
                        float slowDown = 75f;
                        if (this.gSpot.size == GraffitiSize.S || this.gSpot.size == GraffitiSize.M)
                        {
                            slowDown = 150f;
                        }
                        this.showPieceCamSpeed = Mathf.Max(this.showPieceCamSpeed - Core.dt * slowDown, 0.35f);
                    }
                    this.graffitiCameraTf.position += camMove;
                    // The shake origin moves too, because ScreenShakeGraffitiCam sets the camera
                    // position from that origin and would otherwise cancel the drift.
                    this.screenShakeOriginPos += camMove;
                    // The finish effect slows by 60 per second, down to zero.
                    this.graffitiSlash.SetSpeed(Mathf.Max(this.graffitiSlash.GetSpeed() - Core.dt * 60f, 0f));
                    this.currentHitSpeed = GraffitiGame.HitSpeed.NORMAL;
                    // Always uses the NORMAL profile over 0.4 s with a fixed diagonal direction.
                    this.ScreenShakeGraffitiCam(this.stateTimer, 0.4f, new Vector3(0.5f, -0.5f, 0f));
                    this.characterPuppet.gameObject.SetActive(false);
                    float showPieceDuration = this.showPieceDuration_S_M;
                    if (this.gSpot.size == GraffitiSize.L || this.gSpot.size == GraffitiSize.XL)
                    {
                        showPieceDuration = this.showPieceDuration_L_XL;
                    }
                    // A black fade starts 0.2 s before the end. The IsShowingFade check keeps it
                    // from restarting each frame.
                    if (this.stateTimer > showPieceDuration - 0.2f && !this.effectsUI.IsShowingFade)
                    {
                        this.effectsUI.FadeInAndOutBlack(0.2f, 0.1f, 0.2f, UpdateType.Normal);
                    }
                    if (this.stateTimer > showPieceDuration)
                    {
                        this.SetState(GraffitiGame.GraffitiGameState.FINISHED);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Each MAIN_STATE frame this gates the aim, tracks how long it is held, tests for a hit,
        /// places the line end and drains the timer.
        /// </summary>
        private void TargetingUpdate()
        {
            // A direction change of more than about 14° (dot below 0.97) reloads the spray. A
            // released stick gives a zero normalized aim, which also reloads it.
            if (this.lastAim == Vector3.zero || Vector3.Dot(this.aim.normalized, this.lastAim) < 0.97f)
            {
                this.reloadedSpray = true;
            }
            // A zeroed aim collapses the line onto the active target and stops hold time
            // accumulating.
            if (this.sprayWait > 0f || !this.reloadedSpray || this.AllTargetsDone())
            {
                this.aim = Vector3.zero;
            }
            // The line end follows the aim out to 4 units from the active target.
            Vector3 lineEnd = this.activeTarget.Transform.position + this.aim * 4f;
            if (this.aim.magnitude > 0.6f)
            {
                this.shootTargetTimer += Core.dt;
            }
            if (this.shootTargetTimer > 1.5f)
            {
                this.reloadedSpray = true;
            }
            if (this.reloadedSpray && this.shootTargetTimer > 0.04f)
            {
                // The aim is scaled by 1.5 before the 0.4 dot test. At full aim this accepts
                // targets within about 74.5° of the aim direction; at magnitude 0.6 it accepts
                // about 63.6°.
                int hitIndex = this.CheckTargetHit(this.activeTarget.Transform.position, this.aim * 1.5f);
                if (hitIndex != -1)
                {
                    // The slash direction is taken before HitTarget replaces activeTarget.
                    Vector3 slashDirection = (this.targets[hitIndex].Transform.position - this.activeTarget.Transform.position).normalized;
                    this.HitTarget(this.targets[hitIndex], slashDirection);
                    this.reloadedSpray = false;
                    this.previousHitTarget = this.targets[hitIndex];
                    // On a hit, the line end snaps to the hit target for this frame.
                    lineEnd = this.previousHitTarget.Transform.position;
                }
            }
            this.lastAim = this.aim.normalized;
            this.line.SetPosition(1, lineEnd);
            // The timer drains only while targets remain. Running out cancels the game.
            if (!this.AllTargetsDone())
            {
                this.timeRemaining -= Core.dt * 0.2f;
                if (this.timeRemaining < 0f)
                {
                    this.CancelGame();
                }
            }
        }

        /// <summary>
        /// Returns the index of the target best aligned with the aim, with a dot above 0.4, or -1.
        /// Index 0 is considered only when one target is left. If the best candidate was already
        /// hit, is active, or is not allowed, -1 is returned; the next-best target is not tried.
        /// </summary>
        private int CheckTargetHit(Vector3 from, Vector3 aimedSprayMove)
        {
            int bestIndex = -1;
            float bestDot = -2f;
            for (int i = this.OneTargetLeft() ? 0 : 1; i < this.targets.Length; i++)
            {
                Vector3 toTarget = this.targets[i].Transform.position - from;
                float dot = Vector3.Dot(aimedSprayMove, toTarget.normalized);
                if (dot > bestDot && dot > 0.4f)
                {
                    bestDot = dot;
                    bestIndex = i;
                }
            }
            if (bestIndex != -1 && (this.targetsHitSequence.Contains(bestIndex) || this.activeTarget == this.targets[bestIndex] || GraffitiArtInfo.TargetIsNotAllowed(this.availableTargets, bestIndex)))
            {
                bestIndex = -1;
            }
            return bestIndex;
        }

        /// <summary>
        /// Makes the hit target active and records its index. It then pins the current line segment
        /// on the target and clones it for the next segment. Spray and mouse state are reset, and
        /// the hit is classed as QUICK or NORMAL before the visuals run.
        /// </summary>
        private void HitTarget(GraffitiGame.Target target, Vector3 slashDirectionUI)
        {
            this.lastActiveTarget = this.activeTarget;
            this.activeTarget = target;
            this.targetsHitSequence.Add(this.activeTarget.Transform.GetSiblingIndex());
            this.line.SetPosition(1, this.activeTarget.Transform.position);
            this.line = Instantiate<GameObject>(this.line.gameObject, base.transform).GetComponent<LineRenderer>();
            this.line.SetPosition(0, this.activeTarget.Transform.position);
            this.sprayWait = this.sprayWaitDuration;
            this.shootTargetTimer = 0f;
            this.mouseWasUsed = false;
            this.mouseInput = Vector2.zero;
            // For example, a previous hit at 7.20 and a current timeRemaining of 7.15 differ by
            // 0.05, which is within 0.07, so the hit is QUICK.
            GraffitiGame.HitSpeed hitSpeed = (this.previousHitTime - this.timeRemaining <= QuickThreshold) ? GraffitiGame.HitSpeed.QUICK : GraffitiGame.HitSpeed.NORMAL;
            this.previousHitTime = this.timeRemaining;
            this.HitTargetVisual(target, slashDirectionUI, hitSpeed);
        }

        /// <summary>
        /// Snaps a direction to the nearest of eight directions in the spot's plane. The directions
        /// run up, up-left, left, down-left, down, down-right, right, up-right, as indices 0 to 7,
        /// and the index is cast directly to Side. Diagonals weight the horizontal part twice, so
        /// they sit about 26.6° from horizontal. Ties keep the earlier index, and a zero direction
        /// yields index 0. The chosen vector is written to sCardinal.
        /// </summary>
        public static Side GetClosestCardinalDirection(Vector3 direction, GraffitiSpot grafSpot, ref Vector3 sCardinal)
        {
            float bestDot = -2f;
            Vector3 bestDirection = Vector3.zero;
            Vector3 left = grafSpot.transform.right * -1f;
            Vector3 up = grafSpot.transform.up;
            int bestIndex = -1;
            for (int i = 0; i < 8; i++)
            {
                Vector3 candidate = up;
                if (i == 1)
                {
                    candidate = (left + left + up).normalized;
                }
                if (i == 2)
                {
                    candidate = left;
                }
                if (i == 3)
                {
                    candidate = (left + left + up * -1f).normalized;
                }
                if (i == 4)
                {
                    candidate = up * -1f;
                }
                if (i == 5)
                {
                    candidate = (left * -1f + left * -1f + up * -1f).normalized;
                }
                if (i == 6)
                {
                    candidate = left * -1f;
                }
                if (i == 7)
                {
                    candidate = (left * -1f + left * -1f + up).normalized;
                }
                float dot = Vector3.Dot(direction, candidate);
                if (dot > bestDot)
                {
                    bestIndex = i;
                    bestDot = dot;
                    bestDirection = candidate;
                }
            }
            sCardinal = bestDirection;
            return (Side)bestIndex;
        }

        private void CancelGame()
        {
            this.gSpot.SetState(GraffitiState.CANCEL);
            this.SetState(GraffitiGame.GraffitiGameState.CLOSED);
            // Called after SetState, whose End destroys this object. Unity defers that destruction
            // to the end of the frame, so the spot call still runs.
            this.gSpot.ManualLetExtraSlotAIPlayersFinish();
        }

        private bool OneTargetLeft()
        {
            // True when exactly one target has not been recorded, which opens index 0 to hits.
            return this.targetsHitSequence.Count == this.targets.Length - 1;
        }

        private bool AllTargetsDone()
        {
            // Also true for layouts with one target or none, which therefore count as complete at
            // once.
            return this.targetsHitSequence.Count == this.targets.Length || this.targets.Length <= 1;
        }

        /// <summary>
        /// Picks the target whose local position is nearest the root's origin, keeping the earlier
        /// one on ties, and makes it active. It is not added to the hit sequence.
        /// </summary>
        private void SetActiveTargetToCenter()
        {
            GraffitiGame.Target closest = this.targets[0];
            float closestDistance = float.MaxValue;
            foreach (GraffitiGame.Target target in this.targets)
            {
                if (target.Transform.localPosition.magnitude < closestDistance)
                {
                    closestDistance = target.Transform.localPosition.magnitude;
                    closest = target;
                }
            }
            this.activeTarget = closest;
            this.activeTarget.SetState(GraffitiGame.Target.TargetState.ACTIVE);
            this.mouseWasUsed = false;
            this.mouseInput = Vector2.zero;
        }

        /// <summary>
        /// Restores the in-game input maps and hands control back to the player. It then destroys
        /// this object, the puppet and the graffiti camera. The puppet and camera are parented to
        /// the spot in InitVisual, so destroying this object alone would leave them behind.
        /// </summary>
        public void End()
        {
            this.gameInput.DisableAllControllerMaps(0);
            this.gameInput.EnableControllerMaps(BaseModule.IN_GAME_INPUT_MAPS, 0);
            this.player.RemoveGraffitiSlash();
            this.player.EndGraffitiMode(this.gSpot);
            Destroy(base.gameObject);
            if (this.characterPuppet)
            {
                Destroy(this.characterPuppet.gameObject);
            }
            Destroy(this.graffitiCameraTf.gameObject);
            this.audioManager.ResumeAllGameplayLoopingSfx();
        }

        /// <summary>
        /// Subscribes to language changes before Init runs, so the "new" label is ready when
        /// SHOW_PIECE shows it.
        /// </summary>
        private void Awake()
        {
            this.SetupGraffitiTextLocalization();
        }

        /// <summary>
        /// Destroys the line material copy that InitVisual obtained through Renderer.material, and
        /// unsubscribes from the localizer.
        /// </summary>
        private void OnDestroy()
        {
            Destroy(this.m_LineMaterial);
            this.unlockedGraffiti.Clear();
            this.ClearGraffitiTextLocalization();
        }

        /// <summary>
        /// Must run after the active target is set. It creates the shake profiles and the first
        /// line segment, places the graffiti camera 2.85 units in front of the spot facing it, and
        /// targets 0.2 units closer for the STARTZOOM ease-in. It also clones the player's visual
        /// as a puppet and builds the close-up camera rotator, then picks the opening animation.
        /// </summary>
        public void InitVisual()
        {
            this.CreateProperties();
            this.line = Instantiate<GameObject>(this.LinePrefab, base.transform).GetComponent<LineRenderer>();
            this.line.positionCount = 2;
            this.line.SetPosition(0, this.activeTarget.Transform.position);
            // Renderer.material returns an instance owned by this line, which the fade edits and
            // OnDestroy destroys.
            this.m_LineMaterial = this.line.material;
            Transform spotTf = this.gSpot.transform;
            this.graffitiCameraTf = base.transform.Find("GraffitiCamera");
            Vector3 startCamPos = spotTf.position + spotTf.forward * (this.distanceToGrafSpot + this.startZoomDistance);
            this.lastCamPos = startCamPos;
            this.camTargetPos = startCamPos;
            this.graffitiCameraTf.position = startCamPos;
            this.graffitiCameraTf.rotation = Quaternion.LookRotation(spotTf.forward * -1f);
            // Parenting to the spot keeps the camera in place if the spot moves; End destroys it
            // explicitly.
            this.graffitiCameraTf.parent = spotTf;
            this.SetCameraTarget(this.graffitiCameraTf.position + this.graffitiCameraTf.forward * this.startZoomDistance);
            this.graffitiCamDefaultCulling = this.graffitiCameraTf.GetComponent<Camera>().cullingMask;
            this.closeUpCameraTf = base.transform.Find("CloseUpCamera");
            // The puppet is a copy of the player's visual. It is set to on-foot style with a spray
            // can, and animator layers 1 and 2 are muted so only the base layer plays.
            this.characterPuppet = Instantiate<GameObject>(this.player.visualTf.gameObject).GetComponent<CharacterVisual>();
            this.characterPuppet.transform.position = this.gSpot.GetGraffitiSpotPlayerPos();
            this.characterPuppet.transform.rotation = Quaternion.LookRotation(spotTf.forward * -1f);
            this.characterPuppet.SetBoostpackEffect(BoostpackEffectMode.GRAFFITI, -1f);
            this.characterPuppet.SetFrictionEffect(FrictionEffectMode.OFF);
            this.characterPuppet.SetSpraycan(true, Characters.NONE);
            this.characterPuppet.SetMoveStyleVisualAnim(null, MoveStyle.ON_FOOT, null);
            this.characterPuppet.SetMoveStyleVisualProps(null, MoveStyle.ON_FOOT, false);
            this.characterPuppet.anim.SetLayerWeight(1, 0f);
            this.characterPuppet.anim.SetLayerWeight(2, 0f);
            this.characterPuppet.SetDustEmission(0);
            this.characterPuppet.transform.parent = spotTf;
            this.characterPuppet.name = "puppet";
            GameObject closeUpCameraRotator = new GameObject();
            // The rotator sits 1 unit in front of the spot, facing along the spot's forward, and
            // the close-up camera becomes its child.
            closeUpCameraRotator.transform.SetPositionAndRotation(this.gSpot.transform.position + this.gSpot.transform.forward, Quaternion.LookRotation(this.gSpot.transform.forward));
            closeUpCameraRotator.transform.SetParent(base.transform, true);
            this.closeUpCameraRotatorTf = closeUpCameraRotator.transform;
            this.closeUpCameraTf.SetParent(this.closeUpCameraRotatorTf);
            this.RefreshLockedTargets();
            // S spots open with the finisher. Otherwise a player at or below minMoveSpeed slides
            // in straight on. A faster player slides right or left when the heading's dot with the
            // spot's right is beyond ±0.5.
            if (this.gSpot.size == GraffitiSize.S)
            {
                this.Play("grafSlashFinisher");
                return;
            }
            if (this.player.GetPracticalVelocity().magnitude <= this.player.minMoveSpeed)
            {
                this.Play("grafSlideF");
                return;
            }
            float sideDot = Vector3.Dot(this.player.dir, this.gSpot.transform.right);
            if (sideDot > 0.5f)
            {
                this.Play("grafSlideR");
                return;
            }
            if (sideDot < -0.5f)
            {
                this.Play("grafSlideL");
                return;
            }
            this.Play("grafSlideF");
        }

        private void SetupGraffitiTextLocalization()
        {
            this.localizer = Core.Instance.Localizer;
            this.localizer.OnLanguageChanged += new OnLanguageChangedHandler(this.OnLanguageChanged);
            this.SetGraffitiTexts();
        }

        private void OnLanguageChanged(IGameTextLocalizer localizer)
        {
            this.SetGraffitiTexts();
        }

        private void SetGraffitiTexts()
        {
            this.graffitiNewText = this.localizer.GetUserInterfaceText(GRAFFITI_NEW_LOCALIZATION_KEY, Array.Empty<string>());
        }

        private void ClearGraffitiTextLocalization()
        {
            this.localizer.OnLanguageChanged -= new OnLanguageChangedHandler(this.OnLanguageChanged);
        }

        /// <summary>
        /// Hides the close-up camera on every state entry, then applies per-state camera and UI
        /// changes. States without a case get only that hide.
        /// </summary>
        private void SetStateVisual(GraffitiGame.GraffitiGameState setState)
        {
            this.closeUpCameraTf.gameObject.SetActive(false);
            switch (setState)
            {
                case GraffitiGame.GraffitiGameState.MAIN_STATE:
                    // Clears the title and "new" label and hides the timer backdrop until
                    // UpdateMainStateVisual shows it.
                    this.player.ui.graffitiTitle.text = this.player.ui.graffitiNewLabel.text = "";
                    this.player.ui.graffitiTimerBar.fillAmount = 0f;
                    this.player.ui.graffitiTimerBackdrop.gameObject.SetActive(false);
                    return;
                case GraffitiGame.GraffitiGameState.COMPLETE_TARGETS:
                {
                    this.characterPuppet.anim.speed = 1f;
                    this.characterPuppet.SetBoostpackEffect(BoostpackEffectMode.OFF, -1f);
                    this.Play("grafSlashFinisher");
                    this.player.RemoveGraffitiSlash();
                    this.player.PlayVoice(AudioClipID.VoiceBoostTrick, VoicePriority.BOOST_TRICK, false);
                    if (this.gSpot.attachedTo == GraffitiSpot.AttachType.COPS)
                    {
                        this.audioManager.PlaySfxGameplay(SfxCollectionID.GraffitiSfx, AudioClipID.graffitiComplete, 0f);
                    }
                    else
                    {
                        this.audioManager.PlaySfxGameplay(SfxCollectionID.GraffitiSfx, AudioClipID.graffitiComplete, 0f);
                    }
                    this.activeTarget.Ring.localEulerAngles = new Vector3(0f, 0f, 0f);
                    this.player.ui.closeUp.enabled = true;
                    Camera closeUpCamera = this.closeUpCameraTf.GetComponent<Camera>();
                    // A new render texture matching the close-up camera's pixel size feeds the UI
                    // closeUp image. SHOW_PIECE releases it.
                    closeUpCamera.targetTexture = new RenderTexture(closeUpCamera.pixelWidth, closeUpCamera.pixelHeight, GraphicsFormat.R8G8B8A8_UNorm, GraphicsFormat.D32_SFloat_S8_UInt);
                    this.player.ui.closeUp.texture = closeUpCamera.targetTexture;
                    this.closeUpCameraTf.position = this.gSpot.transform.position + this.gSpot.transform.forward * 2.3f;
                    this.closeUpCameraTf.rotation = Quaternion.LookRotation(this.gSpot.transform.forward * -1f);
                    this.closeUpCameraTf.gameObject.SetActive(true);
                    // Clears bit 15 from the saved mask, hiding layer 15 from the graffiti camera
                    // during the close-up.
                    int cullingMask = this.graffitiCamDefaultCulling & ~(1 << 15);
                    this.graffitiCameraTf.GetComponent<Camera>().cullingMask = cullingMask;
                    // The bars and grey fade each last 0.6 s in total, matching COMPLETE_TARGETS'
                    // 0.6 s duration in Update.
                    Core.Instance.UIManager.effects.ShowBarsInAndOut(0.02f, 0.56f, 0.02f, UpdateType.Normal);
                    Core.Instance.UIManager.effects.FadeInAndOut(0.02f, 0.56f, 0.02f, new Color(0.05f, 0.05f, 0.05f, 0.75f), UpdateType.Normal);
                    return;
                }
                case GraffitiGame.GraffitiGameState.SHOW_PIECE:
                {
                    Camera closeUpCamera = this.closeUpCameraTf.GetComponent<Camera>();
                    closeUpCamera.targetTexture.Release();
                    this.closeUpCameraTf.gameObject.SetActive(false);
                    this.player.ui.closeUp.enabled = false;
                    // Displays the chosen art's title in quotes, using grafArt set by SetState
                    // just before this call.
                    this.player.ui.graffitiTitle.text = string.Format(GRAFFITI_DISPLAY_FORMAT, this.grafArt.title);
                    this.player.ui.graffitiNewLabel.text = (this.player.newGraffitiBonusMulti != 1) ? this.graffitiNewText : "";
                    this.showPieceCamSpeed = 25f;
                    this.DoGraffitiFinishEffect(this.gSpot.size);
                    Camera graffitiCamera = this.graffitiCameraTf.GetComponent<Camera>();
                    graffitiCamera.cullingMask = this.graffitiCamDefaultCulling;
                    graffitiCamera.clearFlags = CameraClearFlags.Skybox;
                    // The camera restarts 3 units in front of the spot facing it. Position,
                    // lastCamPos and camTargetPos are set together so no leftover move applies.
                    this.graffitiCameraTf.position = this.lastCamPos = this.camTargetPos = this.gSpot.transform.position + this.gSpot.transform.forward * 3f;
                    this.screenShakeOriginPos = this.graffitiCameraTf.position;
                    this.graffitiCameraTf.rotation = Quaternion.LookRotation(this.gSpot.transform.forward * -1f);
                    this.screenShakeLocalOriginRot = this.graffitiCameraTf.localEulerAngles;
                    return;
                }
                default:
                    return;
            }
        }

        /// <summary>
        /// Runs each MAIN_STATE frame. It eases targets in, pulses open targets, updates the timer
        /// bar, and decays the effect speed. It also advances the per-hit camera sequence and spins
        /// the active target.
        /// </summary>
        private void UpdateMainStateVisual()
        {
            for (int i = 0; i < this.targets.Length; i++)
            {
                this.targets[i].Transform.GetChild(0).localPosition = Vector3.Lerp(this.targets[i].Transform.GetChild(0).localPosition, Vector3.zero, 0.3f);
            }
            this.targetScaleAnimTime += Time.deltaTime * 1.64f;
            for (int i = 0; i < this.targets.Length; i++)
            {
                if (this.targets[i].state == GraffitiGame.Target.TargetState.OPEN)
                {
                    // Only open targets pulse; other targets reset their first child's scale to
                    // one.
                    this.targets[i].TargetTransform.localScale = this.originalTargetScale * this.targetScale.Evaluate(this.targetScaleAnimTime % 1f);
                }
                else
                {
                    this.targets[i].Transform.GetChild(0).localScale = Vector3.one;
                }
            }
            // The fill is the fraction of the starting time left. For example, 3.75 of 7.5 fills
            // half the bar.
            this.player.ui.graffitiTimerBar.fillAmount = this.timeRemaining / ((float)this.targets.Length * this.TimePerTarget);
            this.player.ui.graffitiTimerBackdrop.gameObject.SetActive(true);
            // The effect speed decays quickly, at 10 per second, while it is at least 0.5, and
            // then slowly at 1 per second for a lingering tail.
            if (this.effectSpeed >= 0.5f)
            {
                this.effectSpeed = Mathf.Lerp(this.effectSpeed, 0f, Core.dt * 10f);
            }
            else
            {
                this.effectSpeed = Mathf.Lerp(this.effectSpeed, 0f, Core.dt * 1f);
            }
            if (this.grafCamState == GraffitiGame.GrafCamState.HITLAG)
            {
                this.effectStun = 0f;
            }
            else
            {
                this.effectStun = 1f;
            }
            if (this.graffitiSlash)
            {
                this.graffitiSlash.SetSpeed(this.effectSpeed);
            }
            if (this.graffitiSlash)
            {
                this.graffitiSlash.SetStun(this.effectStun);
            }
            this.camTimer += Core.dt;
            switch (this.grafCamState)
            {
                case GraffitiGame.GrafCamState.STARTZOOM:
                    // Before the first hit, the camera eases 5% per frame toward the target set in
                    // InitVisual while looking at the spot.
                    this.graffitiCameraTf.position = Vector3.Lerp(this.graffitiCameraTf.position, this.camTargetPos, 0.05f);
                    this.graffitiCameraTf.rotation = Quaternion.LookRotation((this.gSpot.transform.position - this.graffitiCameraTf.position).normalized);
                    break;
                case GraffitiGame.GrafCamState.FAST:
                    this.characterPuppet.anim.speed = 1f;
                    // Lerp clamps t at 1, so the camera reaches the target after fastCamDuration,
                    // 0.1 s.
                    this.graffitiCameraTf.position = Vector3.Lerp(this.lastCamPos, this.camTargetPos, this.camTimer / this.fastCamDuration);
                    this.graffitiCameraTf.rotation = Quaternion.LookRotation((this.gSpot.transform.position - this.graffitiCameraTf.position).normalized);
                    if (this.camTimer > this.fastCamDuration)
                    {
                        this.camTimer = 0f;
                        this.grafCamState = GraffitiGame.GrafCamState.HITLAG;
                        // Entering HITLAG flashes white and captures the shake origin at the
                        // camera's arrival point.
                        Core.Instance.UIManager.effects.FadeInAndOut(this.flashFade, this.flashDuration, this.flashFade, new Color(1f, 1f, 1f, 0.7f), UpdateType.Normal);
                        this.screenShakeOriginPos = this.graffitiCameraTf.position;
                        this.screenShakeLocalOriginRot = this.graffitiCameraTf.localEulerAngles;
                    }
                    break;
                case GraffitiGame.GrafCamState.HITLAG:
                    this.characterPuppet.anim.speed = 1f;
                    // Shakes along the slash direction for 0.18 s, then switches to SLOW and plays
                    // the slash's _Out animation.
                    this.ScreenShakeGraffitiCam(this.camTimer, this.hitlagCamDuration, this.lastSlashDir);
                    if (this.camTimer > this.hitlagCamDuration)
                    {
                        this.camTimer = 0f;
                        this.grafCamState = GraffitiGame.GrafCamState.SLOW;
                        this.PlayPuppetSlashAnim(this.slashSide, true);
                    }
                    break;
                case GraffitiGame.GrafCamState.SLOW:
                {
                    // Drifts 0.5 units beyond the target, along the direction of the last move, at
                    // 10% per frame.
                    Vector3 driftTarget = this.camTargetPos + (this.camTargetPos - this.lastCamPos).normalized * 0.5f;
                    this.graffitiCameraTf.position = Vector3.Lerp(this.graffitiCameraTf.position, driftTarget, 0.1f);
                    this.graffitiCameraTf.rotation = Quaternion.LookRotation((this.gSpot.transform.position - this.graffitiCameraTf.position).normalized);
                    if (this.effectSpeed > 0.5f)
                    {
                        this.characterPuppet.anim.speed = 1f;
                    }
                    else
                    {
                        // Once effectSpeed is below 0.5 the puppet slows with it, which freezes
                        // the pose as the effect fades. The animation speed is capped at 1.
                        this.characterPuppet.anim.speed = this.effectSpeed;
                    }
                    if (this.characterPuppet.anim.speed > 1f)
                    {
                        this.characterPuppet.anim.speed = 1f;
                    }
                    break;
                }
            }
            if (this.activeTarget.state == GraffitiGame.Target.TargetState.ACTIVE)
            {
                // Ring and sprite counter-rotate at 500° per second. Target.SetState zeroes both
                // on any state change.
                float spin = -(Time.time * 500f) % 360f;
                this.activeTarget.Ring.localEulerAngles = new Vector3(0f, 0f, -spin);
                this.activeTarget.TargetTransform.localEulerAngles = new Vector3(0f, 0f, spin);
            }
        }

        /// <summary>
        /// Offsets the graffiti camera around screenShakeOriginPos and screenShakeLocalOriginRot.
        /// It uses the profile of currentHitSpeed, scaled by a decay factor from SimpleEase with
        /// start 1 and change -1 over shakeduration.
        /// </summary>
        private void ScreenShakeGraffitiCam(float shakeTime, float shakeduration, Vector3 dir)
        {
            GraffitiGame.VisualProperties properties = this.visualPropertiesDict[this.currentHitSpeed];
            float decay = SimpleEasing.SimpleEase(properties.shakeDecayEase, shakeTime, 1f, -1f, shakeduration);
            // Rotates the shake direction about z by an angle swinging ±15° at 0.45 times the
            // position shake speed.
            float angle = 15f * Mathf.Sin(Time.time * (properties.shakePosSpeed * 0.45f));
            Matrix4x4 rotation = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(new Vector3(0f, 0f, angle)), Vector3.one);
            // Vector3.Reflect with normal up negates the y component, and a cosine term then makes
            // the offset oscillate along that direction.
            Vector3 posShake = rotation.MultiplyPoint(Vector3.Reflect(dir, Vector3.up)) * properties.shakePosMagnitude * (Mathf.Cos(Time.time * properties.shakePosSpeed) * decay);
            if (this.posShakeFramer == 0)
            {
                posShake = this.lastPosShake;
            }
            else
            {
                this.lastPosShake = posShake;
            }
            this.posShakeFramer++;
            if (this.posShakeFramer >= 3)
            {
                this.posShakeFramer = 0;
            }
            // Perlin noise, roughly in [0, 1], is recentred to about ±half the magnitude. For
            // NORMAL that is about ±7° on x and y before decay; z stays at zero.
            Vector3 rotShake = new Vector3
            {
                x = (properties.shakeRotMagnitude * -0.5f + Mathf.PerlinNoise(Time.time * properties.shakeRotSpeed, 6f) * properties.shakeRotMagnitude) * decay,
                y = (properties.shakeRotMagnitude * -0.5f + Mathf.PerlinNoise(Time.time * properties.shakeRotSpeed, 7f) * properties.shakeRotMagnitude) * decay,
                z = 0f
            };
            // The offset is treated as camera-local, converted to world space by TransformVector,
            // and added to the origin.
            this.graffitiCameraTf.position = this.screenShakeOriginPos + this.graffitiCameraTf.TransformVector(posShake);
            this.graffitiCameraTf.localRotation = Quaternion.Euler(this.screenShakeLocalOriginRot + rotShake);
        }

        /// <summary>
        /// Moves the camera to a new jittered viewpoint and restarts the camera sequence. It picks
        /// the puppet slash direction, spawns the slash effect and sound, and updates target
        /// states, including opening index 0 when it becomes the last target left.
        /// </summary>
        private void HitTargetVisual(GraffitiGame.Target target, Vector3 slashDirectionUI, GraffitiGame.HitSpeed hitSpeed)
        {
            this.currentHitSpeed = hitSpeed;
            // The distance is random between 2.4 and 2.9.
            float distance = UnityEngine.Random.Range(this.distanceToGrafSpot - 0.25f, this.distanceToGrafSpot + 0.25f);
            Vector3 jitteredDirection = slashDirectionUI;
            jitteredDirection.x += UnityEngine.Random.Range(-0.2f, 0.2f);
            jitteredDirection.y += UnityEngine.Random.Range(-0.2f, 0.2f);
            // The spot-local camera position mirrors the slash on y and flattens it by 0.6. For
            // example, an unjittered rightward slash at 2.65 gives (2.65, 0, 2.65).
            Vector3 localCamPos = new Vector3
            {
                x = jitteredDirection.normalized.x * distance,
                y = -jitteredDirection.normalized.y * distance * 0.6f,
                z = distance
            };
            this.SetCameraTarget(this.gSpot.transform.TransformPoint(localCamPos));
            this.grafCamState = GraffitiGame.GrafCamState.FAST;
            // The UI direction is rotated so UI +x maps onto the spot's left before it is snapped
            // to eight directions. slashCardinal receives the snapped vector for DoGraffitiEffect.
            this.slashSide = GraffitiGame.GetClosestCardinalDirection(Quaternion.FromToRotation(Vector3.right, this.gSpot.transform.right * -1f) * slashDirectionUI, this.gSpot, ref this.slashCardinal);
            this.lastSlashDir = slashDirectionUI;
            this.PlayPuppetSlashAnim(this.slashSide, false);
            this.player.RemoveGraffitiSlash();
            this.DoGraffitiEffect();
            this.audioManager.PlaySfxGameplay(SfxCollectionID.GraffitiSfx, AudioClipID.graffitiSlash, 0f);
            this.lastActiveTarget.SetState(GraffitiGame.Target.TargetState.CLEARED);
            if (this.AllTargetsDone())
            {
                // The final target is cleared at once rather than made active.
                this.activeTarget.SetState(GraffitiGame.Target.TargetState.CLEARED);
            }
            else
            {
                if (this.OneTargetLeft())
                {
                    this.targets[0].SetState(GraffitiGame.Target.TargetState.OPEN);
                }
                this.activeTarget.SetState(GraffitiGame.Target.TargetState.ACTIVE);
                this.RefreshLockedTargets();
            }
            // Punch the new active target: its sprite grows to 1.5× and eases back to one over 0.2
            // s, and its ring grows to 1.75× and eases back over 0.35 s.
            this.activeTarget.TargetSprite.transform.localScale *= 1.5f;
            this.activeTarget.TargetSprite.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.InBack);
            this.activeTarget.Ring.transform.localScale *= 1.75f;
            this.activeTarget.Ring.transform.DOScale(Vector3.one, 0.35f).SetEase(Ease.InBack);
        }

        /// <summary>
        /// Recomputes the allowed targets for the current sequence. Every target except index 0
        /// that is neither active nor cleared is locked if disallowed, and unlocked if it was
        /// locked and is now allowed.
        /// </summary>
        private void RefreshLockedTargets()
        {
            this.availableTargets = this.gSpot.GraffitiArtInfo.GetAvailableTargets(this.unlockedGraffiti, this.targetsHitSequence, this.gSpot.size);
            for (int i = 1; i < this.targets.Length; i++)
            {
                if (this.targets[i].state != GraffitiGame.Target.TargetState.ACTIVE && this.targets[i].state != GraffitiGame.Target.TargetState.CLEARED)
                {
                    if (GraffitiArtInfo.TargetIsNotAllowed(this.availableTargets, i))
                    {
                        this.targets[i].SetState(GraffitiGame.Target.TargetState.LOCKED);
                    }
                    else if (this.targets[i].state == GraffitiGame.Target.TargetState.LOCKED)
                    {
                        this.targets[i].SetState(GraffitiGame.Target.TargetState.OPEN);
                    }
                }
            }
        }

        /// <summary>
        /// The move starts from the camera's current position, and camTimer restarts so FAST
        /// interpolates from zero.
        /// </summary>
        private void SetCameraTarget(Vector3 pos)
        {
            this.lastCamPos = this.graffitiCameraTf.position;
            this.camTargetPos = pos;
            this.camTimer = 0f;
        }

        /// <summary>
        /// Spawns a slash effect on the puppet, oriented by slashCardinal, at speed 100.
        /// UpdateMainStateVisual then decays that speed.
        /// </summary>
        private void DoGraffitiEffect()
        {
            this.effectSpeed = 100f;
            this.graffitiSlash = this.player.CreateGraffitiSlashEffect(this.characterPuppet.transform, this.slashCardinal).GetComponent<GraffitiEffect>();
            this.graffitiSlash.SetSpeed(this.effectSpeed);
        }

        /// <summary>
        /// Spawns the size-specific finish effect on the spot at speed 100; the SHOW_PIECE update
        /// slows it down.
        /// </summary>
        private void DoGraffitiFinishEffect(GraffitiSize size)
        {
            this.effectSpeed = 100f;
            this.graffitiSlash = this.player.CreateGraffitiFinishEffect(this.gSpot.transform, size).GetComponent<GraffitiEffect>();
            this.graffitiSlash.SetSpeed(this.effectSpeed);
        }

        public void PlayPuppetSlashAnim(Side side, bool outAnim = false)
        {
            // The Animator needs a state named "grafSlash" followed by the Side name, with "_Out"
            // appended for the exit animation.
            this.characterPuppet.anim.Play("grafSlash" + side.ToString() + (outAnim ? "_Out" : ""));
        }

        public void Play(string anim)
        {
            this.characterPuppet.anim.Play(anim);
        }

        /// <summary>
        /// NORMAL hits shake hard (1.5 position, 14° rotation). QUICK hits use the same speeds at
        /// far smaller magnitudes (0.08 and 2°), so rapid chains barely shake.
        /// </summary>
        public void CreateProperties()
        {
            this.visualPropertiesDict = new Dictionary<GraffitiGame.HitSpeed, GraffitiGame.VisualProperties>
            {
                {
                    GraffitiGame.HitSpeed.NORMAL,
                    new GraffitiGame.VisualProperties
                    {
                        shakePosMagnitude = 1.5f,
                        shakeRotMagnitude = 14f,
                        shakePosSpeed = 150f,
                        shakeRotSpeed = 27.5f,
                        shakeDecayEase = SimpleEasing.EaseType.EaseLinear
                    }
                },
                {
                    GraffitiGame.HitSpeed.QUICK,
                    new GraffitiGame.VisualProperties
                    {
                        shakePosMagnitude = 0.08f,
                        shakeRotMagnitude = 2f,
                        shakePosSpeed = 150f,
                        shakeRotSpeed = 27.5f,
                        shakeDecayEase = SimpleEasing.EaseType.EaseLinear
                    }
                }
            };
        }

        public enum GraffitiGameState
        {
            MAIN_STATE,
            COMPLETE_TARGETS,
            SHOW_PIECE,
            FINISHED,
            SHOW_FAIL,
            CLOSED
        }

        /// <summary>
        /// STARTZOOM applies only before the first hit; every hit restarts FAST, HITLAG, SLOW.
        /// </summary>
        public enum GrafCamState
        {
            STARTZOOM,
            FAST,
            HITLAG,
            SLOW
        }

        /// <summary>
        /// Selects the shake profile in visualPropertiesDict.
        /// </summary>
        public enum HitSpeed
        {
            NORMAL,
            QUICK
        }

        /// <summary>
        /// Shake parameters for one hit speed. The float.MaxValue defaults are overwritten by every
        /// entry in CreateProperties.
        /// </summary>
        private class VisualProperties
        {
            public float shakePosMagnitude = float.MaxValue;

            public float shakeRotMagnitude = float.MaxValue;

            public float shakePosSpeed = float.MaxValue;

            public float shakeRotSpeed = float.MaxValue;

            public SimpleEasing.EaseType shakeDecayEase = SimpleEasing.EaseType.EaseLinear;
        }

        /// <summary>
        /// Holds one target's transforms and sprites and applies the visuals for its state. The
        /// constructor starts every target OPEN, and index 0 shows the centre sprite while open.
        /// </summary>
        private class Target
        {
            private GraffitiGame grafGame;

            private int index;

            public GraffitiGame.Target.TargetState state;

            public Transform Transform { get; }

            public SpriteRenderer TargetSprite { get; }

            public SpriteRenderer backgroundSprite { get; }

            public Transform TargetTransform { get; }

            public Transform Ring { get; }

            public Target(Transform transform, SpriteRenderer setTargetSprite, SpriteRenderer setBackgroundSprite, Transform ring, GraffitiGame setGame, int index)
            {
                this.grafGame = setGame;
                this.Transform = transform;
                this.TargetSprite = setTargetSprite;
                this.TargetTransform = setTargetSprite.transform;
                this.backgroundSprite = setBackgroundSprite;
                this.Ring = ring;
                this.index = index;
                this.SetState(GraffitiGame.Target.TargetState.OPEN);
            }

            /// <summary>
            /// Both rotations are zeroed on every change, undoing the active spin. ACTIVE shows the
            /// ring and resets the sprite scale. CLEARED hides sprite and ring. LOCKED hides the
            /// sprite and swaps the background, leaving the ring as it was.
            /// </summary>
            public void SetState(GraffitiGame.Target.TargetState setState)
            {
                this.state = setState;
                this.TargetTransform.localEulerAngles = new Vector3(0f, 0f, 0f);
                this.Ring.localEulerAngles = new Vector3(0f, 0f, 0f);
                switch (setState)
                {
                    case GraffitiGame.Target.TargetState.OPEN:
                        this.Ring.gameObject.SetActive(false);
                        this.TargetSprite.gameObject.SetActive(true);
                        this.TargetSprite.sprite = this.grafGame.targetOpenSprite;
                        if (this.index == 0)
                        {
                            this.TargetSprite.sprite = this.grafGame.targetOpenCenterSprite;
                            return;
                        }
                        break;
                    case GraffitiGame.Target.TargetState.ACTIVE:
                        this.Ring.gameObject.SetActive(true);
                        this.TargetSprite.gameObject.SetActive(true);
                        this.TargetSprite.sprite = this.grafGame.targetActiveSprite;
                        this.backgroundSprite.sprite = this.grafGame.targetBackgroundCleared;
                        this.TargetTransform.localScale = Vector3.one;
                        return;
                    case GraffitiGame.Target.TargetState.CLEARED:
                        this.Ring.gameObject.SetActive(false);
                        this.TargetSprite.gameObject.SetActive(false);
                        return;
                    case GraffitiGame.Target.TargetState.LOCKED:
                        this.TargetSprite.gameObject.SetActive(false);
                        this.backgroundSprite.sprite = this.grafGame.targetLockedSprite;
                        break;
                    default:
                        return;
                }
            }

            public enum TargetState
            {
                OPEN,
                ACTIVE,
                CLEARED,
                LOCKED
            }
        }
    }
}
