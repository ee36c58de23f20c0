/*
 * Turns crimes into a crime count, maps that count onto a fractional star level, and uses the
 * level to keep police enemy numbers up around the player. Awake publishes the instance. Init
 * gathers references, sorts the scene's spawners by the enemy types they can spawn, and hooks
 * ManageHeat to Core.OnUpdate. Crimes go through CrimePerpetrated to ProcessCrime, which adds
 * weighted points, caps the gain at the next star threshold, saves the count to the save slot and
 * recomputes starProgress. Each frame ManageHeat reads per-type caps from AnimationCurves at that
 * level, replaces flagged enemies and spawns more until each cap, lowered by recent deaths, is
 * reached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AI;

namespace Reptile
{

    public class WantedManager : MonoBehaviour
    {

        // properties
        public int WantedStars { get { return Mathf.FloorToInt(this.starProgress); } }
        /// <summary>
        /// The fractional level is the x value fed to every AnimationCurve below, so caps can
        /// change within a star and not only at whole stars.
        /// </summary>
        public float WantedStarProgress { get { return this.starProgress; } }
        public bool Wanted { get { return this.wanted; } }

        // delegates
        public delegate void OnWantedHandler(bool wanted);

        // events
        public static event WantedManager.OnWantedHandler OnWanted;

        /// <summary>
        /// ProcessCrime gives each value its own weight; ASSAULT_OFFICER and PEDESTRIAN_JOSTLE
        /// reach its default case and add no points.
        /// </summary>
        public enum Crime
        {
            VANDALISM_SMALL,
            VANDALISM_MEDIUM,
            VANDALISM_LARGE,
            VANDALISM_XLARGE,
            RESTRICTED_AREA,
            ASSAULT_OFFICER,
            OFFICER_DOWN,
            PEDESTRIAN_JOSTLE,
            DEBUG
        };

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it points at the most recently woken manager.
        /// </summary>
        public static WantedManager instance;
        /// <summary>
        /// Evaluated at starProgress and rounded by GetMaxAttacksForWantedLevel and
        /// GetMaxThreatForWantedLevel.
        /// </summary>
        [SerializeField] private AnimationCurve maxAttackersAtStars = null;
        [SerializeField] private AnimationCurve maxThreatAtStars = null;
        /// <summary>
        /// Per-type population caps: ManageHeat rounds each curve at starProgress, so a curve value
        /// of 2.6 allows 3 of that type before deaths are subtracted.
        /// </summary>
        [SerializeField] private AnimationCurve maxCopAtStars = null;
        [SerializeField] private AnimationCurve maxShieldCopAtStars = null;
        [SerializeField] private AnimationCurve maxTurretAtStars = null;
        [SerializeField] private AnimationCurve maxSniperAtStars = null;
        [SerializeField] private AnimationCurve maxCopterAtStars = null;
        [SerializeField] private AnimationCurve maxTankwalkerAtStars = null;

        /// <summary>
        /// Index is a star level and the value the crimeCount needed to reach it; values rise with
        /// the index. A count of 40 sits between 35 (star 2) and 60 (star 3), so
        /// GetStarProgressForCrimeCount gives 2 + 5/25 = 2.2.
        /// </summary>
        private int[] crimeCountToStars = new int[8] {
            10, 11, 35, 60, 126, 198, 250, 300,
        };

        /// <summary>
        /// Indexed by the save slot's rounded maxWantedStars, not by the current stars, so
        /// maxWantedStars must stay within 0 to 7.
        /// </summary>
        private float[] crimeMultipliersAtStars = new float[8] {
            1, 1, 1, 1, 2, 2, 1, 1,
        };

        /// <summary>
        /// -1 marks a level below the first threshold; StopPlayerWantedStatus resets it to 0
        /// instead.
        /// </summary>
        private float starProgress = -1;
        /// <summary>
        /// Raised by StopPlayerWantedStatus when told to count a lost chase: Lerp(1, 2, n/2) gives
        /// 1.5 after the first and 2 from the second on, since Lerp clamps its t to 1.
        /// </summary>
        private float crimeMultiplierLosePolice = 1;

        private bool wanted = false;
        private int prevEnemiesAbleToSeePlayer = 0;
        /// <summary>
        /// Live enemies per type, zeroed and recounted from subscribedEnemies every ManageHeat,
        /// then raised as the fill phase spawns.
        /// </summary>
        private int copCount = 0;
        private int turretCount = 0;
        private int shieldCopCount = 0;
        private int sniperCount = 0;
        private int copterCount = 0;
        private int tankwalkerCount = 0;
        /// <summary>
        /// Recent deaths per type, subtracted from each cap so kills thin the response for a while;
        /// CopDied raises them and the timer in ManageHeat lowers them.
        /// </summary>
        private int deadCops = 0;
        private int deadTurrets = 0;
        private int deadShieldCops = 0;
        private int deadSnipers = 0;
        private int deadCopters = 0;
        private int deadTankwalkers = 0;
        /// <summary>
        /// Seconds left until the next dead-count decrement, and the length of the next wait;
        /// CopDied adds 5 to both, capped at 20.
        /// </summary>
        private float deathReductionTimer = 0f;
        private float deathReductionDuration = 0f;
        private PoliceCutscenes cutscenes;

        private Core coreInstance = null;
        private WorldHandler worldhandlerInstance = null;
        private Player player = null;
        private APlatform platform;

        /// <summary>
        /// Mirrors saveSlotData.crimeCount: SaveProgress writes it out and UpdateStageProgress
        /// reads it back every frame.
        /// </summary>
        private int crimeCount;
        private int crimeCountToActivateSurveillance;
        /// <summary>
        /// While true, CrimePerpetrated and AddDebugeCrime return at once; it follows the stage's
        /// policeAllowed flag through UpdateStageProgress.
        /// </summary>
        private bool wantedBlocked;
        private int lostPoliceCount;

        private SaveSlotData saveSlotData;
        private StageProgress stageProgress;

        /// <summary>
        /// Every spawner able to spawn the type, filled once in Init; GetNearestPoliceTube re-sorts
        /// copSpawners in place, which changes the order later availability checks see.
        /// </summary>
        private List<BasicEnemySpawner> copSpawners = new List<BasicEnemySpawner>();
        private List<BasicEnemySpawner> turretSpawners = new List<BasicEnemySpawner>();
        private List<BasicEnemySpawner> shieldCopSpawners = new List<BasicEnemySpawner>();
        private List<BasicEnemySpawner> sniperSpawners = new List<BasicEnemySpawner>();
        private List<BasicEnemySpawner> copterSpawners = new List<BasicEnemySpawner>();
        private List<BasicEnemySpawner> tankwalkerSpawners = new List<BasicEnemySpawner>();
        /// <summary>
        /// Spawners that may spawn this frame, cleared at the start of ManageHeat and refilled by
        /// SetSpawnerAvailability only for types that need them.
        /// </summary>
        private List<BasicEnemySpawner> copSpawnersAvailable = new List<BasicEnemySpawner>();
        private List<BasicEnemySpawner> turretSpawnersAvailable = new List<BasicEnemySpawner>();
        private List<BasicEnemySpawner> shieldCopSpawnersAvailable = new List<BasicEnemySpawner>();
        private List<BasicEnemySpawner> sniperSpawnersAvailable = new List<BasicEnemySpawner>();
        private List<BasicEnemySpawner> copterSpawnersAvailable = new List<BasicEnemySpawner>();
        private List<BasicEnemySpawner> tankwalkerSpawnersAvailable = new List<BasicEnemySpawner>();

        private BasicEnemySpawner[] spawners;
        /// <summary>
        /// Rounded curve caps cached at the start of each ManageHeat; CopDied also clamps the dead
        /// counts to them.
        /// </summary>
        private int maxShieldCops;
        private int maxCops;
        private int maxTurrets;
        private int maxSnipers;
        private int maxCopters;
        private int maxTankwalkers;
        /// <summary>
        /// Scratch reference to one of the full lists above; SetSpawnerAvailability reassigns it
        /// and never adds to it.
        /// </summary>
        private List<BasicEnemySpawner> spawnerGroup = new List<BasicEnemySpawner>();
        /// <summary>
        /// Set once a type's available list is built this frame, so later requests in the same
        /// frame reuse the list and its removals.
        /// </summary>
        private bool copSpawnersAvailabilitySet = false;
        private bool turretSpawnersAvailabilitySet = false;
        private bool shieldCopSpawnersAvailabilitySet = false;
        private bool sniperSpawnersAvailabilitySet = false;
        private bool copterSpawnersAvailabilitySet = false;
        private bool tankwalkerSpawnersAvailabilitySet = false;
        Crime lastCrime;

        //
        // UNITY METHODS
        //

        public void Awake()
        {
            // Only publishes the instance; Init does the setup that needs Core, WorldHandler and
            // the current player.
            WantedManager.instance = this;
        }

        /// <summary>
        /// Must run after Core.Instance, WorldHandler.instance and the current player exist, since
        /// all three are used unguarded here and later.
        /// </summary>
        public void Init()
        {

			// get references
			this.coreInstance = Core.Instance;
            this.worldhandlerInstance = WorldHandler.instance;
            this.player = this.worldhandlerInstance.GetCurrentPlayer();
			this.platform = this.coreInstance.Platform;

            // Runs before the first ManageHeat, so a wanted state saved in the slot is restored,
            // with its UI, before any spawning.
            UpdateStageProgress();

            // Paired with the removal in OnDestroy; without it Core would keep calling ManageHeat
            // on a destroyed manager.
            Core.OnUpdate += ManageHeat;

            // With the table above this is 10 - 1 = 9.
            crimeCountToActivateSurveillance = crimeCountToStars[0] - 1;

            this.coreInstance.SaveManager.SaveCurrentSaveSlot();

            // collect spawners, ordered by type
            this.spawners = UnityEngine.Object.FindObjectsOfType<BasicEnemySpawner>();
            cutscenes = FindObjectOfType<PoliceCutscenes>();
            for (int spawner = 0; spawner < this.spawners.Length; spawner++)
            {
                // A spawner listing several types lands in several lists, and a type listed twice
                // adds it twice to the same list.
                for (int spawnableType = 0; spawnableType < this.spawners[spawner].SpawnableEnemyTypes.Length; spawnableType++)
                {
                    EnemyType enemyType = this.spawners[spawner].SpawnableEnemyTypes[spawnableType];
                    switch (enemyType)
                    {
                        case EnemyType.BASICCOP:
                            copSpawners.Add(this.spawners[spawner]);
                            break;
                        case EnemyType.TURRET:
                            turretSpawners.Add(this.spawners[spawner]);
                            break;
                        case EnemyType.SHIELDCOP:
                            shieldCopSpawners.Add(this.spawners[spawner]);
                            break;
                        case EnemyType.SNIPERCOP:
                            sniperSpawners.Add(this.spawners[spawner]);
                            break;
                        case EnemyType.COPTER:
                            copterSpawners.Add(this.spawners[spawner]);
                            break;
                        case EnemyType.TANKWALKER:
                            tankwalkerSpawners.Add(this.spawners[spawner]);
                            break;
                        // Other enemy types are ignored, so their spawners stay out of every list.
                        default:
                            break;
                    }
                }
            }

        }


        public void OnDestroy()
        {
			// reset
			WantedManager.instance = null;

			// cleanup
			this.coreInstance = null;
            this.player = null;
            // Without this, Core.OnUpdate would keep a reference to the destroyed manager and call
            // ManageHeat on it.
            Core.OnUpdate -= ManageHeat;
        }


        //
        // METHODS
        //

        public void ManageHeat()
        {

            // cache max amounts
            maxShieldCops = Mathf.RoundToInt(this.maxShieldCopAtStars.Evaluate(starProgress));
            // Caps are recomputed every frame, so a change of starProgress from a crime takes
            // effect on the next update.
            maxCops = Mathf.RoundToInt(this.maxCopAtStars.Evaluate(starProgress));
            maxTurrets = Mathf.RoundToInt(this.maxTurretAtStars.Evaluate(starProgress));
            maxSnipers = Mathf.RoundToInt(this.maxSniperAtStars.Evaluate(starProgress));
            maxCopters = Mathf.RoundToInt(this.maxCopterAtStars.Evaluate(starProgress));
            maxTankwalkers = Mathf.RoundToInt(this.maxTankwalkerAtStars.Evaluate(starProgress));

            // Runs each frame: it reloads crimeCount from the save slot, may switch wanted on and
            // show the UI, and syncs the block with the stage's policeAllowed flag.
            UpdateStageProgress();

            // Counts every non-null subscribed enemy plus every successful spawn in the fill
            // phase; the total is stored in prevEnemiesAbleToSeePlayer.
            int enemiesAbleToSeePlayer = 0;

            // cache and reset
            copSpawnersAvailable.Clear();
            turretSpawnersAvailable.Clear();
            shieldCopSpawnersAvailable.Clear();
            sniperSpawnersAvailable.Clear();
            copterSpawnersAvailable.Clear();
            tankwalkerSpawnersAvailable.Clear();
            // Cleared flags make the first type that needs spawners this frame rebuild its list
            // against the current player position instead of reusing last frame's.
            copSpawnersAvailabilitySet = turretSpawnersAvailabilitySet = shieldCopSpawnersAvailabilitySet = sniperSpawnersAvailabilitySet = copterSpawnersAvailabilitySet = tankwalkerSpawnersAvailabilitySet = false;
            // Zeroed here so the loop below can recount from the live enemy list; the fill phase
            // then adds its own spawns on top.
            this.ResetEnemyTypeCounts();

            // tick the death reduction timer, and when it's up, remove a death count
            this.deathReductionTimer -= Core.dt;
            // Trace: two deaths from rest give timer 10 and duration 10; after 10 s the duration
            // falls to 5, cops lose 2 and the other types 1, then with no more deaths it repeats
            // every 5 s, as Max keeps the duration at 5 or more.
            if (this.deathReductionTimer <= 0)
            {
                this.deathReductionDuration = Mathf.Max(this.deathReductionDuration - 5, 5);
                this.deathReductionTimer = this.deathReductionDuration;
                // Cops drain two at a time and the Max keeps them from going below zero; the other
                // types drop by one only while above zero.
                this.deadCops = this.deadCops > 0 ? Mathf.Max(0, this.deadCops - 2) : this.deadCops;
                this.deadTurrets -= this.deadTurrets > 0 ? 1 : 0;
                this.deadShieldCops -= this.deadShieldCops > 0 ? 1 : 0;
                this.deadSnipers -= this.deadSnipers > 0 ? 1 : 0;
                this.deadCopters -= this.deadCopters > 0 ? 1 : 0;
                this.deadTankwalkers -= this.deadTankwalkers > 0 ? 1 : 0;
            }

            // loop through every registered instance, find the ones that are busy
            BasicEnemy instance;
            // Sampled once so every availability check and spawn this frame uses the same
            // position.
            Vector3 playerPosition = this.player.transform.position;
            for (int i = 0; i < this.worldhandlerInstance.subscribedEnemies.Count; i++)
            {
                instance = this.worldhandlerInstance.subscribedEnemies[i];
                if (instance == null) { continue; }

                // Counted before any replacement, so the caps below compare against the population
                // that includes the enemy about to leave.
                TrackEnemyTypeCount(instance);

                // A flagged enemy is swapped: the first available spawner of its type spawns a
                // fresh one and the old one stands down, so the count stays level.
                if (instance.ShouldBeReplaced())
                {
                    switch (instance.EnemyType)
                    {
                        case EnemyType.BASICCOP:
                            if (!copSpawnersAvailabilitySet)
                            {
                                // Built on first need; the same list is shared with the fill phase
                                // below, so a spawner used here is not reused this frame.
                                SetSpawnerAvailability(EnemyType.BASICCOP, playerPosition);
                            }

                            if (copSpawnersAvailable.Count > 0)
                            {
                                // Uses >= because copCount already includes the enemy being
                                // replaced: with cap 3, no deaths and 3 cops, a swap is allowed
                                // but the fill phase's > test is not met.
                                if ((maxCops - deadCops) >= copCount)
                                {
                                    copSpawnersAvailable[0].SpawnEnemy(EnemyType.BASICCOP, playerPosition);
                                    // Removed so the next replacement or the fill phase moves on
                                    // to a different spawner.
                                    copSpawnersAvailable.RemoveAt(0);
                                    instance.StandDown(false);
                                }
                            }

                            break;
                        case EnemyType.TURRET:
                            if (!turretSpawnersAvailabilitySet)
                            {
                                SetSpawnerAvailability(EnemyType.TURRET, playerPosition);
                            }

                            if (turretSpawnersAvailable.Count > 0)
                            {
                                if ((maxTurrets - deadTurrets) >= turretCount)
                                {
                                    turretSpawnersAvailable[0].SpawnEnemy(EnemyType.TURRET, playerPosition);
                                    turretSpawnersAvailable.RemoveAt(0);
                                    instance.StandDown(false);
                                }
                            }

                            break;
                        case EnemyType.SHIELDCOP:
                            if (!shieldCopSpawnersAvailabilitySet)
                            {
                                SetSpawnerAvailability(EnemyType.SHIELDCOP, playerPosition);
                            }

                            if (shieldCopSpawnersAvailable.Count > 0)
                            {
                                if ((maxShieldCops - deadShieldCops) >= shieldCopCount)
                                {
                                    shieldCopSpawnersAvailable[0].SpawnEnemy(EnemyType.SHIELDCOP, playerPosition);
                                    shieldCopSpawnersAvailable.RemoveAt(0);
                                    instance.StandDown(false);
                                }
                            }

                            break;
                        case EnemyType.SNIPERCOP:
                            if (!sniperSpawnersAvailabilitySet)
                            {
                                SetSpawnerAvailability(EnemyType.SNIPERCOP, playerPosition);
                            }

                            if (sniperSpawnersAvailable.Count > 0)
                            {
                                if ((maxSnipers - deadSnipers) >= sniperCount)
                                {
                                    sniperSpawnersAvailable[0].SpawnEnemy(EnemyType.SNIPERCOP, playerPosition);
                                    sniperSpawnersAvailable.RemoveAt(0);
                                    instance.StandDown(false);
                                }
                            }

                            break;
                        case EnemyType.COPTER:
                            if (!copterSpawnersAvailabilitySet)
                            {
                                SetSpawnerAvailability(EnemyType.COPTER, playerPosition);
                            }

                            if (copterSpawnersAvailable.Count > 0)
                            {
                                if ((maxCopters - deadCopters) >= copterCount)
                                {
                                    copterSpawnersAvailable[0].SpawnEnemy(EnemyType.COPTER, playerPosition);
                                    copterSpawnersAvailable.RemoveAt(0);
                                    instance.StandDown(false);
                                }
                            }

                            break;
                        case EnemyType.TANKWALKER:
                            if (!tankwalkerSpawnersAvailabilitySet)
                            {
                                SetSpawnerAvailability(EnemyType.TANKWALKER, playerPosition);
                            }

                            if (tankwalkerSpawnersAvailable.Count > 0)
                            {
                                if ((maxTankwalkers - deadTankwalkers) >= tankwalkerCount)
                                {
                                    tankwalkerSpawnersAvailable[0].SpawnEnemy(EnemyType.TANKWALKER, playerPosition);
                                    tankwalkerSpawnersAvailable.RemoveAt(0);
                                    instance.StandDown(false);
                                }
                            }

                            break;
                    }
                    enemiesAbleToSeePlayer++;
                }
                else
                {
                    enemiesAbleToSeePlayer++;
                }
            }

            // Fill phase: for each type with room under its cap less deaths, try available
            // spawners in order until the cap is met; the count rises only when SpawnEnemy returns
            // true. Trace: cap 4, 1 dead, 1 alive spawns until 3. Types are filled shield cops
            // first, then cops, turrets, snipers, copters and tankwalkers.
            if ((maxShieldCops - deadShieldCops) > shieldCopCount)
            {
                if (!shieldCopSpawnersAvailabilitySet)
                {
                    SetSpawnerAvailability(EnemyType.SHIELDCOP, playerPosition);
                }

                for (int i = 0; i < shieldCopSpawnersAvailable.Count; i++)
                {
                    // Checked before each try because successful spawns in this loop raise
                    // shieldCopCount.
                    if ((maxShieldCops - deadShieldCops) <= shieldCopCount) break; // break early when we've filled our max amount
                    if (this.shieldCopSpawnersAvailable[i].SpawnEnemy(EnemyType.SHIELDCOP, playerPosition))
                    {
                        this.shieldCopCount += 1;
                        enemiesAbleToSeePlayer++;
                    }
                }
            }


            // Same fill pattern as above, for basic cops.
            if ((maxCops - deadCops) > copCount)
            {
                if (!copSpawnersAvailabilitySet)
                {
                    SetSpawnerAvailability(EnemyType.BASICCOP, playerPosition);
                }

                for (int i = 0; i < copSpawnersAvailable.Count; i++)
                {
                    if ((maxCops - deadCops) <= copCount) break; // break early when we've filled our max amount
                    if (this.copSpawnersAvailable[i].SpawnEnemy(EnemyType.BASICCOP, playerPosition))
                    {
                        this.copCount += 1;
                        enemiesAbleToSeePlayer++;
                    }
                }
            }

            // Same fill pattern, for turrets.
            if ((maxTurrets - deadTurrets) > turretCount)
            {
                if (!turretSpawnersAvailabilitySet)
                {
                    SetSpawnerAvailability(EnemyType.TURRET, playerPosition);
                }

                for (int i = 0; i < turretSpawnersAvailable.Count; i++)
                {
                    if ((maxTurrets - deadTurrets) <= turretCount) break; // break early when we've filled our max amount
                    if (this.turretSpawnersAvailable[i].SpawnEnemy(EnemyType.TURRET, playerPosition))
                    {
                        this.turretCount += 1;
                        enemiesAbleToSeePlayer++;
                    }
                }
            }

            // Same fill pattern, for snipers.
            if ((maxSnipers - deadSnipers) > sniperCount)
            {
                if (!sniperSpawnersAvailabilitySet)
                {
                    SetSpawnerAvailability(EnemyType.SNIPERCOP, playerPosition);
                }

                for (int i = 0; i < sniperSpawnersAvailable.Count; i++)
                {
                    if ((maxSnipers - deadSnipers) <= sniperCount) break; // break early when we've filled our max amount
                    if (this.sniperSpawnersAvailable[i].SpawnEnemy(EnemyType.SNIPERCOP, playerPosition))
                    {
                        this.sniperCount += 1;
                        enemiesAbleToSeePlayer++;
                    }
                }
            }

            // Same fill pattern, for copters.
            if ((maxCopters - deadCopters) > copterCount)
            {
                if (!copterSpawnersAvailabilitySet)
                {
                    SetSpawnerAvailability(EnemyType.COPTER, playerPosition);
                }

                for (int i = 0; i < copterSpawnersAvailable.Count; i++)
                {
                    if ((maxCopters - deadCopters) <= copterCount) break; // break early when we've filled our max amount
                    if (this.copterSpawnersAvailable[i].SpawnEnemy(EnemyType.COPTER, playerPosition))
                    {
                        this.copterCount += 1;
                        enemiesAbleToSeePlayer++;
                    }
                }
            }

            // Same fill pattern, for tankwalkers.
            if ((maxTankwalkers - deadTankwalkers) > tankwalkerCount)
            {
                if (!tankwalkerSpawnersAvailabilitySet)
                {
                    SetSpawnerAvailability(EnemyType.TANKWALKER, playerPosition);
                }

                for (int i = 0; i < tankwalkerSpawnersAvailable.Count; i++)
                {
                    if ((maxTankwalkers - deadTankwalkers) <= tankwalkerCount) break; // break early when we've filled our max amount
                    if (this.tankwalkerSpawnersAvailable[i].SpawnEnemy(EnemyType.TANKWALKER, playerPosition))
                    {
                        this.tankwalkerCount += 1;
                        enemiesAbleToSeePlayer++;
                    }
                }
            }

            this.prevEnemiesAbleToSeePlayer = enemiesAbleToSeePlayer;

            // when entering an encounter, stop the wanted status
            if (worldhandlerInstance.currentEncounter != null)
            {
                // Checked every frame while an encounter is current; after the first call
                // StopPlayerWantedStatus finds wanted false and does nothing.
                if (worldhandlerInstance.currentEncounter.stopWantedOnStart)
                {
                    this.StopPlayerWantedStatus(false);
                }
            }
        }

        /// <summary>
        /// Picks the full list for the type, marks that type as built for this frame, then appends
        /// each spawner that is active and enabled and whose CanSpawnEnemy accepts the player
        /// position, keeping the full list's order. It appends without clearing, so it relies on
        /// ManageHeat having cleared the list and reset the flag.
        /// </summary>
        private void SetSpawnerAvailability(EnemyType enemyType, Vector3 playerPosition)
        {
            switch (enemyType)
            {
                case EnemyType.BASICCOP:
                    spawnerGroup = copSpawners;
                    copSpawnersAvailabilitySet = true;
                    break;
                case EnemyType.TURRET:
                    spawnerGroup = turretSpawners;
                    turretSpawnersAvailabilitySet = true;
                    break;
                case EnemyType.SHIELDCOP:
                    spawnerGroup = shieldCopSpawners;
                    shieldCopSpawnersAvailabilitySet = true;
                    break;
                case EnemyType.SNIPERCOP:
                    spawnerGroup = sniperSpawners;
                    sniperSpawnersAvailabilitySet = true;
                    break;
                case EnemyType.COPTER:
                    spawnerGroup = copterSpawners;
                    copterSpawnersAvailabilitySet = true;
                    break;
                case EnemyType.TANKWALKER:
                    spawnerGroup = tankwalkerSpawners;
                    tankwalkerSpawnersAvailabilitySet = true;
                    break;
            }
            // For a type outside the six cases, spawnerGroup still refers to the list from the
            // last call and no flag is set; the inner switch's default case then adds nothing.
            for (int spawner = 0; spawner < spawnerGroup.Count; spawner++)
            {
                // isActiveAndEnabled is Unity's test that the component is enabled and its
                // GameObject active in the hierarchy.
                if (spawnerGroup[spawner].isActiveAndEnabled && spawnerGroup[spawner].CanSpawnEnemy(enemyType, playerPosition))
                {
                    switch (enemyType)
                    {
                        case EnemyType.BASICCOP:
                            copSpawnersAvailable.Add(spawnerGroup[spawner]);
                            break;
                        case EnemyType.TURRET:
                            turretSpawnersAvailable.Add(spawnerGroup[spawner]);
                            break;
                        case EnemyType.SHIELDCOP:
                            shieldCopSpawnersAvailable.Add(spawnerGroup[spawner]);
                            break;
                        case EnemyType.SNIPERCOP:
                            sniperSpawnersAvailable.Add(spawnerGroup[spawner]);
                            break;
                        case EnemyType.COPTER:
                            copterSpawnersAvailable.Add(spawnerGroup[spawner]);
                            break;
                        case EnemyType.TANKWALKER:
                            tankwalkerSpawnersAvailable.Add(spawnerGroup[spawner]);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// True only when no non-null subscribed enemy is on screen by IsReallyInScreen or within
        /// 60 units of the player; an empty enemy list gives true.
        /// </summary>
        public bool CanLosePolice()
        {

            // look if any enemies are standing near/on screen.
            int count = 0;
            for (int i = 0; i < this.worldhandlerInstance.subscribedEnemies.Count; i++)
            {
                BasicEnemy instance = this.worldhandlerInstance.subscribedEnemies[i];
                if (instance != null)
                {
                    if (WorldHandler.instance.IsReallyInScreen(instance.tf.position) || Vector3.Distance(instance.tf.position, player.tf.position) < 60 ||
                        (!WorldHandler.instance.IsReallyInScreen(instance.tf.position) && Vector3.Distance(instance.tf.position, player.tf.position) < 20f))
                    {
                        count++;
                    }
                }
            }
            return count == 0;
        }

        public void StopPlayerWantedStatus(bool showMessage)
        {
            // Ends wanted without counting it as a lost chase, so crimeMultiplierLosePolice is
            // unchanged.
            StopPlayerWantedStatus(showMessage, false);
        }

        public void StopPlayerWantedStatus(bool showMessage, bool increaseLosePoliceCount)
        {
            // Does nothing unless wanted, so repeated calls are no-ops.
            if (this.wanted)
            {
                this.wanted = false;
                // Zeroes both level and count, then saves so the reset survives
                // UpdateStageProgress reloading crimeCount next frame.
                this.starProgress = 0;
                this.crimeCount = 0;
                this.SaveProgress();
                if (increaseLosePoliceCount)
                {
                    lostPoliceCount++;
                    crimeMultiplierLosePolice = Mathf.Lerp(1f, 2f, lostPoliceCount / 2f);
                }
                this.player.ShowWantedUI(false);
                // Every subscribed enemy stands down, not just those over the caps.
                this.StandDownEnemies();
                if (OnWanted != null)
                {
                    WantedManager.OnWanted.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Blocking also ends any current wanted status without a message; unblocking only clears
        /// the flag.
        /// </summary>
        public void BlockWantedStatus(bool shouldBlock)
        {
            wantedBlocked = shouldBlock;
            if (wantedBlocked)
            {
                StopPlayerWantedStatus(false);
            }
        }

        public void StandDownEnemies()
        {
            // Walks backwards so that, should an entry leave subscribedEnemies during StandDown,
            // the indices not yet visited stay valid.
            for (int i = this.worldhandlerInstance.subscribedEnemies.Count - 1; i >= 0; i--)
            {
                BasicEnemy instance = this.worldhandlerInstance.subscribedEnemies[i];
                instance.StandDown(false);
            }
        }
        public int GetMaxAttacksForWantedLevel()
        {
            // Curve value at the current level, rounded: 2.5 rounds to the even 2 under
            // Mathf.RoundToInt.
            return Mathf.RoundToInt(this.maxAttackersAtStars.Evaluate(starProgress));
        }

        public int GetMaxThreatForWantedLevel()
        {
            return Mathf.RoundToInt(this.maxThreatAtStars.Evaluate(starProgress));
        }

        /// <summary>
        /// Seeds crimeCount one below the threshold at index stars and resets the level to 0, runs
        /// a small vandalism crime through ProcessCrime, then calls MakePlayerWanted whatever the
        /// result; stars must be a valid index from 0 to 7.
        /// </summary>
        public void ManuallySetWanted(int stars)
        {
            this.crimeCount = this.crimeCountToStars[stars] - 1;
            this.starProgress = 0;
            this.ProcessCrime(Crime.VANDALISM_SMALL);
            this.MakePlayerWanted(Crime.VANDALISM_SMALL);
        }

        public void AddDebugeCrime()
        {
            // Ignored while blocked; the DEBUG crime adds 9 times the star multiplier and skips
            // the lose-police multiplier.
            if (wantedBlocked)
            {
                return;
            }
            this.ProcessCrime(Crime.DEBUG);
        }

        public void SetDebugStarAmount(int starAmount)
        {
            // Sets the count exactly on a threshold and saves it, then recomputes stars with a
            // message; it does not call MakePlayerWanted. An index of 0 ends wanted.
            this.crimeCount = this.crimeCountToStars[starAmount];
            this.SaveProgress();
            this.UpdateStarProgress(true);
            if (starAmount == 0)
            {
                StopPlayerWantedStatus(false);
            }
        }

        private void ResetEnemyTypeCounts()
        {
            this.copCount = this.turretCount = this.shieldCopCount = this.sniperCount = this.copterCount = this.tankwalkerCount = 0;
        }

        private void TrackEnemyTypeCount(BasicEnemy basicEnemy)
        {
            // Only the six police types are counted; any other type is ignored.
            switch (basicEnemy.EnemyType)
            {
                case EnemyType.BASICCOP:
                    this.copCount += 1;
                    break;
                case EnemyType.TURRET:
                    this.turretCount += 1;
                    break;
                case EnemyType.SHIELDCOP:
                    this.shieldCopCount += 1;
                    break;
                case EnemyType.SNIPERCOP:
                    this.sniperCount += 1;
                    break;
                case EnemyType.COPTER:
                    this.copterCount += 1;
                    break;
                case EnemyType.TANKWALKER:
                    this.tankwalkerCount += 1;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Compares the unrounded curve value with the count, minus one when replacing, plus
        /// roomLeft. With a curve value of 2.5 and 2 alive, adding one needs 2.5 &gt;= 3 and fails;
        /// replacing one needs 2.5 &gt;= 2 and passes.
        /// </summary>
        private bool RoomForEnemyType(BasicEnemy basicEnemy, bool replacing, int roomLeft = 1)
        {
            switch (basicEnemy.EnemyType)
            {
                case EnemyType.BASICCOP:
                    return this.maxCopAtStars.Evaluate(this.starProgress) >= (float)(this.copCount - (replacing ? 1 : 0) + roomLeft);
                case EnemyType.TURRET:
                    return this.maxTurretAtStars.Evaluate(this.starProgress) >= (float)(this.turretCount - (replacing ? 1 : 0) + roomLeft);
                case EnemyType.SHIELDCOP:
                    return this.maxShieldCopAtStars.Evaluate(this.starProgress) >= (float)(this.shieldCopCount - (replacing ? 1 : 0) + roomLeft);
                case EnemyType.SNIPERCOP:
                    return this.maxSniperAtStars.Evaluate(this.starProgress) >= (float)(this.sniperCount - (replacing ? 1 : 0) + roomLeft);
                case EnemyType.COPTER:
                    return this.maxCopterAtStars.Evaluate(this.starProgress) >= (float)(this.copterCount - (replacing ? 1 : 0) + roomLeft);
                case EnemyType.TANKWALKER:
                    return this.maxTankwalkerAtStars.Evaluate(this.starProgress) >= (float)(this.tankwalkerCount - (replacing ? 1 : 0) + roomLeft);
                default:
                    return false;
            }
        }

        private void UpdateStageProgress()
        {

            // The slot and stage progress are fetched lazily and cached once non-null, so the
            // first frames may run without them if the save manager has no current slot yet.
            if (this.saveSlotData == null)
            {
                this.saveSlotData = this.coreInstance.SaveManager.CurrentSaveSlot;
            }

            if (this.saveSlotData != null)
            {
                if (this.stageProgress == null)
                {
                    this.stageProgress = this.saveSlotData.GetCurrentStageProgress();
                }
            }
            
            if (this.saveSlotData != null)
            {
                // Overwrites crimeCount with the saved value on every call, so a change is kept
                // only if SaveProgress has written it.
                this.crimeCount = this.saveSlotData.crimeCount;
                // Strictly above 10 matches CrimePerpetrated's >= 11 for integer counts with this
                // table.
                if (this.crimeCount > this.crimeCountToStars[0])
                {
                    this.wanted = true;
                    this.player.ShowWantedUI(true);
                    this.UpdateStarProgress(false);
                }
            }

            if (this.stageProgress != null)
            {
                // True when the two flags disagree: policeAllowed false with wantedBlocked false
                // gives true != false, so blocking starts; a matching pair skips the call each
                // frame.
                if (!this.stageProgress.policeAllowed != this.wantedBlocked)
                {
                    BlockWantedStatus(!this.stageProgress.policeAllowed);
                }
            }
        }

        /// <summary>
        /// Always adds points when not blocked, but only starts wanted once the count reaches 11;
        /// while already wanted the crime just raises stars.
        /// </summary>
        public void CrimePerpetrated(Crime crime, bool forceResponce = false)
        {
            if (wantedBlocked)
            {
                return;
            }
            this.ProcessCrime(crime);
            if (!this.wanted && this.crimeCount >= this.crimeCountToStars[1])
            {
                this.MakePlayerWanted(crime);
            }
        }

        public void CopDied(EnemyType type)
        {
            // Each death pushes back the next dead-count decrement by up to 5 seconds and
            // lengthens later waits, both capped at 20.
            this.deathReductionTimer = Mathf.Min(this.deathReductionTimer + 5, 20);
            this.deathReductionDuration = Mathf.Min(this.deathReductionDuration + 5, 20);
            switch (type)
            {
                case EnemyType.BASICCOP:
                    // Capped at the cap cached in the last ManageHeat, so right after a death the
                    // cap less deaths is never negative.
                    this.deadCops = Mathf.Min(maxCops, this.deadCops + 1);
                    break;
                case EnemyType.TURRET:
                    this.deadTurrets = Mathf.Min(maxTurrets, this.deadTurrets + 1);
                    break;
                case EnemyType.SHIELDCOP:
                    this.deadShieldCops = Mathf.Min(maxShieldCops, this.deadShieldCops + 1);
                    break;
                case EnemyType.SNIPERCOP:
                    this.deadSnipers = Mathf.Min(maxSnipers, this.deadSnipers + 1);
                    break;
                case EnemyType.COPTER:
                    this.deadCopters = Mathf.Min(maxCopters, this.deadCopters + 1);
                    break;
                case EnemyType.TANKWALKER:
                    this.deadTankwalkers = Mathf.Min(maxTankwalkers, this.deadTankwalkers + 1);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sorts cop spawners by squared distance to pos, then returns the first one not claimed
        /// for return whose NavMesh path from pos ends within 1 unit of it, or null if none
        /// qualify. NavMesh.CalculatePath can succeed with a partial path, which is why the last
        /// corner is checked against the spawner.
        /// </summary>
        public PoliceTubeSpawner GetNearestPoliceTube(Vector3 pos, int areaMask)
        {
            PoliceTubeSpawner returnTube = null;
            if (copSpawners.Count > 0)
            {
                // Sorts the shared copSpawners list in place, so SetSpawnerAvailability also sees
                // cop spawners in this distance order afterwards.
                copSpawners.Sort(delegate (BasicEnemySpawner a, BasicEnemySpawner b)
                {
                    return (pos - a.tf.position).sqrMagnitude.CompareTo((pos - b.tf.position).sqrMagnitude);
                });
                for (int i = 0; i < copSpawners.Count; i++)
                {
                    if (!(copSpawners[i] as PoliceTubeSpawner).ClaimedForReturn)
                    {
                        NavMeshPath testPath = new NavMeshPath();
                        if (NavMesh.CalculatePath(pos, copSpawners[i].tf.position, areaMask, testPath))
                        {
                            // Squared distance under 1 means the path's end is within 1 unit of
                            // the spawner.
                            if ((testPath.corners[testPath.corners.Length - 1] - copSpawners[i].tf.position).sqrMagnitude < 1f)
                            {
                                return copSpawners[i] as PoliceTubeSpawner;
                            }
                        }
                    }
                }
            }

            return returnTube;
        }

        private void ProcessCrime(Crime crime)
        {
            this.lastCrime = crime;
            int previousCrimeCount = this.crimeCount;
            int newCrimeCount = this.crimeCount;
            // The save slot must exist here, as its maxWantedStars is read without a null check
            // and used as an array index.
            int maxStars = Mathf.RoundToInt(this.coreInstance.SaveManager.CurrentSaveSlot.maxWantedStars);
            switch (crime)
            {
                case Crime.OFFICER_DOWN:
                    // Points are base weight times the star multiplier times the lose-police
                    // multiplier: a medium vandalism at multiplier 2 after one lost chase adds
                    // round(8 * 2 * 1.5) = 24.
                    newCrimeCount += Mathf.RoundToInt(6f * this.crimeMultipliersAtStars[maxStars] * this.crimeMultiplierLosePolice);
                    break;
                case Crime.RESTRICTED_AREA:
                    newCrimeCount += Mathf.RoundToInt(6f * this.crimeMultipliersAtStars[maxStars] * this.crimeMultiplierLosePolice);
                    break;
                case Crime.VANDALISM_SMALL:
                    newCrimeCount = Mathf.RoundToInt((float)newCrimeCount + 6f * this.crimeMultipliersAtStars[maxStars] * this.crimeMultiplierLosePolice);
                    break;
                case Crime.VANDALISM_MEDIUM:
                    newCrimeCount = Mathf.RoundToInt((float)newCrimeCount + 8f * this.crimeMultipliersAtStars[maxStars] * this.crimeMultiplierLosePolice);
                    break;
                case Crime.VANDALISM_LARGE:
                    newCrimeCount = Mathf.RoundToInt((float)newCrimeCount + 10f * this.crimeMultipliersAtStars[maxStars] * this.crimeMultiplierLosePolice);
                    break;
                case Crime.VANDALISM_XLARGE:
                    // XLARGE and DEBUG skip the lose-police multiplier.
                    newCrimeCount = Mathf.RoundToInt((float)newCrimeCount + 12f * this.crimeMultipliersAtStars[maxStars]);
                    break;
                case Crime.DEBUG:
                    newCrimeCount += Mathf.RoundToInt(9f * this.crimeMultipliersAtStars[maxStars]);
                    break;
                default:
                    break;
            }

            // A crime worth zero points leaves the count, the save and the stars untouched.
            if (previousCrimeCount != newCrimeCount)
            {
                // Caps the gain at the next star's threshold before storing, so one crime raises
                // at most one star.
                newCrimeCount = this.LimitCrimeCountToNextStarValue(newCrimeCount);
                this.crimeCount = newCrimeCount;
                this.SaveProgress();
                this.UpdateStarProgress(true);
            }
        }

        private void MakePlayerWanted(Crime crime)
        {
            this.wanted = true;
            this.player.ShowWantedUI(true);
            // Dead counts reset so each chase starts at the full caps; this runs even if already
            // wanted.
            this.deadCops = this.deadCopters = this.deadShieldCops = this.deadSnipers = this.deadTankwalkers = this.deadTurrets = 0;
            if (OnWanted != null)
            {
                WantedManager.OnWanted(true);
            }
        }

        /// <summary>
        /// Writes crimeCount into the slot and saves the whole slot each call, so every crime that
        /// changes the count triggers a save.
        /// </summary>
        private void SaveProgress()
        {
            if (this.saveSlotData == null)
            {
                this.saveSlotData = this.coreInstance.SaveManager.CurrentSaveSlot;
            }

            if (this.saveSlotData != null)
            {
                this.saveSlotData.crimeCount = this.crimeCount;
            }
            this.coreInstance.SaveManager.SaveCurrentSaveSlot();
        }

        /// <summary>
        /// Returns the threshold of the lowest star above the current WantedStars that count
        /// reaches, or count itself if none. Trace: at 2 stars a count of 70 reaches stars 0 to 3,
        /// and star 3 is the first above 2, so 60 is returned; at -1 stars a count of 12 returns
        /// 10.
        /// </summary>
        private int LimitCrimeCountToNextStarValue(int count)
        {
            int maxStar = -1;
            for (int star = 0; star < this.crimeCountToStars.Length; star++)
            {
                if (this.crimeCountToStars[star] <= count)
                {
                    maxStar = star;
                    if (maxStar > this.WantedStars)
                    {
                        return this.crimeCountToStars[maxStar];
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Compares with the old level before storing the new one, since WantedStars reads
        /// starProgress; cutscene and achievement run only on a rise with showMessage true.
        /// </summary>
        private void UpdateStarProgress(bool showMessage = true)
        {
            float newStarProgress = this.GetStarProgressForCrimeCount();
            int star = Mathf.FloorToInt(newStarProgress);
            if (star != this.WantedStars)
            {

                this.player.ChangeWantedStars(star);
                if (newStarProgress > this.starProgress && showMessage)
                {
                    this.DoNewStarSequence(star);
                    // Unlocks when the tankwalker curve at the new level gives at least one, on
                    // platforms reporting achievement support.
                    if (platform.HasAchievementsSupport && maxTankwalkerAtStars.Evaluate(newStarProgress) >= 1f)
                    {
                        platform.Achievements.UnlockAchievement(AchievementType.FunkStar);
                    }
                }
            }

            this.starProgress = newStarProgress;
        }

        /// <summary>
        /// Starts from the current whole star so a count below every threshold keeps it, takes the
        /// highest threshold at or under the count, adds the fraction toward the next one, then
        /// clamps.
        /// </summary>
        private float GetStarProgressForCrimeCount()
        {
            float star = (float)this.WantedStars;
            for (int i = 0; i < this.crimeCountToStars.Length; i++)
            {
                if (this.crimeCountToStars[i] <= this.crimeCount)
                {
                    star = (float)i;
                }
            }

            // No fraction at the last index or at -1. Mathf.Lerp clamps t, so a count below the
            // star's threshold, such as 0 at star 0 after StopPlayerWantedStatus, adds 0 rather
            // than a negative amount.
            if (star < (float)(this.crimeCountToStars.Length - 1) && star > -1)
            {
                float countPercentage = Mathf.Lerp(0f, 1f, (float)(this.crimeCount - this.crimeCountToStars[Mathf.RoundToInt(star)]) / (float)(this.crimeCountToStars[Mathf.RoundToInt(star) + 1] - this.crimeCountToStars[Mathf.RoundToInt(star)]));
                star += countPercentage;
            }

            // The upper bound is maxWantedStars + 0.9: with maxWantedStars 3 the level stops at
            // 3.9, so WantedStars never exceeds the slot's maximum.
            star = Mathf.Clamp(star, -1, this.coreInstance.SaveManager.CurrentSaveSlot.maxWantedStars + 1 - 0.1f);

            return star;
        }

        private void DoNewStarSequence(int star)
        {
            // PoliceCutscenes is looked up once in Init; without one in the scene new stars play
            // no sequence.
            if (cutscenes != null)
            {
                cutscenes.PlaySequenceForStars(star);
            }
        }

        private void DecreaseStars()
        {
            // At one star this ends wanted with a message; StopPlayerWantedStatus saves, so the
            // return skips nothing needed.
            if (this.WantedStars == 1)
            {
                this.StopPlayerWantedStatus(true);
                return;
            }
            else
            {
                // Drops the count to the threshold one star lower: at level 3.4 the count becomes
                // 35, which UpdateStarProgress turns into 2.0.
                this.crimeCount = this.crimeCountToStars[Mathf.FloorToInt(this.starProgress) - 1];
                BasicEnemy instance = null;
                for (int i = 0; i < this.worldhandlerInstance.subscribedEnemies.Count; i++)
                {
                    instance = this.worldhandlerInstance.subscribedEnemies[i];
                    // Curves are evaluated at the old starProgress, since UpdateStarProgress runs
                    // only after this loop.
                    if (instance.EnemyType == EnemyType.BASICCOP && this.maxCopAtStars.Evaluate(this.starProgress) < 1f)
                    {
                        instance.StandDown(false);    // force stand down
                    }
                    if (instance.EnemyType == EnemyType.TURRET && this.maxTurretAtStars.Evaluate(this.starProgress) < 1f)
                    {
                        instance.StandDown(false);    // force stand down
                    }
                    if (instance.EnemyType == EnemyType.SHIELDCOP && this.maxShieldCopAtStars.Evaluate(this.starProgress) < 1f)
                    {
                        instance.StandDown(false);    // force stand down
                    }
                    if (instance.EnemyType == EnemyType.SNIPERCOP && this.maxSniperAtStars.Evaluate(this.starProgress) < 1f)
                    {
                        instance.StandDown(false);    // force stand down
                    }
                    if (instance.EnemyType == EnemyType.COPTER && this.maxCopterAtStars.Evaluate(this.starProgress) < 1f)
                    {
                        instance.StandDown(false);    // force stand down
                    }
                    if (instance.EnemyType == EnemyType.TANKWALKER && this.maxTankwalkerAtStars.Evaluate(this.starProgress) < 1f)
                    {
                        instance.StandDown(false);    // force stand down
                    }
                }

                this.UpdateStarProgress(true);
            }

            this.SaveProgress();
        }

    }

}
