/*
 * Spawns one pooled enemy at a time at this object's position when asked for a given enemy type.
 * InitSceneObject hooks the spawner into Core updates and the player's revive event, caches the
 * player and the spawner position, and builds the name-keyed prefab list and the type array that
 * the spawn checks search. A caller passes an enemy type and the player position: CanSpawnEnemy
 * checks the cooldown, a distance ring, a height limit, optional screen visibility and whether the
 * last spawned enemy has left, then SpawnEnemy takes the enemy from the PoolableInstantiator and
 * starts it. UpdateSpawner only runs the cooldown, and a player revive clears both the tracked
 * enemy and the cooldown.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Reptile
{
    public class BasicEnemySpawner : MonoBehaviour, IInitializableSceneObject
    {
        [SerializeField] protected GameObject[] spawnableEnemies;
        /// <summary>
        /// Prefab and name pairs built from spawnableEnemies in InitSceneObject, in the same order;
        /// SpawnEnemy looks entries up by prefab name, so before initialisation it finds nothing
        /// and returns false.
        /// </summary>
        protected List<PoolableObjectToName> enemies = new List<PoolableObjectToName>();
        protected List<IPoolable> poolables = new List<IPoolable>();

        [SerializeField] protected PoolableInstantiator poolableInstantiator;
        [SerializeField] protected bool spawnOutOfSight;
        [SerializeField] protected float spawnTimeOutDuration;
        [SerializeField] protected float spawnRange;
        [SerializeField] protected float maxVerticalSpawnRange;

        protected BasicEnemy spawnedEnemy;
        /// <summary>
        /// Cached once in InitSceneObject and used for every range and visibility check, while
        /// spawned enemies are placed at the transform's position at spawn time.
        /// </summary>
        protected Vector3 position;
        public Transform tf;
        protected WorldHandler worldhandlerInstance;
        protected Player player;
        protected Transform playerTf;
        protected float spawnTimeOutTimer;
        protected EnemyType[] spawnableEnemyTypes;

        public EnemyType[] SpawnableEnemyTypes 
        {
            get => spawnableEnemyTypes;
        }
        public BasicEnemy SpawnedEnemy 
        {
            get => spawnedEnemy;
        }

        public void Awake()
        {
            SceneObjectsRegister.OnRegisterToSceneObjectsRegister += OnRegisterToSceneObjectsRegister;
            tf = transform;
        }

        public void OnDestroy()
        {
            SceneObjectsRegister.OnRegisterToSceneObjectsRegister -= OnRegisterToSceneObjectsRegister;

            Core.OnUpdate -= UpdateSpawner;
            Core.OnCoreUpdatePaused -= OnCoreUpdatePaused;
            Core.OnCoreUpdateUnPaused -= OnCoreUpdateUnPaused;

            if (player != null)
                player.OnRevived -= OnPlayerRevive;
        }

        public void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
        {
            sceneObjectsRegister.RegisterSceneObject(this);
        }

        public virtual void InitSceneObject()
        {
            Core.OnUpdate += UpdateSpawner;
            Core.OnCoreUpdatePaused += OnCoreUpdatePaused;
            Core.OnCoreUpdateUnPaused += OnCoreUpdateUnPaused;
            worldhandlerInstance = WorldHandler.instance;
            // Needs WorldHandler.instance and a current player when scene objects are initialised;
            // calling InitSceneObject twice would add every handler again and append duplicate
            // entries to enemies.
            player = worldhandlerInstance.GetCurrentPlayer();
            player.OnRevived += OnPlayerRevive;
            playerTf = player.tf;
            position = transform.position;
            for (int i = 0; i < spawnableEnemies.Length; i++)
            {
                enemies.Add(new PoolableObjectToName(spawnableEnemies[i], spawnableEnemies[i].name));
            }

            spawnableEnemyTypes = new EnemyType[spawnableEnemies.Length];

            for (int i = 0; i < spawnableEnemies.Length; i++)
            {
                spawnableEnemyTypes[i] = spawnableEnemies[i].GetComponent<BasicEnemy>().EnemyType;
            }
        }

        /// <summary>
        /// The cooldown runs down only while the slot is free, meaning there is no enemy or it is
        /// UNACTIVE or stood down, so it effectively starts after the enemy is gone.
        /// </summary>
        protected virtual void UpdateSpawner()
        {
            if (spawnTimeOutTimer > 0)
            {
                if (spawnedEnemy == null || spawnedEnemy.BasicState == BasicEnemy.BasicEnemyState.UNACTIVE || spawnedEnemy.BasicState == BasicEnemy.BasicEnemyState.STAND_DOWN)
                    spawnTimeOutTimer -= Core.dt;
            }
        }

        protected virtual void OnCoreUpdatePaused()
        {

        }

        protected virtual void OnCoreUpdateUnPaused()
        {

        }

        /// <summary>
        /// Forgetting the enemy and zeroing the cooldown lets the next CanSpawnEnemy pass both its
        /// timeout and free-slot checks at once; the base BasicEnemy reacts to the same revive by
        /// going UNACTIVE.
        /// </summary>
        public void OnPlayerRevive()
        {
            spawnedEnemy = null;
            spawnTimeOutTimer = 0;
        }

        public virtual bool CanSpawnEnemy(EnemyType targetEnemyType, Vector3 playerPosition)
        {
            return BaseCanSpawnEnemy(targetEnemyType, playerPosition);
        }

        protected bool BaseCanSpawnEnemy(EnemyType targetEnemyType, Vector3 playerPosition)
        {
            if (spawnTimeOutTimer > 0)
                return false;

            // The player must sit inside a ring around the spawner: with spawnRange 40, a squared
            // distance under 10 * 10 = 100 is too close and over 40 * 40 = 1600 too far, so a
            // player 20 units away passes while one 5 or 45 units away does not.
            Vector3 distToPlayer = playerPosition - position;

            if (distToPlayer.sqrMagnitude < (spawnRange * 0.25f) * (spawnRange * 0.25f))
                return false;

            if (distToPlayer.sqrMagnitude > spawnRange * spawnRange)
                return false;

            if (Mathf.Abs(distToPlayer.y) > maxVerticalSpawnRange)
                return false;

            if (spawnOutOfSight && worldhandlerInstance.IsReallyInScreen(position))
                return false;

            bool hasEnemyType = false;
            bool enemyIsDead = false;

            // The type must be one this spawner can make and its single slot must be free: no
            // enemy yet, or the last one is UNACTIVE or STAND_DOWN, which also matches DORMANT as
            // the same enum value.
            for (int i = 0; i < spawnableEnemyTypes.Length; i++)
            {
                if (spawnableEnemyTypes[i] == targetEnemyType)
                {
                    hasEnemyType = true;
                    if (spawnedEnemy == null || spawnedEnemy.BasicState == BasicEnemy.BasicEnemyState.UNACTIVE || spawnedEnemy.BasicState == BasicEnemy.BasicEnemyState.STAND_DOWN)
                        enemyIsDead = true;
                }
            }

            return hasEnemyType && enemyIsDead;
        }


        /// <summary>
        /// Spawns enemy of given type, if possible.
        /// </summary>
        public virtual bool SpawnEnemy(EnemyType targetEnemyType, Vector3 playerPosition, bool forceSpawn = false)
        {
            // forceSpawn skips every CanSpawnEnemy check, the cooldown included, yet still
            // replaces the tracked enemy and restarts the cooldown.
            if (CanSpawnEnemy(targetEnemyType, playerPosition) || forceSpawn)
            {
                for (int e = 0; e < spawnableEnemies.Length; e++)
                {
                    if (spawnableEnemies[e].GetComponent<BasicEnemy>().EnemyType == targetEnemyType)
                    {
                        PoolableObjectToName enemyToSpawn = null;
                        for (int i = 0; i < enemies.Count; i++)
                        {
                            if (enemies[i].name == spawnableEnemies[e].name)
                            {
                                enemyToSpawn = enemies[i];
                                break;
                            }
                        }

                        if (enemyToSpawn != null)
                        {
                            // The enemy appears at the spawner's current transform and is started
                            // with no battle, so it is not marked as spawned in an encounter;
                            // InitFromSpawn runs Setup only on its first use.
                            IPoolable poolableEnemy = poolableInstantiator.GetPoolableFromPoolOrInstantiate(enemyToSpawn);
                            poolableEnemy.InitPoolable(transform.position, transform.rotation);
                            spawnedEnemy = poolableEnemy as BasicEnemy;
                            spawnedEnemy.InitFromSpawn(null);
                            spawnTimeOutTimer = spawnTimeOutDuration;
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
