/*
 * Runs a multi-armed boss enemy on top of BasicEnemy. Each active frame, UpdateActive handles
 * teleporter switching, hits on the arm hatches, chest peeking and vent steam, then runs
 * UpdateState whenever no sequence is playing. UpdateState is a timed state machine: it picks a
 * machine-gun, rail-rider or mortar attack and vents in between. State changes go through
 * SetState, which calls ExitState on the outgoing state, resets stateTime and starts the new
 * state's animations, sounds and setup; EnteringUnactiveState alone writes the field directly.
 * Graffiti-spot results from the six arm extensions arrive in OnGSpotStateChanged and raise
 * needToLoseArm, which the attack states check to route into LOSE_ARM, where LoseArm detaches each
 * finished arm and takes one HP. With every arm gone the chest opens, a chest hit zeroes HP,
 * CheckIfDied moves to DIE, and LateUpdateActive layers spine look-at and shoulder aiming over the
 * animated pose.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.Playables;
using UnityEngine.Events;

namespace Reptile
{
    /// <summary>
    /// The boss has six arms, a left and right pair at each of three heights: suffix 1 is low, 2 is
    /// mid and 3 is high, matching the recoil animations chosen in LOSE_ARM. Each arm owns a
    /// machine gun, a rail-rider launcher, an Arm record and a shoulder bone. Per-arm logic is
    /// written out six times rather than looped, so a change to one arm's handling usually has to
    /// be repeated for the other five.
    /// </summary>
    public class SnakeBossNEW : BasicEnemy
	{
        /// <summary>
        /// Attack phases for UpdateState. IDLE chooses the next attack. MACHINEGUN_PREPARE leads to
        /// MACHINEGUN_ATTACK, which ends in VENT. RAILRIDER ends in VENT, and VENT returns to IDLE.
        /// TANKGUN_AIM leads to TANKGUN_ATTACK, which returns to IDLE. Every state except DIE can
        /// divert to LOSE_ARM when needToLoseArm is set, and to DIE once HP is zero or below.
        /// </summary>
        public enum SnakeBossState
        {
            IDLE,
            RAILRIDER,
            MACHINEGUN_PREPARE,
            MACHINEGUN_ATTACK,
            VENT,
            TANKGUN_AIM,
            TANKGUN_ATTACK,
            LOSE_ARM,
            DIE
        }

        /// <summary>
        /// Chest cover state. PEAKING is set and cleared each frame from the player's distance in
        /// UpdateActive. OPEN is set only in LOSE_ARM once all six arms are gone; it is the only
        /// state that enables the chest collider and steam.
        /// </summary>
        public enum ChestState
        {
            CLOSED,
            PEAKING,
            OPEN
        }

        [SerializeField] EnemyAnimations animations;
        [SerializeField] EnemyGrindLines enemyGrindLines;
        [SerializeField] EnemyExtension extensionCockpit;
        [SerializeField] EnemyTargets enemyTargets;
        [SerializeField] EnemyFirearm mortar;
        [SerializeField] Transform headBone;
        [SerializeField] Transform cannonBone;
        [SerializeField] Transform upperSpineBone;
        [SerializeField] Transform shLBone01;
        [SerializeField] Transform shRBone01;
        [SerializeField] Transform shLBone02;
        [SerializeField] Transform shRBone02;
        [SerializeField] Transform shLBone03;
        [SerializeField] Transform shRBone03;
        [SerializeField] EnemyFirearm leftMachineGun;
        [SerializeField] EnemyFirearm rightMachineGun;
        [SerializeField] EnemyFirearm leftMachineGun2;
        [SerializeField] EnemyFirearm rightMachineGun2;
        [SerializeField] EnemyFirearm leftMachineGun3;
        [SerializeField] EnemyFirearm rightMachineGun3;
        [SerializeField] EnemyTargetabilityAiming aiming;
        [SerializeField] GameObject[] grindLines;
        /// <summary>
        /// Both grind paths are replaced in Setup by the components on the scene objects InnerGrind
        /// and OuterGrind, so any value assigned here is overwritten at startup.
        /// </summary>
        [SerializeField] GrindPath path;
        [SerializeField] GrindPath path2;
        /// <summary>
        /// Rail-rider launchers by height: 1 low, 2 mid, 3 high. UpdateState fires them in
        /// left/right pairs, and LOSE_ARM unequips the one on a lost arm.
        /// </summary>
        [SerializeField] RailRiderLauncher launcherRight3;
        [SerializeField] RailRiderLauncher launcherLeft3;
        [SerializeField] RailRiderLauncher launcherRight2;
        [SerializeField] RailRiderLauncher launcherLeft2;
        [SerializeField] RailRiderLauncher launcherRight1;
        [SerializeField] RailRiderLauncher launcherLeft1;
        /// <summary>
        /// Per-arm records holding the extension hatch, root transform, hand, grind lines, steam
        /// and explosion effects, plus the armAlive flag that OnGSpotStateChanged clears.
        /// </summary>
        [SerializeField] Arm leftArm1Data;
        [SerializeField] Arm leftArm2Data;
        [SerializeField] Arm leftArm3Data;
        [SerializeField] Arm rightArm1Data;
        [SerializeField] Arm rightArm2Data;
        [SerializeField] Arm rightArm3Data;
        [SerializeField] GameObject chestCollider;
        [SerializeField] ParticleSystem chestSteam;
        [SerializeField] SnakeBossChestImpactReceiver chestImpactReceiver;
        [SerializeField] PlayableDirector chestOpenSequence;
        /// <summary>
        /// Cable particle sets, one per launcher height, played while the matching rail-rider
        /// attack runs and stopped by ExitState and EnteringActiveState.
        /// </summary>
        [SerializeField] ParticleSystem[] highCableEffects;
        [SerializeField] ParticleSystem[] midCableEffects;
        [SerializeField] ParticleSystem[] lowCableEffects;
        [SerializeField] MusicTrack customMusicTrack;
        /// <summary>
        /// Pool of positional audio sources that GetAudioSourceAtLocation hands out in rotation,
        /// moving each one to the sound's position before use.
        /// </summary>
        [SerializeField] AudioSource[] audioSources;
        /// <summary>
        /// Muzzle transforms swapped onto launchers 1 and 2 according to the rail-rider variant:
        /// the plain lower muzzles for variant 0, the lower Alt ones for 4, the middle Alt ones for
        /// 1 and the plain middle ones for 5. Launcher 3 keeps its own muzzle in every variant.
        /// </summary>
        [SerializeField] Transform rightMiddleLauncher;
        [SerializeField] Transform leftMiddleLauncher;
        [SerializeField] Transform rightMiddleLauncherAlt;
        [SerializeField] Transform leftMiddleLauncherAlt;
        [SerializeField] Transform rightLowerLauncher;
        [SerializeField] Transform leftLowerLauncher;
        [SerializeField] Transform rightLowerLauncherAlt;
        [SerializeField] Transform leftLowerLauncherAlt;
        [SerializeField] SnakeBossAnimationEventRelay animationEventRelay;

        /// <summary>
        /// Animator hashes computed once per instance. Each string must match a state or parameter
        /// name in the boss Animator, otherwise PlayAnim and SetFloatParameter receive a hash that
        /// nothing answers to.
        /// </summary>
        int idleHash = Animator.StringToHash("idle");
        int idleNoArmsHash = Animator.StringToHash("idleNoArms");
        int startMortarHash = Animator.StringToHash("startMortar");
        int mortarShootHash = Animator.StringToHash("mortarShoot");
        int stopMortarHash = Animator.StringToHash("stopMortar");
        int prepareMachineGunsHash = Animator.StringToHash("MachineGunPrepare");
        int aimMachineGunsHash = Animator.StringToHash("MachineGunAim");
        int machineGunVentHash = Animator.StringToHash("MachineGunToVent");
        int machineGunVentIdleHash = Animator.StringToHash("MachineGunVenting");
        int ventEndHash = Animator.StringToHash("MachineGunVentEnd");
        int machineGunStopHash = Animator.StringToHash("MachineGunStop");
        int loseArmRecoilLowLeftHash = Animator.StringToHash("LoseArmRecoilLowLeft");
        int loseArmRecoilLowRightHash = Animator.StringToHash("LoseArmRecoilLowRight");
        int loseArmRecoilMidLeftHash = Animator.StringToHash("LoseArmRecoilMidLeft");
        int loseArmRecoilMidRightHash = Animator.StringToHash("LoseArmRecoilMidRight");
        int loseArmRecoilHighLeftHash = Animator.StringToHash("LoseArmRecoilHighLeft");
        int loseArmRecoilHighRightHash = Animator.StringToHash("LoseArmRecoilHighRight");
        int railRidersHighStart = Animator.StringToHash("RailRidersHighStart");
        int railRidersLowStart = Animator.StringToHash("RailRidersLowStart");
        int railRidersMidStart = Animator.StringToHash("RailRidersMidStart");
        int railRidersHighStopHash = Animator.StringToHash("RailRidersHighStop");
        int railRidersMidStopHash = Animator.StringToHash("RailRidersMidStop");
        int railRidersLowStopHash = Animator.StringToHash("RailRidersLowStop");
        int railRidersHighVentStartHash = Animator.StringToHash("RailRidersHighToVent");
        int railRidersHighVentEndHash = Animator.StringToHash("RailRidersHighVentEnd");
        int railRidersMidVentStartHash = Animator.StringToHash("RailRidersMidToVent");
        int railRidersMidVentEndHash = Animator.StringToHash("RailRidersMidVentEnd");
        int railRidersLowVentStartHash = Animator.StringToHash("RailRidersLowToVent");
        int railRidersLowVentEndHash = Animator.StringToHash("RailRidersLowVentEnd");
        int dieHash = Animator.StringToHash("die");
        int mortarAimDirHash = Animator.StringToHash("mortarAimDir");
        int chestCloseHash = Animator.StringToHash("chestClose");
        int chestOpenHash = Animator.StringToHash("chestOpen");
        int chestPeakHash = Animator.StringToHash("chestPeak");

        /// <summary>
        /// Round-robin cursor into audioSources. GetAudioSourceAtLocation advances it before each
        /// use.
        /// </summary>
        int curAudioSourceIndex = 0;

        SnakeBossState snakeBossState;
        /// <summary>
        /// State that was active before the last SetState call. VENT and LOSE_ARM read it to pick
        /// entry and exit animations and timings.
        /// </summary>
        SnakeBossState lastSnakeBossState;
        /// <summary>
        /// Chest state whose animation was last played. The chest switch in UpdateActive plays an
        /// animation only when this differs from chestState, then copies chestState across, so each
        /// transition animates once.
        /// </summary>
        ChestState pastChestState;
        ChestState chestState;
        /// <summary>
        /// Mortar impact points found by tag in Setup. TANKGUN_AIM treats neighbouring indices as
        /// neighbouring points and wraps around at both ends.
        /// </summary>
        Transform[] missileLocations;
        /// <summary>
        /// Only one teleporter is kept active at a time, chosen from the player's height while
        /// grinding.
        /// </summary>
        GameObject teleporterLow;
        GameObject teleporterHigh;
        /// <summary>
        /// Seconds in the current state, advanced by Core.dt in UpdateState and zeroed by SetState.
        /// Some branches overwrite it (LOSE_ARM entry, vent cut-short, target placement) to shift
        /// their own timers.
        /// </summary>
        float stateTime;
        Quaternion targetCannonRotation = Quaternion.identity;
        /// <summary>
        /// Head aim yaws in degrees, snapped to multiples of 90. TANKGUN_ATTACK blends from the
        /// last value to the current one over one second to drive mortarAimDir.
        /// </summary>
        Vector3 lastHeadTargetDir;
        Vector3 headTargetDir;
        /// <summary>
        /// Time.time at which headTargetDir last changed, so the blend runs on real time rather
        /// than on stateTime.
        /// </summary>
        float timeSet;
        /// <summary>
        /// Rail-rider variant. 0, 1 and 2 are low, mid and high; 4 and 5 are the low and mid
        /// variants with alternate muzzles, entered when the player is falling; 6 is treated
        /// alongside 2 but shoots backwards. It stays -1 until the first rail-rider attack and
        /// keeps its value afterwards, so VENT and LOSE_ARM can still read it.
        /// </summary>
        int railRiderAttackToUse = -1;
        /// <summary>
        /// Set when a graffiti spot is finished. VENT consumes it to jump its timer forward and
        /// play the vent-end animation early.
        /// </summary>
        bool stopVenting = false;
        /// <summary>
        /// Boss facing captured in Setup. VENT, TANKGUN_AIM and the first 0.75 s of RAILRIDER turn
        /// back toward it.
        /// </summary>
        Vector3 originalForward;
        /// <summary>
        /// Number of mortar targets placed so far in the current TANKGUN_AIM. It also indexes the
        /// next target visual.
        /// </summary>
        int placedTargetInt = 0;
        /// <summary>
        /// Raised by OnGSpotStateChanged when any arm's spot is finished. It stays set until
        /// LOSE_ARM has detached the arm, and while set it keeps LOSE_ARM from returning to IDLE.
        /// </summary>
        bool needToLoseArm = false;
        /// <summary>
        /// True while a head heading has been chosen for the next mortar shot and not yet used.
        /// Cleared after each shot so the next active target gets its own heading.
        /// </summary>
        bool setNextTargetDir = false;
        /// <summary>
        /// Machine-gun arm indices 0 to 5 map to left1, right1, left2, right2, left3 and right3. -1
        /// means no eligible arm, for example when only one arm is alive and no second pick exists.
        /// </summary>
        int armWithSmallestDist = -1;
        int armWithSecondSmallestDist = -1;
        /// <summary>
        /// Per-arm shoulder aim blends in [0,1]. Each moves by 2 per second toward 1 while its arm
        /// is among the two chosen guns and toward 0 otherwise. Values persist between attacks
        /// because they are only updated during MACHINEGUN_ATTACK.
        /// </summary>
        float aimBlend1;
        float aimBlend2;
        float aimBlend3;
        float aimBlend4;
        float aimBlend5;
        float aimBlend6;
        /// <summary>
        /// Last attack chosen in IDLE: 1 machine gun, 2 rail rider, 3 mortar. It blocks choosing
        /// the machine gun or rail rider twice in a row; the mortar has no such block.
        /// </summary>
        int lastAttackType = -1;
        /// <summary>
        /// Index of the impact point nearest the player when aiming starts. Placed targets walk
        /// away from it.
        /// </summary>
        int firstMissileLocation;
        /// <summary>
        /// Instance created by AudioManager.StartCustomTrack when the chest opens, destroyed in
        /// OnDisable.
        /// </summary>
        MusicTrack customMusicTrackInstance;
        AudioManager audioManager;
        /// <summary>
        /// Sources currently playing each arm's vent loop, kept so the same source can later be
        /// passed to StopLoopingSfx.
        /// </summary>
        AudioSource curVentAudioSourceLeftArm1;
        AudioSource curVentAudioSourceLeftArm2;
        AudioSource curVentAudioSourceLeftArm3;
        AudioSource curVentAudioSourceRightArm1;
        AudioSource curVentAudioSourceRightArm2;
        AudioSource curVentAudioSourceRightArm3;

        /// <summary>
        /// Flat direction to the player on the previous frame. angle is the signed yaw change since
        /// then, and its sign sets which way TANKGUN_AIM walks round the impact points.
        /// </summary>
        Vector3 lastDirToPlayer;
        float angle;
        /// <summary>
        /// Spine look-at weight, raised and lowered by Core.dt in LateUpdateActive. It is not
        /// clamped, so it can step slightly past 1 or below 0 before the comparisons stop it.
        /// </summary>
        float overallLookAtWeight;

        // Use this for initialization
        protected override void Setup()
        {
            // After the base setup, every sub-component is initialized with this boss. All six arm
            // spots report to the one OnGSpotStateChanged handler, which tells the arms apart by
            // comparing the sender with each arm's GSpot.
            base.Setup();

            animations.Init(this);

            launcherRight3.Init(this, positioningInfo);
            launcherLeft3.Init(this, positioningInfo);
            launcherRight2.Init(this, positioningInfo);
            launcherLeft2.Init(this, positioningInfo);
            launcherRight1.Init(this, positioningInfo);
            launcherLeft1.Init(this, positioningInfo);
            enemyGrindLines.Init();
            enemyTargets.Init();
            mortar.Init(this, positioningInfo);

            leftArm1Data.armExtension.Init(this, player);
            leftArm1Data.armExtension.onGSpotStateChanged.AddListener(OnGSpotStateChanged);
            leftArm2Data.armExtension.Init(this, player);
            leftArm2Data.armExtension.onGSpotStateChanged.AddListener(OnGSpotStateChanged);
            leftArm3Data.armExtension.Init(this, player);
            leftArm3Data.armExtension.onGSpotStateChanged.AddListener(OnGSpotStateChanged);
            rightArm1Data.armExtension.Init(this, player);
            rightArm1Data.armExtension.onGSpotStateChanged.AddListener(OnGSpotStateChanged);
            rightArm2Data.armExtension.Init(this, player);
            rightArm2Data.armExtension.onGSpotStateChanged.AddListener(OnGSpotStateChanged);
            rightArm3Data.armExtension.Init(this, player);
            rightArm3Data.armExtension.onGSpotStateChanged.AddListener(OnGSpotStateChanged);

            leftMachineGun.Init(this, positioningInfo);
            rightMachineGun.Init(this, positioningInfo);
            leftMachineGun2.Init(this, positioningInfo);
            rightMachineGun2.Init(this, positioningInfo);
            leftMachineGun3.Init(this, positioningInfo);
            rightMachineGun3.Init(this, positioningInfo);
            aiming.Init(this, player);

            animationEventRelay.Init(this);

            // Impact points come from objects tagged EnemyMovementTargetA. Their order is whatever
            // FindGameObjectsWithTag returns, and TANKGUN_AIM uses that order as adjacency.
            GameObject[] missileTargetObjects = GameObject.FindGameObjectsWithTag("EnemyMovementTargetA");
            missileLocations = new Transform[missileTargetObjects.Length];
            for (int i = 0; i < missileTargetObjects.Length; i++)
            {
                missileLocations[i] = missileTargetObjects[i].transform;
            }
            originalForward = tf.forward;
            // Both teleporters are found by name and later have SetActive called on them directly,
            // so the scene must contain objects with these exact names.
            teleporterHigh = GameObject.Find("TeleporterHigh");
            teleporterLow = GameObject.Find("TeleporterLow");

            GameObject grindPathObject = GameObject.Find("InnerGrind");
            path = grindPathObject.GetComponent<GrindPath>();

            grindPathObject = GameObject.Find("OuterGrind");
            path2 = grindPathObject.GetComponent<GrindPath>();

            audioManager = Core.Instance.AudioManager;

            // All six vent sources start as the first pooled source, so a StopLoopingSfx issued
            // before any vent loop has started still receives a real source.
            curVentAudioSourceLeftArm1 = curVentAudioSourceLeftArm2 = curVentAudioSourceLeftArm3 = curVentAudioSourceRightArm1 = curVentAudioSourceRightArm2 = curVentAudioSourceRightArm3 = audioSources[0];
        }

        private void OnDisable()
        {
            // Removes the music instance that LOSE_ARM starts through StartCustomTrack when the
            // chest opens.
            Destroy(customMusicTrackInstance);
        }

        protected override void EnterSpawningState()
        {
            base.EnterSpawningState();

            // Arms are reset on every spawn so a boss that lost arms in an earlier attempt comes
            // back whole.
            leftArm1Data.ResetArm();
            leftArm2Data.ResetArm();
            leftArm3Data.ResetArm();
            rightArm1Data.ResetArm();
            rightArm2Data.ResetArm();
            rightArm3Data.ResetArm();
        }


        protected override void UpdateSpawning()
        {
            base.UpdateSpawning();

            // Spawning ends as soon as basicStateTime has advanced past zero, so in practice the
            // boss becomes active on its first spawning update.
            if (basicStateTime > 0f)
            {
                SetBasicState(BasicEnemyState.ACTIVE);
            }
        }

        protected override void EnteringActiveState()
        {
            base.EnteringActiveState();
            // HP is restored to fullHP. LoseArm takes one HP per arm and a chest hit sets it to
            // zero, so fullHP sets how many arm losses the boss survives before the chest hit is
            // needed.
            HP = fullHP;
            SwitchAllArmsToLongGrinds();
            SetState(SnakeBossState.IDLE);
            // pastChestState starts at OPEN and chestState at CLOSED so the chest switch in
            // UpdateActive sees a change and plays chestClose on the first active frame.
            pastChestState = ChestState.OPEN;
            chestState = ChestState.CLOSED;
            // Clears a chest hit left over from an earlier attempt. UpdateActive zeroes HP
            // whenever this flag is set and HP is above zero.
            chestImpactReceiver.WasHit = false;
            teleporterHigh.SetActive(false);
            teleporterLow.SetActive(true);
            overallLookAtWeight = 0f;

            for (int i = 0; i < lowCableEffects.Length; i++)
            {
                lowCableEffects[i].Stop();
            }
            for (int i = 0; i < midCableEffects.Length; i++)
            {
                midCableEffects[i].Stop();
            }
            for (int i = 0; i < highCableEffects.Length; i++)
            {
                highCableEffects[i].Stop();
            }

            // Captures the cannon bone's current local rotation as the starting target rotation.
            targetCannonRotation = cannonBone.localRotation;
        }

        void SetState(SnakeBossState targetState)
        {
            // The outgoing state is recorded and exited before the field changes. ExitState
            // switches on snakeBossState, which at this point still holds the outgoing state.
            lastSnakeBossState = snakeBossState;
            ExitState(snakeBossState);
            snakeBossState = targetState;
            // Resetting the timer here matters to callers that keep running after SetState in the
            // same frame. For example, in MACHINEGUN_PREPARE the later 3.416 s check cannot pass
            // once this has zeroed the timer.
            stateTime = 0;

            switch (snakeBossState)
            {
                case SnakeBossState.IDLE:
                    animations.PlayAnim(idleHash);
                    break;
                case SnakeBossState.RAILRIDER:
                    // Variants are handled in pairs: 0 and 4 use the low start animation and
                    // cables, 1 and 5 the mid ones, 2 and 6 the high ones.
                    if (railRiderAttackToUse == 0 || railRiderAttackToUse == 4)
                    {
                        animations.PlayAnim(railRidersLowStart, true);
                        for (int i = 0; i < lowCableEffects.Length; i++)
                        {
                            lowCableEffects[i].Play();
                        }
                    }
                    if (railRiderAttackToUse == 1 || railRiderAttackToUse == 5)
                    {
                        animations.PlayAnim(railRidersMidStart, true);
                        for (int i = 0; i < midCableEffects.Length; i++)
                        {
                            midCableEffects[i].Play();
                        }
                    }
                    if (railRiderAttackToUse == 2 || railRiderAttackToUse == 6)
                    {
                        animations.PlayAnim(railRidersHighStart, true);
                        for (int i = 0; i < highCableEffects.Length; i++)
                        {
                            highCableEffects[i].Play();
                        }
                    }

                    // Arm grind lines are switched off for the attack. UpdateState and ExitState
                    // turn them back on through SwitchAllArmsToLongGrinds.
                    DeactivateAllArmGrinds();
                    break;
                case SnakeBossState.MACHINEGUN_PREPARE:
                    animations.PlayAnim(prepareMachineGunsHash);
                    // Each call takes the next pooled source and moves it to that arm's root, so
                    // the six start sounds use six consecutive sources. If audioSources holds
                    // fewer than six, a source is reused and moved within these calls.
                    audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.FinalBossGunStart, GetAudioSourceAtLocation(leftArm1Data.armRoot.position));
                    audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.FinalBossGunStart, GetAudioSourceAtLocation(leftArm2Data.armRoot.position));
                    audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.FinalBossGunStart, GetAudioSourceAtLocation(leftArm3Data.armRoot.position));
                    audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.FinalBossGunStart, GetAudioSourceAtLocation(rightArm1Data.armRoot.position));
                    audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.FinalBossGunStart, GetAudioSourceAtLocation(rightArm2Data.armRoot.position));
                    audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.FinalBossGunStart, GetAudioSourceAtLocation(rightArm3Data.armRoot.position));
                    DeactivateAllArmGrinds();
                    break;
                case SnakeBossState.MACHINEGUN_ATTACK:
                    animations.PlayAnim(aimMachineGunsHash);
                    DeactivateAllArmGrinds();
                    break;
                case SnakeBossState.VENT:
                    // Entering VENT refills every gun and launcher, so the next attack starts with
                    // full clips whatever state the last one ended in.
                    leftMachineGun.ReloadManual();
                    leftMachineGun2.ReloadManual();
                    leftMachineGun3.ReloadManual();
                    rightMachineGun.ReloadManual();
                    rightMachineGun2.ReloadManual();
                    rightMachineGun3.ReloadManual();
                    launcherLeft1.ReloadManual();
                    launcherLeft2.ReloadManual();
                    launcherLeft3.ReloadManual();
                    launcherRight1.ReloadManual();
                    launcherRight2.ReloadManual();
                    launcherRight3.ReloadManual();
                    audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.TankWalkerGunAway, GetAudioSourceAtLocation(leftArm1Data.armRoot.position));
                    audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.TankWalkerGunAway, GetAudioSourceAtLocation(leftArm2Data.armRoot.position));
                    audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.TankWalkerGunAway, GetAudioSourceAtLocation(leftArm3Data.armRoot.position));
                    audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.TankWalkerGunAway, GetAudioSourceAtLocation(rightArm1Data.armRoot.position));
                    audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.TankWalkerGunAway, GetAudioSourceAtLocation(rightArm2Data.armRoot.position));
                    audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.TankWalkerGunAway, GetAudioSourceAtLocation(rightArm3Data.armRoot.position));
                    // After a rail-rider attack the vent-start animation depends on the launcher
                    // height of the variant just used; every other route into VENT plays the
                    // machine-gun vent animation.
                    if (lastSnakeBossState == SnakeBossState.RAILRIDER)
                    {
                        if (railRiderAttackToUse == 0 || railRiderAttackToUse == 4)
                        {
                            animations.PlayAnim(railRidersLowVentStartHash);
                        }
                        if (railRiderAttackToUse == 1 || railRiderAttackToUse == 5)
                        {
                            animations.PlayAnim(railRidersMidVentStartHash);
                        }
                        if (railRiderAttackToUse == 2 || railRiderAttackToUse == 6)
                        {
                            animations.PlayAnim(railRidersHighVentStartHash);
                        }
                    }
                    else
                    {
                        animations.PlayAnim(machineGunVentHash);
                    }
                    DeactivateAllArmGrinds();

                    // Clears any stopVenting left over from a spot finished outside VENT, so a new
                    // vent is not cut short at once.
                    stopVenting = false;
                    break;
                case SnakeBossState.TANKGUN_AIM:
                    animations.PlayAnim(startMortarHash);
                    animations.SetFloatParameter(mortarAimDirHash, 0f);
                    placedTargetInt = 0;
                    // Mortar clip size starts at zero and grows by one per target placed in
                    // UpdateState, tying the shot count to the number of targets shown.
                    mortar.ClipSize = 0;

                    // Picks the impact point with the smallest squared distance to the player.
                    // With an empty missileLocations array the index stays 0.
                    float minDist = float.MaxValue;
                    int minDistInt = 0;
                    for (int i = 0; i < missileLocations.Length; i++)
                    {
                        float sqrDist = (player.tf.position - missileLocations[i].position).sqrMagnitude;
                        if (sqrDist < minDist)
                        {
                            minDistInt = i;
                            minDist = sqrDist;
                        }
                    }

                    firstMissileLocation = minDistInt;
                    break;
                case SnakeBossState.TANKGUN_ATTACK:
                    // Chooses a head heading from the first target visual still on. The guard flag
                    // stops later targets from overwriting it in the same loop. lastHeadTargetDir
                    // is left unchanged, so the first blend starts from whatever it last held.
                    setNextTargetDir = false;
                    for (int i = 0; i < enemyTargets.MaxTargetVisuals; i++)
                    {
                        if (!enemyTargets.TargetVisuals[i].off && !setNextTargetDir)
                        {
                            Vector3 flatTargetPos = enemyTargets.TargetVisuals[i].pos;
                            flatTargetPos.y = 0;
                            Vector3 flatBossPos = tf.position;
                            flatBossPos.y = 0;
                            // The yaw toward the target is shifted by -90 and snapped to the
                            // nearest multiple of 90, then moved into [0,360). Target yaw 200
                            // gives 110, 110/90 rounds to 1, so 90. Target yaw 30 gives -60,
                            // -60/90 rounds to -1, so -90, then 270.
                            Vector3 dirTo = Quaternion.LookRotation((flatTargetPos - flatBossPos).normalized).eulerAngles;
                            dirTo.y = dirTo.y - 90;
                            dirTo.y = Mathf.RoundToInt(dirTo.y / 90) * 90;
                            if (dirTo.y < 0)
                            {
                                dirTo.y += 360;
                            }
                            headTargetDir = dirTo;
                            setNextTargetDir = true;
                            timeSet = Time.time;
                        }
                    }
                    break;
                case SnakeBossState.LOSE_ARM:
                    // Entering LOSE_ARM presets stateTime to shorten the wait before the arm
                    // drops, which happens after stateTime passes 6 (or 8 while the player is on
                    // the boss). From IDLE, VENT or LOSE_ARM the drop can come on the next frame;
                    // from the mortar states it comes after about 3 s; from rail-rider and
                    // machine-gun states the timer stays 0, giving the full 6 s for the stop
                    // animation.
                    switch (lastSnakeBossState)
                    {
                        case SnakeBossState.RAILRIDER:
                            if (railRiderAttackToUse == 0 || railRiderAttackToUse == 4)
                            {
                                animations.PlayAnim(railRidersLowStopHash);
                            }
                            if (railRiderAttackToUse == 1 || railRiderAttackToUse == 5)
                            {
                                animations.PlayAnim(railRidersMidStopHash);
                            }
                            if (railRiderAttackToUse == 2 || railRiderAttackToUse == 6)
                            {
                                animations.PlayAnim(railRidersHighStopHash);
                            }
                            break;
                        case SnakeBossState.IDLE:
                            animations.PlayAnim(idleHash);
                            stateTime = 6f;
                            break;
                        case SnakeBossState.VENT:
                            stateTime = 6f;
                            break;
                        case SnakeBossState.TANKGUN_ATTACK:
                            animations.PlayAnim(stopMortarHash);
                            stateTime = 3f;
                            break;
                        case SnakeBossState.TANKGUN_AIM:
                            animations.PlayAnim(stopMortarHash);
                            stateTime = 3f;
                            break;
                        case SnakeBossState.MACHINEGUN_PREPARE:
                            animations.PlayAnim(machineGunStopHash);
                            break;
                        case SnakeBossState.MACHINEGUN_ATTACK:
                            animations.PlayAnim(machineGunStopHash);
                            break;
                        case SnakeBossState.LOSE_ARM:
                            animations.PlayAnim(idleHash);
                            stateTime = 6f;
                            break;
                    }
                    break;
                case SnakeBossState.DIE:
                    animations.PlayAnim(dieHash);
                    // On death, combat is blocked for 10 s and a crime is reported.
                    WorldHandler.instance.AddCombatBlocker(10f);
                    WantedManager.instance.CrimePerpetrated(WantedManager.Crime.OFFICER_DOWN, false);
                    
                    // The player is turned away from the boss along the reverse of their own
                    // forward, flattened to the ground plane. They are then launched up at jump
                    // speed and outward at max move speed before the flip-out jump ability starts.
                    Vector3 dirToBossHead = -player.tf.forward;
                    player.DoJumpEffects(dirToBossHead);

                    Vector3 flatDirToBossHead = Vector3.ProjectOnPlane(dirToBossHead, Vector3.up).normalized;

                    player.SetRotHard(Quaternion.LookRotation(flatDirToBossHead));

                    float jumpUpSpeed = player.jumpSpeed * 1;
                    float jumpAwaySpeed = player.maxMoveSpeed * 1;

                    player.SetVelocity(jumpUpSpeed * Vector3.up + flatDirToBossHead * jumpAwaySpeed);

                    player.ActivateAbility(player.flipOutJumpAbility);
                    break;
            }
        }

        protected override void UpdateActive()
        {
            base.UpdateActive();
            // angle is the signed yaw change of the flat direction to the player since the last
            // frame, so its sign shows which way the player is circling the boss.
            Vector3 flatDirToPlayer = positioningInfo.FlatDirToPlayer;
            angle = Vector3.SignedAngle(lastDirToPlayer, flatDirToPlayer, Vector3.up);
            lastDirToPlayer = flatDirToPlayer;

            // While grinding, the high teleporter is active when the player is more than 37 units
            // above the boss and the low one otherwise. When not grinding, the current pair is
            // left as it is.
            if (positioningInfo.DiffToPlayer.y > 37f && player.IsGrinding())
            {
                teleporterHigh.SetActive(true);
                teleporterLow.SetActive(false);
            }
            else if (positioningInfo.DiffToPlayer.y <= 37f && player.IsGrinding())
            {
                teleporterHigh.SetActive(false);
                teleporterLow.SetActive(true);
            }

            // Each arm's hatch is checked for a pending hit every frame, before the chest and
            // state logic run.
            CheckIfShouldRespondToArmExtensionHit(leftArm1Data);
            CheckIfShouldRespondToArmExtensionHit(leftArm2Data);
            CheckIfShouldRespondToArmExtensionHit(leftArm3Data);
            CheckIfShouldRespondToArmExtensionHit(rightArm1Data);
            CheckIfShouldRespondToArmExtensionHit(rightArm2Data);
            CheckIfShouldRespondToArmExtensionHit(rightArm3Data);

            // A chest hit kills the boss outright by setting HP to zero. The actual switch to DIE
            // happens the next time a state's CheckIfDied runs. The HP guard keeps the hit effect
            // from repeating, because WasHit is only cleared in EnteringActiveState.
            if(chestImpactReceiver.WasHit && HP > 0)
            {
                HP = 0;
                player.DoHitEffectPosition(headBone.position);
            }

            // posDif is the horizontal offset from the head to the player; yDif is the absolute
            // height difference.
            Vector3 posDif = player.tf.position - headBone.position;
            float yDif = Mathf.Abs(posDif.y);

            posDif.y = 0;

            // The chest peeks when the boss is idle or using machine guns and the player is more
            // than 6 units away horizontally, not on the boss, and within 10 units vertically.
            if ((snakeBossState == SnakeBossState.IDLE || snakeBossState == SnakeBossState.MACHINEGUN_PREPARE || snakeBossState == SnakeBossState.MACHINEGUN_ATTACK) && posDif.magnitude > 6f && !enemyGrindLines.PlayerActiveOnEnemy && yDif < 10f)
            {
                if (chestState == ChestState.CLOSED)
                {
                    pastChestState = chestState;
                    chestState = ChestState.PEAKING;
                }
            }

            // A peek closes when the boss leaves those states, the player comes within 5 units
            // horizontally, or the player is off the boss and more than 15 units away vertically.
            // The gaps between 5 and 6 and between 10 and 15 keep the chest from flickering at the
            // edges. An OPEN chest is not affected.
            if (!(snakeBossState == SnakeBossState.IDLE || snakeBossState == SnakeBossState.MACHINEGUN_PREPARE || snakeBossState == SnakeBossState.MACHINEGUN_ATTACK) || posDif.magnitude < 5f || (!enemyGrindLines.PlayerActiveOnEnemy && yDif > 15f))
            {
                if (chestState == ChestState.PEAKING)
                {
                    pastChestState = chestState;
                    chestState = ChestState.CLOSED;
                }
            }


            // Vent steam is recomputed each frame for every arm. The loop sound starts only when
            // PlaySteam returns true, and the chosen source is stored so the matching StopSteam
            // branch, or OnGSpotStateChanged, can stop the same source later.
            if (CheckIfShouldVent(leftArm1Data.armExtension))
            {
                if (leftArm1Data.PlaySteam())
                {
                    curVentAudioSourceLeftArm1 = GetAudioSourceAtLocation(leftArm1Data.armRoot.position);
                    audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.VentLoop, curVentAudioSourceLeftArm1);
                }
            }
            else
            {
                if (leftArm1Data.StopSteam())
                {
                    audioManager.StopLoopingSfx(curVentAudioSourceLeftArm1);
                }
            }

            if (CheckIfShouldVent(leftArm2Data.armExtension))
            {
                if (leftArm2Data.PlaySteam())
                {
                    curVentAudioSourceLeftArm2 = GetAudioSourceAtLocation(leftArm2Data.armRoot.position);
                    audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.VentLoop, curVentAudioSourceLeftArm2);
                }
            }
            else
            {
                if (leftArm2Data.StopSteam())
                {
                    audioManager.StopLoopingSfx(curVentAudioSourceLeftArm2);
                }
            }

            if (CheckIfShouldVent(leftArm3Data.armExtension))
            {
                if (leftArm3Data.PlaySteam())
                {
                    curVentAudioSourceLeftArm3 = GetAudioSourceAtLocation(leftArm3Data.armRoot.position);
                    audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.VentLoop, curVentAudioSourceLeftArm3);
                }
            }
            else
            {
                if (leftArm3Data.StopSteam())
                {
                    audioManager.StopLoopingSfx(curVentAudioSourceLeftArm3);
                }
            }

            if (CheckIfShouldVent(rightArm1Data.armExtension))
            {
                if (rightArm1Data.PlaySteam())
                {
                    curVentAudioSourceRightArm1 = GetAudioSourceAtLocation(rightArm1Data.armRoot.position);
                    audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.VentLoop, curVentAudioSourceRightArm1);
                }
            }
            else
            {
                if (rightArm1Data.StopSteam())
                {
                    audioManager.StopLoopingSfx(curVentAudioSourceRightArm1);
                }
            }

            if (CheckIfShouldVent(rightArm2Data.armExtension))
            {
                if (rightArm2Data.PlaySteam())
                {
                    curVentAudioSourceRightArm2 = GetAudioSourceAtLocation(rightArm2Data.armRoot.position);
                    audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.VentLoop, curVentAudioSourceRightArm2);
                }
            }
            else
            {
                if (rightArm2Data.StopSteam())
                {
                    audioManager.StopLoopingSfx(curVentAudioSourceRightArm2);
                }
            }

            if (CheckIfShouldVent(rightArm3Data.armExtension))
            {
                if (rightArm3Data.PlaySteam())
                {
                    curVentAudioSourceRightArm3 = GetAudioSourceAtLocation(rightArm3Data.armRoot.position);
                    audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.VentLoop, curVentAudioSourceRightArm3);
                }
            }
            else
            {
                if (rightArm3Data.StopSteam())
                {
                    audioManager.StopLoopingSfx(curVentAudioSourceRightArm3);
                }
            }


            // CLOSED and PEAKING keep the chest collider and steam off every frame; OPEN keeps
            // them on. The animation, and for OPEN the entering sequence, fires only on the frame
            // chestState differs from pastChestState.
            switch (chestState)
            {
                case ChestState.CLOSED:
                    if (pastChestState != chestState)
                    {
                        animations.PlayAnim(chestCloseHash);
                        pastChestState = chestState;
                    }

                    if (chestCollider.activeSelf)
                    {
                        chestCollider.SetActive(false);
                    }
                    if (chestSteam.isPlaying)
                    {
                        chestSteam.Stop();
                    }
                    break;
                case ChestState.OPEN:
                    if (!chestCollider.activeSelf)
                    {
                        chestCollider.SetActive(true);
                    }
                    if (!chestSteam.isPlaying)
                    {
                        chestSteam.Play();
                    }
                    if (pastChestState != chestState)
                    {
                        animations.PlayAnim(chestOpenHash);
                        SequenceHandler.instance.StartEnteringSequence(chestOpenSequence);
                        pastChestState = chestState;
                    }
                    break;
                case ChestState.PEAKING:
                    if (pastChestState != chestState)
                    {
                        animations.PlayAnim(chestPeakHash);
                        pastChestState = chestState;
                    }

                    if (chestCollider.activeSelf)
                    {
                        chestCollider.SetActive(false);
                    }
                    if (chestSteam.isPlaying)
                    {
                        chestSteam.Stop();
                    }
                    break;
            }

            // The state machine is paused during sequences, such as the chest opening sequence, so
            // stateTime does not advance and no state can change while one plays.
            if (!SequenceHandler.instance.IsInSequence())
            {
                UpdateState();
            }

            // Arm grind lines use radius 1 while the player is on the boss and radius 2 otherwise.
            if (enemyGrindLines.PlayerActiveOnEnemy)
            {
                leftArm1Data.SetGrindLineRadiuses(1.0f);
                leftArm2Data.SetGrindLineRadiuses(1.0f);
                leftArm3Data.SetGrindLineRadiuses(1.0f);
                rightArm1Data.SetGrindLineRadiuses(1.0f);
                rightArm2Data.SetGrindLineRadiuses(1.0f);
                rightArm3Data.SetGrindLineRadiuses(1.0f);
            }
            else
            {
                leftArm1Data.SetGrindLineRadiuses(2.0f);
                leftArm2Data.SetGrindLineRadiuses(2.0f);
                leftArm3Data.SetGrindLineRadiuses(2.0f);
                rightArm1Data.SetGrindLineRadiuses(2.0f);
                rightArm2Data.SetGrindLineRadiuses(2.0f);
                rightArm3Data.SetGrindLineRadiuses(2.0f);
                rightArm3Data.SetGrindLineRadiuses(2.0f);
            }
        }

        /// <summary>
        /// A hit on a closed hatch opens it, clears the hit flag so it is handled once, and snaps
        /// the player to the spot's standing position facing the spot before a plain bounce.
        /// </summary>
        private void CheckIfShouldRespondToArmExtensionHit(Arm armData)
        {
            if (armData.armExtension.ReceivedHit)
            {
                audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.HatchOpen, GetAudioSourceAtLocation(armData.armRoot.position));
                armData.armExtension.OpenExtension();
                armData.armExtension.ReceivedHit = false;
                player.SetPosAndRotHard(armData.armExtension.GSpot.GetGraffitiSpotPlayerPos(), Quaternion.LookRotation((armData.armExtension.GSpot.transform.position - armData.armExtension.GSpot.GetGraffitiSpotPlayerPos()).normalized));
                player.hitBounceAbility.FreeformBounce(HitBounceAbility.BounceType.PLAIN_BOUNCE);
            }
        }

        /// <summary>
        /// An arm vents only while the boss is in VENT, its hatch is open, and its graffiti spot is
        /// neither finished nor in progress. The steam stops as soon as the player starts tagging
        /// the spot.
        /// </summary>
        bool CheckIfShouldVent(EnemyExtension extension)
        {
            if (extension.State == EnemyExtension.ExtensionState.OPEN && !extension.GSpot.IsFinished() && extension.GSpot.state != GraffitiState.PROGRESS && snakeBossState == SnakeBossState.VENT)
            {
                return true;
            }

            return false;
        }

        void UpdateState()
        {
            // The timer uses Core.dt, while the mortar head blend uses Time.time, so the two can
            // drift apart when the two clocks differ.
            stateTime += Core.dt;

            switch (snakeBossState)
            {
                case SnakeBossState.IDLE:
                    // While the player is off the boss, the idle boss turns toward them. The
                    // fraction per frame is Core.dt divided by a lerp from 6 to 1 driven by height
                    // difference over 60. Level with the boss the divisor is 6 (slow); 30 units
                    // above it is 3.5; 60 or more gives 1. Players below the boss clamp to 6.
                    if (!enemyGrindLines.PlayerActiveOnEnemy)
                    {
                        float flatDist = positioningInfo.DiffToPlayer.y / 60f;
                        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(positioningInfo.FlatDirToPlayer), Core.dt / Mathf.Lerp(6f, 1f, flatDist));
                    }

                    // Death takes priority over an arm loss, and an arm loss over a new attack.
                    // The empty branch exists because CheckIfDied has already switched to DIE.
                    if (CheckIfDied())
                    {

                    }
                    else if (needToLoseArm)
                    {
                        SetState(SnakeBossState.LOSE_ARM);
                    }
                    else
                    {
                        // Attacks are chosen only after 4 s idle, while the player is grinding and
                        // not on the boss. The rolls repeat every frame until one succeeds.
                        if (player.IsGrinding() && stateTime > 4f && !enemyGrindLines.PlayerActiveOnEnemy)
                        {
                            // About a 35% chance per frame of machine guns, provided the last
                            // attack was not machine guns and at least one gun can shoot.
                            if(UnityEngine.Random.value > 0.65f && lastAttackType != 1)
                            {
                                if (leftMachineGun3.CanShoot || leftMachineGun2.CanShoot || leftMachineGun.CanShoot || rightMachineGun3.CanShoot || rightMachineGun2.CanShoot || rightMachineGun.CanShoot)
                                {
                                    lastAttackType = 1;
                                    SetState(SnakeBossState.MACHINEGUN_PREPARE);
                                    return;
                                }
                            }
                            // Otherwise about a 90% chance of a rail-rider attack, unless the last
                            // attack was one. The variant depends on whether the player is rising
                            // and on their height above the boss. If no height band or living arm
                            // pair matches, the code falls through to the mortar roll.
                            if (UnityEngine.Random.value > 0.1f && lastAttackType != 2)
                            {
                                if (player.GetVelocity().y > 0)
                                {
                                    // Low variant 0 needs the player under 22 units up and off to
                                    // the side: the absolute x component of the flat direction
                                    // must exceed 0.5. Mid variant 1 needs under 32 units and high
                                    // variant 2 under 60. Each needs at least one arm of that
                                    // height alive.
                                    if (positioningInfo.DiffToPlayer.y < 22f && Mathf.Abs(Vector3.Dot(Vector3.right, positioningInfo.FlatDirToPlayer)) > 0.5f)
                                    {
                                        if (leftArm1Data.armAlive || rightArm1Data.armAlive)
                                        {
                                            lastAttackType = 2;
                                            railRiderAttackToUse = 0;
                                            SetState(SnakeBossState.RAILRIDER);
                                            return;
                                        }
                                    }
                                    if (positioningInfo.DiffToPlayer.y < 32f)
                                    {
                                        if (leftArm2Data.armAlive || rightArm2Data.armAlive)
                                        {
                                            lastAttackType = 2;
                                            railRiderAttackToUse = 1;
                                            SetState(SnakeBossState.RAILRIDER);
                                            return;
                                        }
                                    }
                                    if (positioningInfo.DiffToPlayer.y < 60f)
                                    {
                                        if (leftArm3Data.armAlive || rightArm3Data.armAlive)
                                        {
                                            lastAttackType = 2;
                                            railRiderAttackToUse = 2;
                                            SetState(SnakeBossState.RAILRIDER);
                                            return;
                                        }
                                    }
                                }
                                else
                                {
                                    // A falling player picks low variant 4 between 32 and 50 units
                                    // up and off to the side, or mid variant 5 above 50. A falling
                                    // player never picks a high variant.
                                    if (positioningInfo.DiffToPlayer.y > 32f && positioningInfo.DiffToPlayer.y < 50f && Mathf.Abs(Vector3.Dot(Vector3.right, positioningInfo.FlatDirToPlayer)) > 0.5f)
                                    {
                                        if (leftArm1Data.armAlive || rightArm1Data.armAlive)
                                        {
                                            lastAttackType = 2;
                                            railRiderAttackToUse = 4;
                                            SetState(SnakeBossState.RAILRIDER);
                                            return;
                                        }
                                    }
                                    if (positioningInfo.DiffToPlayer.y > 50f)
                                    {
                                        if (leftArm2Data.armAlive || rightArm2Data.armAlive)
                                        {
                                            lastAttackType = 2;
                                            railRiderAttackToUse = 5;
                                            SetState(SnakeBossState.RAILRIDER);
                                            return;
                                        }
                                    }
                                }
                            }
                            // The mortar is the fallback with a 50% roll. It has no repeat block,
                            // so it can be chosen several times in a row.
                            if (mortar.CanShoot && UnityEngine.Random.value > 0.5f)
                            {
                                lastAttackType = 3;
                                SetState(SnakeBossState.TANKGUN_AIM);
                            }
                        }
                    }
                    break;
                case SnakeBossState.RAILRIDER:
                    // Launchers are only triggered after 5 s in the state, and then every frame;
                    // how often a shot actually leaves is up to the launcher. Grind lines are
                    // switched back on each of those frames.
                    if(stateTime > 5f)
                    {
                        SwitchAllArmsToLongGrinds();
                        switch (railRiderAttackToUse)
                        {
                            case 0:
                                // Variants 0 and 4 swap into each other as the player moves: 0
                                // becomes 4 once the player is above 28 and rising, and 4 returns
                                // to 0 below 24 while falling. The frame on which a swap happens
                                // fires nothing.
                                if (positioningInfo.DiffToPlayer.y > 28f && player.GetVelocity().y > 0)
                                {
                                    railRiderAttackToUse = 4;
                                }
                                else
                                {

                                    launcherRight1.SetMuzzle(rightLowerLauncher);
                                    // Paths alternate with each launcher's shot count, and the
                                    // right launcher uses the opposite parity to the left. With
                                    // both counts at 0, the right rider goes on path (InnerGrind)
                                    // and the left on path2 (OuterGrind), then both switch on the
                                    // next shot.
                                    launcherRight1.SetGrindPath(launcherRight1.ShotsFired % 2 == 0 ? path : path2);
                                    launcherRight1.Shoot(launcherRight1.Muzzle.forward);

                                    launcherLeft1.SetMuzzle(leftLowerLauncher);
                                    launcherLeft1.SetGrindPath(launcherLeft1.ShotsFired % 2 == 1 ? path : path2);
                                    launcherLeft1.Shoot(launcherLeft1.Muzzle.forward);
                                }
                                break;
                            case 1:
                                // Mid variants swap the same way: 1 becomes 5 above 50 while
                                // rising, and 5 returns to 1 below 47 while falling.
                                if (positioningInfo.DiffToPlayer.y > 50f && player.GetVelocity().y > 0)
                                {
                                    railRiderAttackToUse = 5;
                                }
                                else
                                {
                                    launcherRight2.SetMuzzle(rightMiddleLauncherAlt);
                                    launcherRight2.SetGrindPath(launcherRight2.ShotsFired % 2 == 0 ? path : path2);
                                    launcherRight2.Shoot(launcherRight2.Muzzle.forward);

                                    launcherLeft2.SetMuzzle(leftMiddleLauncherAlt);
                                    launcherLeft2.SetGrindPath(launcherLeft2.ShotsFired % 2 == 1 ? path : path2);
                                    launcherLeft2.Shoot(launcherLeft2.Muzzle.forward);
                                }
                                break;
                            case 2:
                                launcherRight3.SetGrindPath(launcherRight3.ShotsFired % 2 == 0 ? path : path2);
                                launcherRight3.Shoot(launcherRight3.Muzzle.forward);

                                launcherLeft3.SetGrindPath(launcherLeft3.ShotsFired % 2 == 1 ? path : path2);
                                launcherLeft3.Shoot(launcherLeft3.Muzzle.forward);
                                break;
                                
                            case 4:
                                if (positioningInfo.DiffToPlayer.y < 24f && player.GetVelocity().y < 0)
                                {
                                    railRiderAttackToUse = 0;
                                }
                                else
                                {
                                    launcherRight1.SetMuzzle(rightLowerLauncherAlt);
                                    launcherRight1.SetGrindPath(launcherRight1.ShotsFired % 2 == 0 ? path : path2);
                                    launcherRight1.Shoot(launcherRight1.Muzzle.forward);

                                    launcherLeft1.SetMuzzle(leftLowerLauncherAlt);
                                    launcherLeft1.SetGrindPath(launcherLeft1.ShotsFired % 2 == 1 ? path : path2);
                                    launcherLeft1.Shoot(launcherLeft1.Muzzle.forward);
                                }
                                break;
                            case 5:
                                if (positioningInfo.DiffToPlayer.y < 47f && player.GetVelocity().y < 0)
                                {
                                    railRiderAttackToUse = 1;
                                }
                                else
                                {
                                    launcherRight2.SetMuzzle(rightMiddleLauncher);
                                    launcherRight2.SetGrindPath(launcherRight2.ShotsFired % 2 == 0 ? path : path2);
                                    launcherRight2.Shoot(launcherRight2.Muzzle.forward);

                                    launcherLeft2.SetMuzzle(leftMiddleLauncher);
                                    launcherLeft2.SetGrindPath(launcherLeft2.ShotsFired % 2 == 1 ? path : path2);
                                    launcherLeft2.Shoot(launcherLeft2.Muzzle.forward);
                                }
                                break;
                            case 6:
                                launcherRight3.SetGrindPath(launcherRight3.ShotsFired % 2 == 0 ? path : path2);
                                // Variant 6 fires the high launchers along the reverse of their
                                // muzzle forward.
                                launcherRight3.Shoot(-launcherRight3.Muzzle.forward);

                                launcherLeft3.SetGrindPath(launcherLeft3.ShotsFired % 2 == 1 ? path : path2);
                                launcherLeft3.Shoot(-launcherLeft3.Muzzle.forward);
                                break;
                        }
                        
                    }
                    // For the first 0.75 s the boss turns back toward its original facing at 4
                    // times Core.dt per frame.
                    if (stateTime < 0.75f)
                    {
                        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(originalForward), Core.dt * 4f);
                    }
                    if (CheckIfDied())
                    {

                    }
                    else if(needToLoseArm)
                    {
                        SetState(SnakeBossState.LOSE_ARM);
                    }
                    else
                    {
                        // The attack ends once any launcher is reloading and the player is off the
                        // boss.
                        if (!enemyGrindLines.PlayerActiveOnEnemy && (launcherRight3.Reloading || launcherLeft3.Reloading || launcherRight2.Reloading || launcherLeft2.Reloading || launcherRight1.Reloading || launcherLeft1.Reloading))
                        {
                            SetState(SnakeBossState.VENT);
                        }
                    }
                    break;
                case SnakeBossState.MACHINEGUN_PREPARE:
                    if (CheckIfDied())
                    {
                        
                    }
                    else 
                    {
                        // Unlike the other states, this check does not skip the rest of the
                        // branch. SetState has zeroed stateTime, so the 3.416 s test below cannot
                        // also fire this frame.
                        if (needToLoseArm)
                        {
                            SetState(SnakeBossState.LOSE_ARM);
                        }

                        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(positioningInfo.FlatDirToPlayer), Core.dt * 1f);
                        if (stateTime > 3.416f && !enemyGrindLines.PlayerActiveOnEnemy)
                        {
                            SetState(SnakeBossState.MACHINEGUN_ATTACK);
                        }
                    }
                    break;
                case SnakeBossState.MACHINEGUN_ATTACK:
                    aiming.GetTargetPos();
                    // Turn speed swings with sin(stateTime): (sin/4 + 0.75) × 10 ranges from 5 to
                    // 10, so each frame covers 5 to 10 times Core.dt of the remaining turn.
                    transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(positioningInfo.FlatDirToPlayer), Core.dt * (Mathf.Sin(stateTime) / 4f + 0.75f) * 10f);

                    armWithSmallestDist = -1;
                    float smallestDist = float.MaxValue;
                    armWithSecondSmallestDist = -1;
                    float secondSmallestDist = float.MaxValue;
                    float yDiff = 0;
                    float disLeft1 = 0;
                    float disRight1 = 0;
                    float disLeft2 = 0;
                    float disRight2 = 0;
                    float disLeft3 = 0;
                    float disRight3 = 0;

                    // Each gun's score is its muzzle's height difference to the player, doubled
                    // when the muzzle is below the player. A muzzle 3 units above scores 3; 3
                    // units below scores 6. Only living arms can win, and on a tie the earlier arm
                    // in the order left1, right1, left2, right2, left3, right3 is kept.
                    yDiff = leftMachineGun.Muzzle.position.y - player.tf.position.y;
                    disLeft1 = (yDiff > 0 ? 1 : 2) * Mathf.Abs(yDiff);
                    if (disLeft1 < smallestDist && leftArm1Data.armAlive)
                    {
                        armWithSmallestDist = 0;
                        smallestDist = disLeft1;
                    }
                    yDiff = rightMachineGun.Muzzle.position.y - player.tf.position.y;
                    disRight1 = (yDiff > 0 ? 1 : 2) * Mathf.Abs(yDiff);
                    if (disRight1 < smallestDist && rightArm1Data.armAlive)
                    {
                        armWithSmallestDist = 1;
                        smallestDist = disRight1;
                    }
                    yDiff = leftMachineGun2.Muzzle.position.y - player.tf.position.y;
                    disLeft2 = (yDiff > 0 ? 1 : 2) * Mathf.Abs(yDiff);
                    if (disLeft2 < smallestDist && leftArm2Data.armAlive)
                    {
                        armWithSmallestDist = 2;
                        smallestDist = disLeft2;
                    }
                    yDiff = rightMachineGun2.Muzzle.position.y - player.tf.position.y;
                    disRight2 = (yDiff > 0 ? 1 : 2) * Mathf.Abs(yDiff);
                    if (disRight2 < smallestDist && rightArm2Data.armAlive)
                    {
                        armWithSmallestDist = 3;
                        smallestDist = disRight2;
                    }
                    yDiff = leftMachineGun3.Muzzle.position.y - player.tf.position.y;
                    disLeft3 = (yDiff > 0 ? 1 : 2) * Mathf.Abs(yDiff);
                    if (disLeft3 < smallestDist && leftArm3Data.armAlive)
                    {
                        armWithSmallestDist = 4;
                        smallestDist = disLeft3;
                    }
                    yDiff = rightMachineGun3.Muzzle.position.y - player.tf.position.y;
                    disRight3 = (yDiff > 0 ? 1 : 2) * Mathf.Abs(yDiff);
                    if (disRight3 < smallestDist && rightArm3Data.armAlive)
                    {
                        armWithSmallestDist = 5;
                        smallestDist = disRight3;
                    }

                    // Second pass for the runner-up, excluding the winner. The scores are the same
                    // as in the first pass; only left1's is recomputed, and it gives the same
                    // value.
                    yDiff = leftMachineGun.Muzzle.position.y - player.tf.position.y;
                    disLeft1 = (yDiff > 0 ? 1 : 2) * Mathf.Abs(yDiff);
                    if (armWithSmallestDist != 0 && disLeft1 < secondSmallestDist && leftArm1Data.armAlive)
                    {
                        armWithSecondSmallestDist = 0;
                        secondSmallestDist = disLeft1;
                    }
                    if (armWithSmallestDist != 1 && disRight1 < secondSmallestDist && rightArm1Data.armAlive)
                    {
                        armWithSecondSmallestDist = 1;
                        secondSmallestDist = disRight1;
                    }
                    if (armWithSmallestDist != 2 && disLeft2 < secondSmallestDist && leftArm2Data.armAlive)
                    {
                        armWithSecondSmallestDist = 2;
                        secondSmallestDist = disLeft2;
                    }
                    if (armWithSmallestDist != 3 && disRight2 < secondSmallestDist && rightArm2Data.armAlive)
                    {
                        armWithSecondSmallestDist = 3;
                        secondSmallestDist = disRight2;
                    }
                    if (armWithSmallestDist != 4 && disLeft3 < secondSmallestDist && leftArm3Data.armAlive)
                    {
                        armWithSecondSmallestDist = 4;
                        secondSmallestDist = disLeft3;
                    }
                    if (armWithSmallestDist != 5 && disRight3 < secondSmallestDist && rightArm3Data.armAlive)
                    {
                        armWithSecondSmallestDist = 5;
                        secondSmallestDist = disRight3;
                    }

                    // Animator layers 2 to 7 follow the arm order 0 to 5. A layer is fully on for
                    // each of the two chosen arms and off for the rest.
                    animations.Animator.SetLayerWeight(2, armWithSmallestDist == 0 || armWithSecondSmallestDist == 0 ? 1 : 0);
                    animations.Animator.SetLayerWeight(3, armWithSmallestDist == 1 || armWithSecondSmallestDist == 1 ? 1 : 0);
                    animations.Animator.SetLayerWeight(4, armWithSmallestDist == 2 || armWithSecondSmallestDist == 2 ? 1 : 0);
                    animations.Animator.SetLayerWeight(5, armWithSmallestDist == 3 || armWithSecondSmallestDist == 3 ? 1 : 0);
                    animations.Animator.SetLayerWeight(6, armWithSmallestDist == 4 || armWithSecondSmallestDist == 4 ? 1 : 0);
                    animations.Animator.SetLayerWeight(7, armWithSmallestDist == 5 || armWithSecondSmallestDist == 5 ? 1 : 0);

                    // Only the two chosen guns fire, each from its muzzle toward the aiming
                    // component's target position.
                    if (leftMachineGun.CanShoot)
                    {
                        if (armWithSmallestDist == 0 || armWithSecondSmallestDist == 0)
                        {
                            leftMachineGun.Shoot(leftMachineGun.Muzzle.position, (aiming.GetTargetPos() - leftMachineGun.Muzzle.position).normalized);
                        }
                    }
                    if (rightMachineGun.CanShoot)
                    {
                        if (armWithSmallestDist == 1 || armWithSecondSmallestDist == 1)
                        {
                            rightMachineGun.Shoot(rightMachineGun.Muzzle.position, (aiming.GetTargetPos() - rightMachineGun.Muzzle.position).normalized);
                        }
                    }
                    if (leftMachineGun2.CanShoot)
                    {
                        if (armWithSmallestDist == 2 || armWithSecondSmallestDist == 2)
                        {
                            leftMachineGun2.Shoot(leftMachineGun2.Muzzle.position, (aiming.GetTargetPos() - leftMachineGun2.Muzzle.position).normalized);
                        }
                    }
                    if (rightMachineGun2.CanShoot)
                    {
                        if (armWithSmallestDist == 3 || armWithSecondSmallestDist == 3)
                        {
                            rightMachineGun2.Shoot(rightMachineGun2.Muzzle.position, (aiming.GetTargetPos() - rightMachineGun2.Muzzle.position).normalized);
                        }
                    }
                    if (leftMachineGun3.CanShoot)
                    {
                        if (armWithSmallestDist == 4 || armWithSecondSmallestDist == 4)
                        {
                            leftMachineGun3.Shoot(leftMachineGun3.Muzzle.position, (aiming.GetTargetPos() - leftMachineGun3.Muzzle.position).normalized);
                        }
                    }
                    if (rightMachineGun3.CanShoot)
                    {
                        if (armWithSmallestDist == 5 || armWithSecondSmallestDist == 5)
                        {
                            rightMachineGun3.Shoot(rightMachineGun3.Muzzle.position, (aiming.GetTargetPos() - rightMachineGun3.Muzzle.position).normalized);
                        }
                    }
                    if (CheckIfDied())
                    {
                        
                    }
                    else if (needToLoseArm)
                    {
                        SetState(SnakeBossState.LOSE_ARM);
                    }
                    else
                    {
                        // The machine-gun attack lasts 8 s before venting.
                        if(stateTime > 8f)
                        {
                            SetState(SnakeBossState.VENT);
                        }
                    }
                    break;
                case SnakeBossState.VENT:
                    // Hatches open after 2.32 s when venting follows the machine-gun attack and
                    // after 5 s otherwise. Opening ends at ventDelay + 8.17 and the vent leaves
                    // after a further 5.86 s: 2.32, 10.49 and 16.35 after the machine guns; 5,
                    // 13.17 and 19.03 otherwise.
                    float ventDelay = (lastSnakeBossState == SnakeBossState.MACHINEGUN_ATTACK ? 2.32f : 5f);

                    transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(originalForward), Core.dt * 1f);
                    if (stateTime > (ventDelay))
                    {
                        // If any of the six hatches is not open, all six are asked to open and the
                        // hatch sound plays at every arm. This repeats on each frame inside the
                        // window in which any hatch is still not open.
                        if (leftArm1Data.armExtension.State != EnemyExtension.ExtensionState.OPEN || rightArm1Data.armExtension.State != EnemyExtension.ExtensionState.OPEN || leftArm2Data.armExtension.State != EnemyExtension.ExtensionState.OPEN || rightArm2Data.armExtension.State != EnemyExtension.ExtensionState.OPEN || leftArm3Data.armExtension.State != EnemyExtension.ExtensionState.OPEN || rightArm3Data.armExtension.State != EnemyExtension.ExtensionState.OPEN)
                        {
                            if (stateTime < (ventDelay + 8.17f))
                            {

                                audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.HatchOpen, GetAudioSourceAtLocation(leftArm1Data.armRoot.position));
                                audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.HatchOpen, GetAudioSourceAtLocation(leftArm2Data.armRoot.position));
                                audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.HatchOpen, GetAudioSourceAtLocation(leftArm3Data.armRoot.position));
                                audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.HatchOpen, GetAudioSourceAtLocation(rightArm1Data.armRoot.position));
                                audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.HatchOpen, GetAudioSourceAtLocation(rightArm2Data.armRoot.position));
                                audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.HatchOpen, GetAudioSourceAtLocation(rightArm3Data.armRoot.position));

                                leftArm1Data.armExtension.OpenExtension();
                                leftArm2Data.armExtension.OpenExtension();
                                leftArm3Data.armExtension.OpenExtension();
                                rightArm1Data.armExtension.OpenExtension();
                                rightArm2Data.armExtension.OpenExtension();
                                rightArm3Data.armExtension.OpenExtension();
                            }
                            
                            SwitchAllArmsToLongGrinds();
                        }
                    }
                    // Once opening time is over, or a spot was just finished, the vent-end
                    // animation is requested. After a rail-rider attack it matches the height of
                    // the variant used. From then on it is requested again every frame until the
                    // state changes.
                    if (stateTime >= (ventDelay + 8.17f) || stopVenting)
                    {
                        if(lastSnakeBossState != SnakeBossState.RAILRIDER)
                        {
                            animations.PlayAnim(ventEndHash);
                        }
                        else
                        {
                            if (railRiderAttackToUse == 0)
                            {
                                animations.PlayAnim(railRidersLowVentEndHash);
                            }
                            if (railRiderAttackToUse == 1)
                            {
                                animations.PlayAnim(railRidersMidVentEndHash);
                            }
                            if (railRiderAttackToUse == 2)
                            {
                                animations.PlayAnim(railRidersHighVentEndHash);
                            }
                            if (railRiderAttackToUse == 4)
                            {
                                animations.PlayAnim(railRidersLowVentEndHash);
                            }
                            if (railRiderAttackToUse == 5)
                            {
                                animations.PlayAnim(railRidersMidVentEndHash);
                            }
                            if (railRiderAttackToUse == 6)
                            {
                                animations.PlayAnim(railRidersHighVentEndHash);
                            }
                        }
                    }
                    // Finishing a spot cuts the vent short by jumping the timer to 12.97. After
                    // machine guns that leaves 16.35 - 12.97 = 3.38 s before leaving the state;
                    // after a rail-rider attack it leaves 19.03 - 12.97 = 6.06 s.
                    if (stopVenting)
                    {
                        stateTime = 12.97f;
                        stopVenting = false;
                    }
                    // CheckIfDied is the left operand, so it runs every VENT frame and not only
                    // after the timeout. After the full vent the boss goes to LOSE_ARM if an arm
                    // is pending, or to IDLE once the player is off the boss.
                    if (!CheckIfDied() && stateTime > (ventDelay + 8.17f + 5.86f))
                    {
                        if (needToLoseArm)
                        {
                            SetState(SnakeBossState.LOSE_ARM);
                        }
                        else
                        {
                            if (!enemyGrindLines.PlayerActiveOnEnemy)
                            {
                                SetState(SnakeBossState.IDLE);
                            }
                        }
                    }
                    break;
                case SnakeBossState.TANKGUN_AIM:
                    transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(originalForward), Core.dt * 1f);

                    // One target is placed every 3.167 / MaxTargetVisuals seconds, and stateTime
                    // is zeroed after each. With 4 targets that is one every ~0.79 s, about 3.17 s
                    // in all.
                    if (stateTime > (3.167f / (float)enemyTargets.MaxTargetVisuals) && placedTargetInt < enemyTargets.MaxTargetVisuals)
                    {
                        // Targets walk away from the nearest point, forward through the array when
                        // angle is negative and backward otherwise, with a single wrap at the
                        // ends. With 8 points and first = 6, a negative angle gives 7, 0, 1; with
                        // first = 1 and a non-negative angle it gives 0, 7, 6. One wrap is enough
                        // only while MaxTargetVisuals stays below missileLocations.Length.
                        int targetMissileLocationInd = (angle < 0 ? firstMissileLocation + 1 + placedTargetInt : firstMissileLocation - 1 - placedTargetInt);
                        if (targetMissileLocationInd < 0)
                        {
                            targetMissileLocationInd = missileLocations.Length + targetMissileLocationInd;
                        }
                        else if (targetMissileLocationInd >= missileLocations.Length)
                        {
                            targetMissileLocationInd = targetMissileLocationInd - missileLocations.Length;
                        }
                        enemyTargets.TargetVisuals[placedTargetInt].SetPos(missileLocations[targetMissileLocationInd].position);
                        Vector3 dirFromTarget = tf.position - missileLocations[targetMissileLocationInd].position;
                        dirFromTarget.y = 0;
                        // Each target visual is turned to face back toward the boss, ignoring
                        // height. The mortar later fires along this facing.
                        enemyTargets.TargetVisuals[placedTargetInt].tf.rotation = Quaternion.LookRotation(dirFromTarget);

                        enemyTargets.TargetVisuals[placedTargetInt].SetOn();
                        audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.sniper_lockon, enemyTargets.TargetVisuals[placedTargetInt].gameObject.GetComponent<AudioSource>());
                        mortar.ClipSize += 1;
                        placedTargetInt += 1;
                        stateTime = 0;
                    }

                    if (CheckIfDied())
                    {

                    }
                    else if (needToLoseArm)
                    {
                        SetState(SnakeBossState.LOSE_ARM);
                    }
                    else if(placedTargetInt == enemyTargets.MaxTargetVisuals || placedTargetInt >= enemyTargets.TargetVisuals.Count-1)
                    {
                        if (!enemyGrindLines.PlayerActiveOnEnemy && stateTime > 3.16f)
                        {
                            SetState(SnakeBossState.TANKGUN_ATTACK);
                        }
                    }
                    break;

                case SnakeBossState.TANKGUN_ATTACK:
                    // The mortar holds fire for the first second of the attack and while
                    // reloading.
                    if(stateTime > 1.0f && !mortar.Reloading)
                    {
                        for (int i = 0; i < enemyTargets.MaxTargetVisuals; i++)
                        {
                            if (!enemyTargets.TargetVisuals[i].off)
                            {

                                // Up to 1 s before the next shot is due, the heading for the next
                                // active target is chosen, so the head turns during the wait. The
                                // previous heading becomes the blend start.
                                if(!setNextTargetDir && mortar.RemainingTimeBetweenShots <= 1)
                                {
                                    Vector3 flatTargetPos = enemyTargets.TargetVisuals[i].pos;
                                    flatTargetPos.y = 0;
                                    Vector3 flatBossPos = tf.position;
                                    flatBossPos.y = 0;
                                    Vector3 dirTo = Quaternion.LookRotation((flatTargetPos - flatBossPos).normalized).eulerAngles;
                                    dirTo.y = dirTo.y - 90;
                                    dirTo.y = Mathf.RoundToInt(dirTo.y / 90) * 90;
                                    if (dirTo.y < 0)
                                    {
                                        dirTo.y += 360;
                                    }
                                    lastHeadTargetDir = headTargetDir;
                                    headTargetDir = dirTo;
                                    setNextTargetDir = true;
                                    timeSet = Time.time;
                                }
                                // Each shot uses one target's position and facing, turns that
                                // target off and clears the pending heading so the loop can choose
                                // the next one.
                                if (mortar.CanShoot)
                                {
                                    mortar.Shoot(enemyTargets.TargetVisuals[i].pos, enemyTargets.TargetVisuals[i].tf.forward);
                                    enemyTargets.TargetVisuals[i].SetOff();
                                    animations.PlayAnim(mortarShootHash, true);

                                    setNextTargetDir = false;
                                }
                            }
                        }
                    }

                    // Mathf.Lerp clamps its factor, so the heading blend finishes one second after
                    // timeSet. Halfway from 90 to 270 gives 180, sent as 180/360 = 0.5. The
                    // parameter stays in [0,1) because headings are kept in [0,360).
                    float crossFadeTime = (Time.time - timeSet);
                    float lerp = Mathf.Lerp(lastHeadTargetDir.y, headTargetDir.y, crossFadeTime);

                    animations.SetFloatParameter(mortarAimDirHash, lerp / 360f);

                    // While reloading, the boss turns back toward the player and the stop-mortar
                    // animation is requested every frame.
                    if (mortar.Reloading)
                    {
                        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(positioningInfo.FlatDirToPlayer), Core.dt * 1f);
                        animations.PlayAnim(stopMortarHash);
                    }

                    if (CheckIfDied())
                    {
                        
                    }
                    else if (needToLoseArm)
                    {
                        // Targets still on are switched off before leaving for LOSE_ARM. ExitState
                        // does the same for any other exit from this state.
                        for (int i = 0; i < enemyTargets.MaxTargetVisuals; i++)
                        {
                            enemyTargets.TargetVisuals[i].SetOff();
                        }
                        SetState(SnakeBossState.LOSE_ARM);
                    }
                    else if(mortar.Reloading && mortar.TimeReloading >= 3.3f && !enemyGrindLines.PlayerActiveOnEnemy)
                    {
                        SetState(SnakeBossState.IDLE);
                    }
                    break;

                case SnakeBossState.LOSE_ARM:

                    // By operator precedence this reads (stateTime > 6 and player off the boss) or
                    // stateTime > 8. The 8 s limit lets the arm drop even while the player stays
                    // on the boss, in which case the player is bounced off first.
                    if(stateTime > 6f && !enemyGrindLines.PlayerActiveOnEnemy || stateTime > 8f)
                    {
                        if (needToLoseArm)
                        {
                            if (enemyGrindLines.PlayerActiveOnEnemy)
                            {
                                player.hitBounceAbility.FreeformBounce(HitBounceAbility.BounceType.SNAKEBOSS_BOUNCE);
                            }
                            // Resetting to 6 means that, measured from the drop, the chest check
                            // below needs 0.5 s and the return to IDLE 3.33 s. It also stops the
                            // drop from repeating, since needToLoseArm is cleared here.
                            stateTime = 6f;
                            needToLoseArm = false;
                            // Every arm is tested. LoseArm acts only on arms marked dead whose
                            // root is still active, so several arms finished during the wait drop
                            // together, and an arm already removed is skipped.
                            if (LoseArm(leftArm1Data))
                            {
                                animations.PlayAnim(loseArmRecoilLowLeftHash);
                                leftMachineGun.Equip(false);
                                launcherLeft1.Equip(false);
                            }
                            if (LoseArm(leftArm2Data))
                            {
                                animations.PlayAnim(loseArmRecoilMidLeftHash);
                                leftMachineGun2.Equip(false);
                                launcherLeft2.Equip(false);
                            }
                            if (LoseArm(leftArm3Data))
                            {
                                animations.PlayAnim(loseArmRecoilHighLeftHash);
                                leftMachineGun3.Equip(false);
                                launcherLeft3.Equip(false);
                            }
                            if (LoseArm(rightArm1Data))
                            {
                                animations.PlayAnim(loseArmRecoilLowRightHash);
                                rightMachineGun.Equip(false);
                                launcherRight1.Equip(false);
                            }
                            if (LoseArm(rightArm2Data))
                            {
                                animations.PlayAnim(loseArmRecoilMidRightHash);
                                rightMachineGun2.Equip(false);
                                launcherRight2.Equip(false);
                            }
                            if (LoseArm(rightArm3Data))
                            {
                                animations.PlayAnim(loseArmRecoilHighRightHash);
                                rightMachineGun3.Equip(false);
                                launcherRight3.Equip(false);
                            }
                            GameplayCamera.StartScreenShake(ScreenShakeType.HEAVY, 0.5f, false);
                        }
                        
                    }
                    if (CheckIfDied())
                    {
                        
                    }
                    else
                    {
                        // With all six arms gone and the chest not yet open, the custom music
                        // starts and the chest opens 0.5 s after the last drop. Forcing
                        // pastChestState to CLOSED guarantees the OPEN case sees a change and
                        // plays the open animation and sequence even if the chest was peeking.
                        if((!rightArm1Data.armAlive && !rightArm2Data.armAlive && !rightArm3Data.armAlive && !leftArm1Data.armAlive && !leftArm2Data.armAlive && !leftArm3Data.armAlive) && chestState != ChestState.OPEN && stateTime > 6.5f)
                        {
                            Core.Instance.AudioManager.StartCustomTrack(customMusicTrack, ref customMusicTrackInstance);
                            
                            pastChestState = ChestState.CLOSED;
                            chestState = ChestState.OPEN;
                        }

                        // IDLE resumes 3.33 s after the drop, unless another arm was finished in
                        // the meantime.
                        if (stateTime > (6f + 3.33f) && !needToLoseArm)
                        {
                            SetState(SnakeBossState.IDLE);
                        }
                    }
                    break;
                case SnakeBossState.DIE:
                    // Five seconds after dying the boss becomes unactive.
                    if (stateTime > 5f)
                    {
                        SetBasicState(BasicEnemyState.UNACTIVE);
                    }
                    break;
            }
        }

        /// <summary>
        /// Detaches one dead arm as falling debris and returns true, or returns false and does
        /// nothing when the arm is alive or its root is already inactive. Deactivating the root at
        /// the end is what makes a second call for the same arm return false.
        /// </summary>
        private bool LoseArm(Arm  armData)
        {
            if(!armData.armAlive && armData.armRoot.gameObject.activeSelf)
            {
                GameObject armBits = new GameObject();
                armBits.transform.position = armData.armRoot.position;
                armBits.transform.rotation = armData.armRoot.rotation;

                // Each mesh under the arm is copied on its own, with the copy's children destroyed
                // so nested meshes are not copied twice. The copies are placed at their source
                // pose with unit scale under one debris root.
                MeshRenderer[] meshBits = armData.armRoot.gameObject.GetComponentsInChildren<MeshRenderer>();

                for(int i = 0; i < meshBits.Length; i++)
                {
                    GameObject meshCopy = Instantiate(meshBits[i].gameObject);
                    Transform[] allChildren = meshCopy.transform.GetAllChildren();
                    if(allChildren.Length > 0)
                    {
                        for (int j = allChildren.Length - 1; j > -1; j--)
                        {
                            Destroy(allChildren[j].gameObject);
                        }
                    }
                    
                    meshCopy.transform.position = meshBits[i].transform.position;
                    meshCopy.transform.rotation = meshBits[i].transform.rotation;
                    meshCopy.transform.localScale = Vector3.one;
                    meshCopy.transform.parent = armBits.transform;
                    meshCopy.layer = 21;
                }
                
                GameObject hand = Instantiate(armData.handStandIn, armData.handStandIn.transform.position, armData.handStandIn.transform.rotation, armBits.transform);
                hand.SetActive(true);
                armData.hand.enabled = false;

                // The debris gets a component named DestroyWhenOutOfView and a gravity rigidbody,
                // then is pushed at 6 units per second along the spot's forward.
                armBits.AddComponent<DestroyWhenOutOfView>();
                Rigidbody rb = armBits.AddComponent<Rigidbody>();
                rb.isKinematic = false;
                rb.useGravity = true;
                rb.GetComponent<Rigidbody>().AddForce(armData.armExtension.GSpot.transform.forward * 6f, ForceMode.VelocityChange);

                armData.DeactivateAllGrindLines();

                // The arm is hidden by zeroing its scale and deactivating its root. The explosion
                // sound still uses the root's position, which scaling does not change.
                armData.armRoot.localScale = Vector3.zero;
                armData.armRoot.gameObject.SetActive(false);
                armData.armExplosion.Play();
                audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.MachineryExplosion, GetAudioSourceAtLocation(armData.armRoot.position));
                // Each lost arm costs one HP.
                HP -= 1;

                return true;
            }

            return false;
        }

        protected override void LateUpdateActive()
        {
            base.LateUpdateActive();
            // Look-at weight rises only while the chest is peeking or open and the player is more
            // than 5 units away horizontally (squared distance 25). Otherwise it falls back toward
            // zero at the same rate of Core.dt per frame.
            Vector3 playerDist = player.tf.position - upperSpineBone.position;
            Vector3 flatPlayerDist = new Vector3(playerDist.x, 0, playerDist.z);
            float dist = flatPlayerDist.sqrMagnitude;

            if((chestState == ChestState.PEAKING || chestState == ChestState.OPEN) && overallLookAtWeight < 1 && dist > 25)
            {
                overallLookAtWeight += Core.dt;
            }
            else
            {
                if(overallLookAtWeight > 0)
                {
                    overallLookAtWeight -= Core.dt;
                }
            }
            
            if(overallLookAtWeight > 0)
            {
                // The spine's animated pose is kept as an offset from the boss's facing, the spine
                // is turned toward the player, and the offset is reapplied in local space. The
                // turn is weighted by height closeness: level with the spine gives 1, 4 units
                // apart gives 0.6, 10 or more gives 0, and the result is multiplied by the look-at
                // weight.
                Quaternion bossRot = Quaternion.LookRotation(tf.forward, Vector3.up);
                Quaternion rotDif = Quaternion.Inverse(bossRot) * upperSpineBone.rotation;

                Vector3 euDif = rotDif.eulerAngles;

                Quaternion playerRot = Quaternion.LookRotation((player.tf.position - (upperSpineBone.position)).normalized, Vector3.up);

                float yDistTo = 1 - Mathf.Clamp01(Mathf.Abs(player.tf.position.y - upperSpineBone.position.y) / 10f);

                Quaternion finalRot = Quaternion.Lerp(bossRot, playerRot, yDistTo * overallLookAtWeight);

                upperSpineBone.rotation = finalRot;
                upperSpineBone.Rotate(euDif);
            }

            // Shoulder aiming runs only during the machine-gun attack and while the player is off
            // the boss. It overrides the animated shoulder pose after the Animator has run.
            if (snakeBossState == SnakeBossState.MACHINEGUN_ATTACK && !enemyGrindLines.PlayerActiveOnEnemy)
            {
                Quaternion normalRot = Quaternion.identity;
                Quaternion invertedRot = Quaternion.identity;

                // right upper arm
                normalRot = shRBone01.rotation;
                // Each shoulder uses the same steps. The muzzle's offset sideways from its own
                // forward is removed from the aim direction so the muzzle line, not the shoulder,
                // points at the target. The shoulder's pose relative to the muzzle frame is
                // reapplied after the look rotation. The result is blended back toward the
                // animated pose by 1 - aimBlend, so a chosen arm reaches full aim in 0.5 s.
                invertedRot = Quaternion.LookRotation(rightMachineGun.Muzzle.forward, Vector3.up);
                Vector3 aimOffset = Vector3.ProjectOnPlane(rightMachineGun.Muzzle.position - shRBone01.position, invertedRot * Vector3.forward);
                Quaternion rotDif = Quaternion.Inverse(invertedRot) * shRBone01.rotation;
                Vector3 euDif = rotDif.eulerAngles;
                invertedRot = Quaternion.LookRotation((aiming.GetTargetPos() - shRBone01.position - aimOffset).normalized, Vector3.up);
                shRBone01.rotation = invertedRot;
                shRBone01.Rotate(euDif);

                aimBlend2 = Mathf.Clamp01(aimBlend2 + (armWithSmallestDist == 1 || armWithSecondSmallestDist == 1 ? Core.dt * 2f : -Core.dt * 2f));

                shRBone01.rotation = Quaternion.Lerp(shRBone01.rotation, normalRot, 1f - aimBlend2);

                //left upper arm
                normalRot = shLBone01.rotation;
                invertedRot = Quaternion.LookRotation(leftMachineGun.Muzzle.forward, Vector3.up);
                aimOffset = Vector3.ProjectOnPlane(leftMachineGun.Muzzle.position - shLBone01.position, invertedRot * Vector3.forward);
                rotDif = Quaternion.Inverse(invertedRot) * shLBone01.rotation;
                euDif = rotDif.eulerAngles;
                invertedRot = Quaternion.LookRotation((aiming.GetTargetPos() - shLBone01.position - aimOffset).normalized, Vector3.up);
                shLBone01.rotation = invertedRot;
                shLBone01.Rotate(euDif);

                aimBlend1 = Mathf.Clamp01(aimBlend1 + (armWithSmallestDist == 0 || armWithSecondSmallestDist == 0 ? Core.dt * 2f : -Core.dt * 2f));

                shLBone01.rotation = Quaternion.Lerp(shLBone01.rotation, normalRot, 1f - aimBlend1);

                // left upper arm 2
                normalRot = shLBone02.rotation;
                invertedRot = Quaternion.LookRotation(leftMachineGun2.Muzzle.forward, Vector3.up);
                aimOffset = Vector3.ProjectOnPlane(leftMachineGun2.Muzzle.position - shLBone02.position, invertedRot * Vector3.forward);
                rotDif = Quaternion.Inverse(invertedRot) * shLBone02.rotation;
                euDif = rotDif.eulerAngles;
                invertedRot = Quaternion.LookRotation((aiming.GetTargetPos() - shLBone02.position - aimOffset).normalized, Vector3.up);
                shLBone02.rotation = invertedRot;
                shLBone02.Rotate(euDif);

                aimBlend3 = Mathf.Clamp01(aimBlend3 + (armWithSmallestDist == 2 || armWithSecondSmallestDist == 2 ? Core.dt * 2f : -Core.dt * 2f));

                shLBone02.rotation = Quaternion.Lerp(shLBone02.rotation, normalRot, 1f - aimBlend3);

                // right upper arm 2
                normalRot = shRBone02.rotation;
                invertedRot = Quaternion.LookRotation(rightMachineGun2.Muzzle.forward, Vector3.up);
                aimOffset = Vector3.ProjectOnPlane(rightMachineGun2.Muzzle.position - shRBone02.position, invertedRot * Vector3.forward);
                rotDif = Quaternion.Inverse(invertedRot) * shRBone02.rotation;
                euDif = rotDif.eulerAngles;
                invertedRot = Quaternion.LookRotation((aiming.GetTargetPos() - shRBone02.position - aimOffset).normalized, Vector3.up);
                shRBone02.rotation = invertedRot;
                shRBone02.Rotate(euDif);

                aimBlend4 = Mathf.Clamp01(aimBlend4 + (armWithSmallestDist == 3 || armWithSecondSmallestDist == 3 ? Core.dt * 2f : -Core.dt * 2f));

                shRBone02.rotation = Quaternion.Lerp(shRBone02.rotation, normalRot, 1f - aimBlend4);

                // left upper arm 3
                normalRot = shLBone03.rotation;
                invertedRot = Quaternion.LookRotation(leftMachineGun3.Muzzle.forward, Vector3.up);
                aimOffset = Vector3.ProjectOnPlane(leftMachineGun3.Muzzle.position - shLBone03.position, invertedRot * Vector3.forward);
                rotDif = Quaternion.Inverse(invertedRot) * shLBone03.rotation;
                euDif = rotDif.eulerAngles;
                invertedRot = Quaternion.LookRotation((aiming.GetTargetPos() - shLBone03.position - aimOffset).normalized, Vector3.up);
                shLBone03.rotation = invertedRot;
                shLBone03.Rotate(euDif);

                aimBlend5 = Mathf.Clamp01(aimBlend5 + (armWithSmallestDist == 4 || armWithSecondSmallestDist == 4 ? Core.dt * 2f : -Core.dt * 2f));

                shLBone03.rotation = Quaternion.Lerp(shLBone03.rotation, normalRot, 1f - aimBlend5);

                // right upper arm 3
                normalRot = shRBone03.rotation;
                invertedRot = Quaternion.LookRotation(rightMachineGun3.Muzzle.forward, Vector3.up);
                aimOffset = Vector3.ProjectOnPlane(rightMachineGun3.Muzzle.position - shRBone03.position, invertedRot * Vector3.forward);
                rotDif = Quaternion.Inverse(invertedRot) * shRBone03.rotation;
                euDif = rotDif.eulerAngles;
                invertedRot = Quaternion.LookRotation((aiming.GetTargetPos() - shRBone03.position - aimOffset).normalized, Vector3.up);
                shRBone03.rotation = invertedRot;
                shRBone03.Rotate(euDif);

                aimBlend6 = Mathf.Clamp01(aimBlend6 + (armWithSmallestDist == 5 || armWithSecondSmallestDist == 5 ? Core.dt * 2f : -Core.dt * 2f));

                shRBone03.rotation = Quaternion.Lerp(shRBone03.rotation, normalRot, 1f - aimBlend6);


            }
        }

        void ExitState(SnakeBossState targetState)
        {
            // Cleanup for the outgoing state. RAILRIDER and the machine-gun attack restore grind
            // lines, and RAILRIDER also stops every cable effect. VENT closes each hatch that is
            // still open unless its spot is finished, so finished arms stay open for LoseArm.
            // TANKGUN_ATTACK switches off any targets that were not fired at.
            switch (snakeBossState)
            {
                case SnakeBossState.RAILRIDER:
                    SwitchAllArmsToLongGrinds();

                    for (int i = 0; i < lowCableEffects.Length; i++)
                    {
                        lowCableEffects[i].Stop();
                    }
                    for (int i = 0; i < midCableEffects.Length; i++)
                    {
                        midCableEffects[i].Stop();
                    }
                    for (int i = 0; i < highCableEffects.Length; i++)
                    {
                        highCableEffects[i].Stop();
                    }
                    break;
                case SnakeBossState.MACHINEGUN_ATTACK:
                    SwitchAllArmsToLongGrinds();
                    break;
                case SnakeBossState.VENT:
                    if (leftArm1Data.armExtension.GSpot.state != GraffitiState.FINISHED && leftArm1Data.armExtension.State == EnemyExtension.ExtensionState.OPEN)
                    {
                        leftArm1Data.armExtension.CloseExtension();
                    }
                    if (leftArm2Data.armExtension.GSpot.state != GraffitiState.FINISHED && leftArm2Data.armExtension.State == EnemyExtension.ExtensionState.OPEN)
                    {
                        leftArm2Data.armExtension.CloseExtension();
                    }
                    if (leftArm3Data.armExtension.GSpot.state != GraffitiState.FINISHED && leftArm3Data.armExtension.State == EnemyExtension.ExtensionState.OPEN)
                    {
                        leftArm3Data.armExtension.CloseExtension();
                    }
                    if (rightArm1Data.armExtension.GSpot.state != GraffitiState.FINISHED && rightArm1Data.armExtension.State == EnemyExtension.ExtensionState.OPEN)
                    {
                        rightArm1Data.armExtension.CloseExtension();
                    }
                    if (rightArm2Data.armExtension.GSpot.state != GraffitiState.FINISHED && rightArm2Data.armExtension.State == EnemyExtension.ExtensionState.OPEN)
                    {
                        rightArm2Data.armExtension.CloseExtension();
                    }
                    if (rightArm3Data.armExtension.GSpot.state != GraffitiState.FINISHED && rightArm3Data.armExtension.State == EnemyExtension.ExtensionState.OPEN)
                    {
                        rightArm3Data.armExtension.CloseExtension();
                    }

                    SwitchAllArmsToLongGrinds();
                    break;
                case SnakeBossState.TANKGUN_ATTACK:
                    for (int i = 0; i < enemyTargets.MaxTargetVisuals; i++)
                    {
                        if (!enemyTargets.TargetVisuals[i].off)
                        {
                            enemyTargets.TargetVisuals[i].SetOff();
                        }
                    }
                    break;
            }
        }

        protected override void EnteringUnactiveState()
        {
            // The state field is set directly, so no ExitState cleanup or IDLE entry animation
            // runs here. The teleporters go back to the low one being active.
            base.EnteringUnactiveState();

            snakeBossState = SnakeBossState.IDLE;
            teleporterHigh.SetActive(false);
            teleporterLow.SetActive(true);
        }

        /// <summary>
        /// Graffiti-spot results from all six arms. PROGRESS stops that arm's vent steam and loop.
        /// CANCEL restarts it if the hatch is still open. FINISHED marks the arm dead and flags it
        /// for LOSE_ARM. PROGRESS and CANCEL also block combat for 5 s.
        /// </summary>
        void OnGSpotStateChanged(GraffitiSpotFinisher gSpot, GraffitiState result)
        {
            if (result == GraffitiState.PROGRESS)
            {
                WorldHandler.instance.AddCombatBlocker(5f);
                if(rightArm1Data.armExtension.GSpot == gSpot)
                {
                    if (rightArm1Data.StopSteam())
                    {
                        audioManager.StopLoopingSfx(curVentAudioSourceRightArm1);
                    }
                }
                if (rightArm2Data.armExtension.GSpot == gSpot)
                {
                    if (rightArm2Data.StopSteam())
                    {
                        audioManager.StopLoopingSfx(curVentAudioSourceRightArm2);
                    }
                }
                if (rightArm3Data.armExtension.GSpot == gSpot)
                {
                    if (rightArm3Data.StopSteam())
                    {
                        audioManager.StopLoopingSfx(curVentAudioSourceRightArm3);
                    }
                }
                if (leftArm1Data.armExtension.GSpot == gSpot)
                {
                    if (leftArm1Data.StopSteam())
                    {
                        audioManager.StopLoopingSfx(curVentAudioSourceLeftArm1);
                    }
                }
                if (leftArm2Data.armExtension.GSpot == gSpot)
                {
                    if (leftArm2Data.StopSteam())
                    {
                        audioManager.StopLoopingSfx(curVentAudioSourceLeftArm2);
                    }
                }
                if (leftArm3Data.armExtension.GSpot == gSpot)
                {
                    if (leftArm3Data.StopSteam())
                    {
                        audioManager.StopLoopingSfx(curVentAudioSourceLeftArm3);
                    }
                }
            }

            if (result == GraffitiState.CANCEL)
            {
                WorldHandler.instance.AddCombatBlocker(5f);
                if (rightArm1Data.armExtension.GSpot == gSpot && rightArm1Data.armExtension.State == EnemyExtension.ExtensionState.OPEN)
                {
                    if (rightArm1Data.PlaySteam())
                    {
                        curVentAudioSourceRightArm1 = GetAudioSourceAtLocation(rightArm1Data.armRoot.position);
                        // A resumed vent uses the tankwalkerVent clip, while UpdateActive starts
                        // vents with VentLoop.
                        audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.tankwalkerVent, curVentAudioSourceRightArm1);
                    }
                }
                if (rightArm2Data.armExtension.GSpot == gSpot && rightArm2Data.armExtension.State == EnemyExtension.ExtensionState.OPEN)
                {
                    if (rightArm2Data.PlaySteam())
                    {
                        curVentAudioSourceRightArm2 = GetAudioSourceAtLocation(rightArm2Data.armRoot.position);
                        audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.tankwalkerVent, curVentAudioSourceRightArm2);
                    }
                }
                if (rightArm3Data.armExtension.GSpot == gSpot && rightArm3Data.armExtension.State == EnemyExtension.ExtensionState.OPEN)
                {
                    if (rightArm3Data.PlaySteam())
                    {
                        curVentAudioSourceRightArm3 = GetAudioSourceAtLocation(rightArm3Data.armRoot.position);
                        audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.tankwalkerVent, curVentAudioSourceRightArm3);
                    }
                }
                if (leftArm1Data.armExtension.GSpot == gSpot && leftArm1Data.armExtension.State == EnemyExtension.ExtensionState.OPEN)
                {
                    if (leftArm1Data.PlaySteam())
                    {
                        curVentAudioSourceLeftArm1 = GetAudioSourceAtLocation(leftArm1Data.armRoot.position);
                        audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.tankwalkerVent, curVentAudioSourceLeftArm1);
                    }
                }
                if (leftArm2Data.armExtension.GSpot == gSpot && leftArm2Data.armExtension.State == EnemyExtension.ExtensionState.OPEN)
                {
                    if (leftArm2Data.PlaySteam())
                    {
                        curVentAudioSourceLeftArm2 = GetAudioSourceAtLocation(leftArm2Data.armRoot.position);
                        audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.tankwalkerVent, curVentAudioSourceLeftArm2);
                    }
                }
                if (leftArm3Data.armExtension.GSpot == gSpot && leftArm3Data.armExtension.State == EnemyExtension.ExtensionState.OPEN)
                {
                    if (leftArm3Data.PlaySteam())
                    {
                        curVentAudioSourceLeftArm3 = GetAudioSourceAtLocation(leftArm3Data.armRoot.position);
                        audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.tankwalkerVent, curVentAudioSourceLeftArm3);
                    }
                }
            }

            if (result == GraffitiState.FINISHED)
            {
                // On a finished spot the player is snapped to the spot's standing position, facing
                // down the spot's up axis reversed, and bounced off. stopVenting then cuts any
                // current vent short.
                player.SetPosAndRotHard(gSpot.GetGraffitiSpotPlayerPos(), Quaternion.LookRotation(-gSpot.transform.up.normalized));
                player.hitBounceAbility.FreeformBounce(HitBounceAbility.BounceType.SNAKEBOSS_BOUNCE);

                stopVenting = true;

                // The arm is matched by reference to the sender. It is marked dead and overheats,
                // but is only removed later, when LOSE_ARM calls LoseArm.
                if (gSpot == leftArm1Data.armExtension.GSpot)
                {
                    leftArm1Data.armAlive = false;
                    leftArm1Data.PlayOverheat();
                    needToLoseArm = true;
                }
                if (gSpot == leftArm2Data.armExtension.GSpot)
                {
                    leftArm2Data.armAlive = false;
                    leftArm2Data.PlayOverheat();
                    needToLoseArm = true;
                }
                if (gSpot == leftArm3Data.armExtension.GSpot)
                {
                    leftArm3Data.armAlive = false;
                    leftArm3Data.PlayOverheat();
                    needToLoseArm = true;
                }
                if (gSpot == rightArm1Data.armExtension.GSpot)
                {
                    rightArm1Data.armAlive = false;
                    rightArm1Data.PlayOverheat();
                    needToLoseArm = true;
                }
                if (gSpot == rightArm2Data.armExtension.GSpot)
                {
                    rightArm2Data.armAlive = false;
                    rightArm2Data.PlayOverheat();
                    needToLoseArm = true;
                }
                if (gSpot == rightArm3Data.armExtension.GSpot)
                {
                    rightArm3Data.armAlive = false;
                    rightArm3Data.PlayOverheat();
                    needToLoseArm = true;
                }
            }

        }

        bool CheckIfDied()
        {
            // Any state that calls this switches to DIE as soon as HP is zero or below. The DIE
            // branch of UpdateState never calls it, so DIE is entered only once.
            bool diing = HP <= 0;
            if (diing)
            {
                SetState(SnakeBossState.DIE);
            }

            return diing;
        }

        public override bool IsDead()
        {
            // The boss reports dead only one second into a state with HP at or below zero, which
            // is normally one second after entering DIE, since SetState zeroes stateTime.
            return HP <= 0 && stateTime > 1f;
        }

        void DeactivateAllArmGrinds()
        {
            // Turns off the grind lines of every arm. The entry of each attack state calls this,
            // so the player cannot grind the arms during those states.
            leftArm1Data.DeactivateAllGrindLines();
            leftArm2Data.DeactivateAllGrindLines();
            leftArm3Data.DeactivateAllGrindLines();
            rightArm1Data.DeactivateAllGrindLines();
            rightArm2Data.DeactivateAllGrindLines();
            rightArm3Data.DeactivateAllGrindLines();
        }

        void SwitchAllArmsToLongGrinds()
        {
            // Switches every arm to its long grind lines. Called when attacks end, when venting,
            // and every frame after a rail-rider attack's first 5 s.
            leftArm1Data.SwitchToLongGrindLines();
            leftArm2Data.SwitchToLongGrindLines();
            leftArm3Data.SwitchToLongGrindLines();
            rightArm1Data.SwitchToLongGrindLines();
            rightArm2Data.SwitchToLongGrindLines();
            rightArm3Data.SwitchToLongGrindLines();
        }

        AudioSource GetAudioSourceAtLocation(Vector3 position)
        {
            // The cursor advances before use, so with four sources successive calls return 1, 2,
            // 3, 0, 1. With one source it always returns index 0. The chosen source is moved to
            // the requested position, which also moves any sound still playing on it.
            curAudioSourceIndex++;
            if (curAudioSourceIndex >= audioSources.Length)
            {
                curAudioSourceIndex = 0;
            }

            AudioSource curSource = audioSources[curAudioSourceIndex];
            curSource.transform.position = position;
            return curSource;
        }

        public AudioSource GetAudioSourceForAnimationEvents()
        {
            // Animation-event sounds play at the boss's horizontal position but at the player's
            // height.
            Vector3 animEventPos = tf.position;
            animEventPos.y = player.tf.position.y;
            return GetAudioSourceAtLocation(animEventPos);
        }
    }
}
