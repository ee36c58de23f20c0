/*
 * Holds the name-keyed prefab entry that pools use and the base enemy that subclasses build on. A
 * BasicEnemy is either placed in the scene, where InitSceneObject starts it straight in ACTIVE, or
 * taken from a pool and started by InitFromSpawn, which runs the one-time Setup of Core and player
 * subscriptions and then Init. Each frame Core drives UpdateEnemy and LateUpdateEnemy, which count
 * down hit pause and dispatch to the virtual per-state hooks. Entering UNACTIVE or STAND_DOWN
 * leaves the combat arbiter and returns the enemy to its pool. Attack and circling permissions
 * come from WorldHandler's arbiter and are handed back after a scheduled time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;


namespace Reptile
{
    /// <summary>
    /// Pairs a prefab with the name that pools use as its key; pooled objects are matched by this
    /// name, not by prefab reference.
    /// </summary>
    [System.Serializable]
    public class PoolableObjectToName
    {
        public GameObject obj;
        public string name;

        public PoolableObjectToName(GameObject poolableObject, string objectName)
        {
            obj = poolableObject;
            name = objectName;
        }
    }

    public class BasicEnemy : MonoBehaviour, IInitializableSceneObject, IPoolable
    {
        public enum BasicEnemyState
        {
            UNACTIVE,
            SPAWNING,
            ACTIVE,
            // An enemy that stood down has left the fight as an unactive one does; a turret that
            // stood down is lowered, dormant.
            STAND_DOWN,
            /// <summary>
            /// Same value as STAND_DOWN, so every comparison or switch case on one also matches the
            /// other.
            /// </summary>
            DORMANT = STAND_DOWN,
        }

        /// <summary>
        /// Changed only through SetBasicState, which also runs the matching enter hook.
        /// </summary>
        protected BasicEnemyState basicState;

        /// <summary>
        /// OnUpdateActive fires on each active, unpaused frame; OnPause and OnUnPause also fire on
        /// every frame UpdateActive finds the enemy paused or running, so their listeners must
        /// tolerate repeated calls.
        /// </summary>
        [Header("Callbacks")]
        public UnityEvent OnUpdateActive;
        public UnityEvent OnPause;
        public UnityEvent OnUnPause;

        protected WorldHandler worldHandlerInstance;
        protected int HP;
        [SerializeField] protected int fullHP = 3;
        [SerializeField] protected EnemyType enemyType;

        [Header("Detection ranges")]
        [SerializeField] protected float playerDetectRangeIn = 20;
        [SerializeField] protected float playerDetectRangeOut = 40;
        [SerializeField] protected float shouldBeReplacedDistance = 40;
        [SerializeField] protected EnemyPositioningInfo positioningInfo;

        protected Player player;
        internal Battle battle;
        internal Transform tf;
        internal Vector3 velocity;

        /// <summary>
        /// Nesting count of Core pauses; Paused holds while it is above zero, so Pause and UnPause
        /// calls must come in pairs.
        /// </summary>
        private int pause;

        internal float prePauseSpeed;
        internal GraffitiSpotFinisher[] gSpots;

        /// <summary>
        /// Granting also arms requestAttackPermissionRelease, so CheckAttackRelease hands the
        /// permission back once releaseAttackPermissionTime has run out.
        /// </summary>
        internal bool receivedAttackPermission;
        internal bool receivedCirclingPermission;
        internal float releaseAttackPermissionTime;
        internal bool requestAttackPermissionRelease;
        internal float releaseCirclingPermissionTime;
        internal bool requestCirclingPermissionRelease;
        internal int turnsWithoutAttack;
        /// <summary>
        /// Set when Init receives a battle; together with goingAfterPlayerForCrime it decides
        /// ShouldGoAfterPlayer.
        /// </summary>
        internal bool spawnedInEncounter;
        internal bool goingAfterPlayerForCrime;

        protected bool skipSpawnSequence;

        private List<IPoolable> poolables = new List<IPoolable>();

        public int combatArbiterBasePriority = 1;
        public int threat = 1;
        public float spawnableFromStarProgress = 1;

        private float checkAutoAimTimer = 0f;

        protected float hitPause;
        protected float basicStateTime;
        protected PoolableState poolableState = PoolableState.Pooled;
        /// <summary>
        /// True until the first InitFromSpawn, so reuse from the pool does not repeat Setup's
        /// subscriptions.
        /// </summary>
        protected bool firstInstantiate = true;

        public PoolableState State
        {
            get => poolableState;
            set => poolableState = value;
        }
        
        public BasicEnemyState BasicState 
        {
            get => basicState;
        }

        /// <summary>
        /// Maps to the GameObject's name, so setting a pool key renames the object.
        /// </summary>
        public string PoolableName 
        {
            get => name;
            set => name = value;
        }

        public EnemyType EnemyType 
        {
            get => enemyType;
        }

        public Battle Battle 
        {
            get => battle;
        }

        public int CurHP 
        {
            get => HP;
        }

        protected bool Paused
        {
            get => pause > 0;
        }

        public void InitPoolable(Vector3 position, Quaternion rotation)
        {
            // Only a pooled enemy is moved and activated; an active one keeps its place.
            if (poolableState == PoolableState.Pooled)
            {
                transform.position = position;
                transform.rotation = rotation;
                poolableState = PoolableState.Active;
                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Called from EnteringUnactiveState; it only deactivates and marks the enemy, and its Core
        /// subscriptions stay in place.
        /// </summary>
        public virtual void ReturnToPool()
        {
            gameObject.SetActive(false);
            poolableState = PoolableState.Pooled;
        }

        public void Awake()
        {
            SceneObjectsRegister.OnRegisterToSceneObjectsRegister += OnRegisterToSceneObjectsRegister;
        }

        public virtual void OnDestroy()
        {
            SceneObjectsRegister.OnRegisterToSceneObjectsRegister -= OnRegisterToSceneObjectsRegister;

            if (WorldHandler.instance != null)
                WorldHandler.instance.UnsubscribeToCombatArbiter(this);
            worldHandlerInstance = null;
            Core.OnUpdate -= UpdateEnemy;
            Core.OnLateUpdate -= LateUpdateEnemy;
            Core.OnCoreUpdatePaused -= Pause;
            Core.OnCoreUpdateUnPaused -= UnPause;
            if (player != null)
                player.OnRevived -= OnPlayerRevive;
        }

        public void Pause()
        {
            pause++;
            PauseImpl();
        }

        public void UnPause()
        {
            // UnPauseImpl runs only when the last pause is lifted, no hit pause remains and the
            // player is not in a sequence; otherwise UpdateActive resumes on a later frame once
            // those clear.
            pause--;

            if (!player.IsBusyWithSequence() && hitPause <= 0 && !Paused) 
                UnPauseImpl();
        }

        protected virtual void UnPauseImpl()
        {
            OnUnPause.Invoke();
        }

        protected virtual void PauseImpl()
        {
            OnPause.Invoke();
        }

        public virtual void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
        {
            sceneObjectsRegister.RegisterSceneObject(this);
        }

        public virtual void InitFromSpawn(Battle setBattle)
        {
            InitFromSpawn(setBattle, false);
        }

        /// <summary>
        /// Setup runs once per instance, Init on every spawn including reuse from the pool.
        /// </summary>
        public virtual void InitFromSpawn(Battle setBattle, bool setSkipSpawnSequence)
        {
            if (firstInstantiate)
                Setup();
            Init(setBattle, setSkipSpawnSequence);
        }

        protected virtual void Setup()
        {
            Core.OnUpdate += UpdateEnemy;
            Core.OnLateUpdate += LateUpdateEnemy;
            Core.OnCoreUpdatePaused += Pause;
            Core.OnCoreUpdateUnPaused += UnPause;
            // Needs WorldHandler.instance and its current player; positioningInfo is set up
            // against that player.
            worldHandlerInstance = WorldHandler.instance;
            player = worldHandlerInstance.GetCurrentPlayer();
            player.OnRevived += OnPlayerRevive;
            tf = transform;
            positioningInfo.Init(player, this);
            firstInstantiate = false;
        }

        

        /// <summary>
        /// Scene-placed enemies skip the spawn sequence, so Init passes through SPAWNING straight
        /// to ACTIVE.
        /// </summary>
        public void InitSceneObject()
        {
            poolableState = PoolableState.Active;
            Setup();
            Init(null, true);
        }

        public virtual void Init(Battle setBattle)
        {
            Init(setBattle, false);
        }

        public virtual void Init(Battle setBattle, bool setSkipSpawnSequence)
        {
            skipSpawnSequence = setSkipSpawnSequence;
            battle = setBattle;
            if (battle != null)
            {
                spawnedInEncounter = true;
            }
            HP = fullHP;
            // Includes inactive children and is fetched again on every Init.
            gSpots = GetComponentsInChildren<GraffitiSpotFinisher>(true);
            // subscribe in order to get initial attack permission
            worldHandlerInstance.SubscribeToCombatArbiter(this);
            // Even with skipSpawnSequence the enemy enters SPAWNING first, so EnterSpawningState
            // runs before EnteringActiveState in the same call.
            SetBasicState(BasicEnemyState.SPAWNING);
            if (skipSpawnSequence)
                SetBasicState(BasicEnemyState.ACTIVE);
        }

        /// <summary>
        /// A player revive takes every enemy out of the fight through UNACTIVE, which returns it to
        /// the pool.
        /// </summary>
        public virtual void OnPlayerRevive()
        {
            SetBasicState(BasicEnemyState.UNACTIVE);
        }

        public void GrantAttackPermission()
        {
            receivedAttackPermission = true;
            requestAttackPermissionRelease = true;
        }

        public void RetractAttackPermission()
        {
            // The release flag stays set, so a pending release still reaches the arbiter after a
            // retraction.
            receivedAttackPermission = false;
        }

        public void GrantCirclingPermission()
        {
            receivedCirclingPermission = true;
            requestCirclingPermissionRelease = true;
        }

        public void RetractCirclingPermission()
        {
            receivedCirclingPermission = false;
        }

        public virtual void ReceiveDamage(int damage)
        {
            // HP can drop below zero; Die runs on any hit that leaves it at zero or less.
            HP -= damage;

            if (HP <= 0)
            {
                Die();
            }
        }

        protected virtual void Die()
        {

        }
        public virtual bool IsDead()
        {
            return false;
        }

        public void DoHitPause(float duration, bool enemyOnly = false)
        {
            // enemyOnly freezes only the enemy; its hitPause counts down in UpdateEnemy and holds
            // UpdateActive in its paused branch until it runs out.
            if (!enemyOnly)
                player.StartHitpause(duration);
            hitPause = duration;
        }

        /// <summary>
        /// The pause of a hit that bounces the player off: the bounce's own pause plus 0.1 s.
        /// </summary>
        public void DoHitPause()
        {
            DoHitPause(player.hitBounceAbility.hitpauseDuration + 0.1f);
        }

        /// <summary>
        /// Crimes are reported only outside a battle. The coroutine runs on Core, as the enemy
        /// may go back to its pool (inactive) at once.
        /// </summary>
        protected void ReportCrime()
        {
            if (battle == null)
                Core.Instance.StartCoroutine(ReportCrimeImpl());
        }

        IEnumerator ReportCrimeImpl()
        {
            // The death is reported at once and the crime one second later, in scaled time as
            // WaitForSeconds uses.
            ReportDeath();
            yield return new WaitForSeconds(1);
            WantedManager.instance.CrimePerpetrated(WantedManager.Crime.OFFICER_DOWN, false);
            yield break;
        }

        protected void ReportDeath()
        {
            WantedManager.instance.CopDied(enemyType);
        }

        #region State machine
        protected void SetBasicState(BasicEnemyState targetState)
        {
            basicState = targetState;
            // basicStateTime restarts at 0 on every state change, even into the same state.
            basicStateTime = 0;

            switch (basicState)
            {
                case BasicEnemyState.SPAWNING:
                    EnterSpawningState();
                    break;

                case BasicEnemyState.UNACTIVE:
                // UNACTIVE, STAND_DOWN and DORMANT share one entry path.
                case BasicEnemyState.STAND_DOWN:
                    EnteringUnactiveState();
                    break;

                case BasicEnemyState.ACTIVE:
                    EnteringActiveState();
                    break;
            }
        }

        protected virtual void EnterSpawningState() 
        {

        }
        protected virtual void EnteringActiveState()
        {

        }

        protected virtual void EnteringUnactiveState()
        {
            // Leaves the combat arbiter that Init subscribed to, then pools the enemy.
            worldHandlerInstance.UnsubscribeToCombatArbiter(this);
            ReturnToPool();
        }

        public virtual void UpdateEnemy()
        {
            if (hitPause > 0)
                hitPause -= Core.dt;

            UpdateBasicState();
        }

        private void UpdateBasicState()
        {
            basicStateTime += Core.dt;
            // STAND_DOWN has no case here or in LateUpdateBasicState, so a stood-down enemy gets
            // no per-state hooks while basicStateTime still grows.
            switch (basicState)
            {
                case BasicEnemyState.SPAWNING:
                    UpdateSpawning();
                    break;

                case BasicEnemyState.ACTIVE:
                    UpdateActive();
                    break;

                case BasicEnemyState.UNACTIVE:
                    UpdateUnactive();
                    break;
            }
        }
        public virtual void LateUpdateEnemy()
        {
            LateUpdateBasicState();
        }

        private void LateUpdateBasicState()
        {
            switch (basicState)
            {
                case BasicEnemyState.SPAWNING:
                    LateUpdateSpawning();
                    break;

                case BasicEnemyState.ACTIVE:
                    LateUpdateActive();
                    break;

                case BasicEnemyState.UNACTIVE:
                    LateUpdateUnactive();
                    break;
            }
        }

        protected virtual void UpdateSpawning()
        {
           
        }
        protected virtual void UpdateActive()
        {
            // A player sequence, a running hit pause or a Core pause ends the frame after
            // PauseImpl, which also freezes CheckAttackRelease's countdown.
            if (player.IsBusyWithSequence() || hitPause > 0 || Paused)
            {
                PauseImpl();
                return;
            }
            UnPauseImpl();
            OnUpdateActive.Invoke();
            CheckAttackRelease();
        }

        protected virtual void UpdateUnactive()
        {
           
        }

        protected virtual void LateUpdateSpawning()
        {

        }
        protected virtual void LateUpdateActive()
        {

        }
        protected virtual void LateUpdateUnactive()
        {

        }

        public virtual bool ShouldBeReplaced()
        {
            // With the default shouldBeReplacedDistance of 40 the squared distance must exceed
            // 1600, and only an ACTIVE enemy that is off screen qualifies.
            return basicState == BasicEnemyState.ACTIVE && !worldHandlerInstance.IsKindaInScreen(tf.position) && positioningInfo.SqrDistToPlayer > shouldBeReplacedDistance * shouldBeReplacedDistance;
        }

        public virtual bool RequestGoAfterPlayerForCrime()
        {
            // The base enemy always accepts and returns true; overrides can refuse.
            goingAfterPlayerForCrime = true;
            return goingAfterPlayerForCrime;
        }
        #endregion

        public virtual void StandDown(bool alsoStandDownFromBattle = false)
        {
            // Enemies in a battle ignore a stand-down unless alsoStandDownFromBattle is set.
            if (battle == null || alsoStandDownFromBattle)
                SetBasicState(BasicEnemyState.STAND_DOWN);
        }

        protected virtual bool ShouldGoAfterPlayer()
        {
            return goingAfterPlayerForCrime || spawnedInEncounter;
        }

        public virtual void OnTriggerStay(Collider other)
        {

        }

        public virtual void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("EnemyDeathbox"))
            {
                // Touching a deathbox reports the loss outside battles, then pools the enemy
                // through UNACTIVE.
                ReportCrime();
                SetBasicState(BasicEnemyState.UNACTIVE);
            }
        }

        // the default CombatArbiter method, you can also write your own method and call worldHandlerInstance.RequestAttack directly if you want:
        protected virtual void RequestAttack(float attackDuration)
        {
            // Asks the arbiter for a turn and arms a release after attackDuration seconds of
            // active, unpaused time.
            worldHandlerInstance.RequestAttack(this);
            ScheduleAttackRelease(attackDuration);
        }

        protected virtual void ReleaseAttack()
        {
            // Zeroing the time lets the next CheckAttackRelease hand the permission back.
            releaseAttackPermissionTime = 0;
            requestAttackPermissionRelease = true;
        }

        protected virtual void ScheduleAttackRelease(float attackDuration)
        {
            releaseAttackPermissionTime = attackDuration;
            requestAttackPermissionRelease = true;
        }

        protected virtual void RequestCircling(float circlingDuration)
        {
            worldHandlerInstance.RequestCirclingPosition(this);
            ScheduleCirclingRelease(circlingDuration);
        }

        protected virtual void ScheduleCirclingRelease(float circlingDuration)
        {
            releaseCirclingPermissionTime = circlingDuration;
            requestCirclingPermissionRelease = true;
        }

        protected virtual void CheckAttackRelease()
        {
            // After ScheduleAttackRelease(1.5f), the release reaches WorldHandler on the first
            // active, unpaused frame once 1.5 s of Core.dt have passed; clearing the flag stops
            // any repeat.
            releaseAttackPermissionTime -= Core.dt;

            if (releaseAttackPermissionTime <= 0 && requestAttackPermissionRelease)
            {
                requestAttackPermissionRelease = false;
                worldHandlerInstance.ReleaseAttack(this);
            }
        }

        protected virtual void CheckCirclingRelease(bool shouldReleaseImmediately)
        {
            // shouldReleaseImmediately forces the release on this very call.
            if (shouldReleaseImmediately)
            {
                releaseCirclingPermissionTime = 0;
                requestCirclingPermissionRelease = true;
            }

            releaseCirclingPermissionTime -= Core.dt;

            if (releaseCirclingPermissionTime <= 0 && requestCirclingPermissionRelease)
            {
                requestCirclingPermissionRelease = false;
                worldHandlerInstance.ReleaseCirclingPosition(this);
            }
        }

        protected IPoolable GetPoolableFromPoolOrInstantiate(PoolableObjectToName poolableObject)
        {
            IPoolable poolable = null;
            for (int i = 0; i < poolables.Count; i++)
            {
                // The first pooled object with this name is reused; otherwise a new instance is
                // named and added to this enemy's own list.
                if (poolables[i].PoolableName == poolableObject.name && poolables[i].State == PoolableState.Pooled)
                {
                    poolable = poolables[i];
                    return poolable;
                }
            }

            if (poolable == null)
            {
                poolable = Instantiate(poolableObject.obj).GetComponent<IPoolable>();
                poolable.PoolableName = poolableObject.name;
                poolables.Add(poolable);
            }

            return poolable;
        }

        public void CheckAutoAim()
        {
            // Enemies at zero HP or below never start auto-aim detection.
            if (HP <= 0)
                return;

            checkAutoAimTimer += Core.dt;
            // Detection runs about every 0.1 s per enemy, but at once whenever the player has no
            // closest enemy.
            if (checkAutoAimTimer > 0.1f || player.closestEnemy == null)
            {
                player.DetectEnemyForAutoAim(tf);
                checkAutoAimTimer = 0;
            }
        }
    }
}
