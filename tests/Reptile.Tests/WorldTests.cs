using System;
using Host;
using Reptile;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Reptile.Tests
{
    /// <summary>
    /// The start stage loaded as the engine loads it, holding the objects a test puts in its scene
    /// (built before the stage's objects wake, so the scene objects register as in a real stage).
    /// </summary>
    internal static class TestStage
    {
        /// <summary>The start stage holding what build makes.</summary>
        public static Action<Stage> Start(Action build)
        {
            return stage =>
            {
                if (stage == Content.StartStage)
                {
                    build();
                }
            };
        }

        /// <summary>A scene object with its serialized fields as a saved scene holds them, under the given save uid.</summary>
        public static T Add<T>(string uid, Vector3 position, Transform parent = null) where T : Component
        {
            GameObject go = new GameObject(uid);
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            T component = Serialized.FillData(go.AddComponent<T>());
            if (component is AProgressable)
            {
                Serialized.Set(component, "uid", uid);
            }
            return component;
        }

        public static T Find<T>(string name) where T : Component
        {
            return GameObject.Find(name).GetComponent<T>();
        }

        /// <summary>
        /// A cop as its prefab holds him: his parts, a sprayed look and one material set; the agent that walks him, his body
        /// (a trigger the player's hitboxes touch) and a baton whose hitbox reaches from 0.25 m to 1.75 m ahead. He never draws a gun.
        /// </summary>
        public static GameObject CopPrefab()
        {
            return Engine.CreatePrefab(() =>
            {
                GameObject go = new GameObject("Cop");
                SkinnedMeshRenderer sprayed = new GameObject("Sprayed").AddComponent<SkinnedMeshRenderer>();
                sprayed.transform.SetParent(go.transform, false);
                Animator animator = go.AddComponent<Animator>();
                animator.runtimeAnimatorController = new RuntimeAnimatorController();
                EnemyAnimations animations = go.AddComponent<EnemyAnimations>();
                Serialized.Set(animations, "animator", animator, "enemyAnimationInfos", go.AddComponent<BasicCopAnimInfo>());
                EnemyNavmeshMovement movement = Serialized.Fill(Serialized.Set(go.AddComponent<EnemyNavmeshMovement>(), "navMeshAgent", go.AddComponent<NavMeshAgent>()));
                CapsuleCollider body = go.AddComponent<CapsuleCollider>();
                body.isTrigger = true;
                body.center = Vector3.up;
                BoxCollider swing = new GameObject("BatonHitbox").AddComponent<BoxCollider>();
                swing.isTrigger = true;
                swing.center = new Vector3(0f, 1f, 1f);
                swing.size = new Vector3(1f, 2f, 1.5f);
                swing.transform.SetParent(go.transform, false);
                EnemyMeleeWeapon baton = Serialized.Set(go.AddComponent<EnemyMeleeWeapon>(), "hitbox", swing.gameObject, "maxAttackRange", 6f,
                    "attackInterval", 3f, "preAttackDuration", 0.5f, "attackDuration", 0.2f, "attackRecovery", 0.5f);
                BasicCop cop = go.AddComponent<BasicCop>();
                Serialized.Set(cop, "enemyType", EnemyType.BASICCOP, "sprayedVisual", sprayed, "animations", animations, "navmeshMovement", movement,
                    "hitBoxResponse", Serialized.Fill(go.AddComponent<EnemyHitResponse>()), "meleeWeapon", Serialized.Fill(baton), "changeToDrawGunInEncounter", 0f,
                    "materialSets", new[] { new BasicCop.MaterialSet { normalMat = Art.Blank<Material>("Cop"), corruptMat = Art.Blank<Material>("CopCorrupt") } });
                Serialized.Fill(cop);
                return go;
            });
        }

        /// <summary>A graffiti spot of the size, its trigger round its paint position (one unit in front of it and one down).</summary>
        public static T Spot<T>(string uid, GraffitiSize size, Vector3 position, Transform parent = null) where T : GraffitiSpot
        {
            T spot = Add<T>(uid, position, parent);
            spot.size = size;
            Trigger(spot, Vector3.one * 2f, new Vector3(0f, -1f, 1f));
            return spot;
        }

        /// <summary>A trigger box of the given size on the object, as its scene gives it: the player's contacts reach it.</summary>
        public static BoxCollider Trigger(Component on, Vector3 size, Vector3 center = default)
        {
            BoxCollider trigger = on.gameObject.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = size;
            trigger.center = center;
            return trigger;
        }

        /// <summary>An encounter with its start trigger (a metre's box).</summary>
        public static T Encounter<T>(string uid, Vector3 position) where T : Encounter
        {
            T encounter = Add<T>(uid, position);
            Trigger(encounter, Vector3.one);
            return encounter;
        }

        /// <summary>The player comes to the spot's paint position (its trigger's contact begins) and presses Spray (F): the painting starts.</summary>
        public static void Spray(GameSession session, Player player, GraffitiSpot spot)
        {
            player.SetPosAndRotHard(spot.GetGraffitiSpotPlayerPos(), Quaternion.LookRotation(-spot.transform.forward));
            session.Host.Step(3);
            PlayerTests.Press(session, KeyCode.F);
            Assert.True(player.inGraffitiGame);
        }

        /// <summary>The player sprays the small spot and waits until the graffiti ability's painting is done.</summary>
        public static void Paint(GameSession session, Player player, GraffitiSpot spot)
        {
            Spray(session, player, spot);
            Assert.Same(player.pseudoGraffitiAbility, player.ability);
            Assert.True(session.Wait(() => !player.inGraffitiGame));
        }

        public static StageProgress Progress => Core.Instance.SaveManager.CurrentSaveSlot.GetCurrentStageProgress();
    }

    /// <summary>The stage's world: scene objects set up with their saved progress, graffiti spots, the police.</summary>
    public class WorldTests
    {
        [Fact]
        public void StageSetupRegistersSceneObjectsAndRestoresTheirSavedProgress()
        {
            using GameSession session = new GameSession();
            Action build = () =>
            {
                TestStage.Add<GraffitiSpot>("Spot", new Vector3(5f, 0f, 0f));
                TestStage.Encounter<ScoreEncounter>("Fight", new Vector3(-5f, 0f, 0f)).targetScore = 0;
                // Street life: a stage chunk round the start holding a cluster whose pedestrian walks its path.
                StageChunk chunk = TestStage.Add<StageChunk>("Chunk", Vector3.zero);
                TestStage.Trigger(chunk, Vector3.one * 50f);
                StreetLifeCluster cluster = TestStage.Add<StreetLifeCluster>("Cluster", new Vector3(10f, 0f, 10f), chunk.transform);
                Transform path = new GameObject("Path").transform;
                new GameObject("From").transform.SetParent(path, false);
                new GameObject("To").transform.SetParent(path, false);
                path.GetChild(0).position = new Vector3(10f, 0f, 10f);
                path.GetChild(1).position = new Vector3(20f, 0f, 10f);
                Pedestrian walker = TestStage.Add<Pedestrian>("Walker", new Vector3(10f, 0f, 10f), cluster.transform);
                TestStage.Trigger(walker, Vector3.one);
                walker.gameObject.AddComponent<MoveAlongPoints>().path = path;
            };
            session.NewGame(TestStage.Start(build));
            GraffitiSpot spot = TestStage.Find<GraffitiSpot>("Spot");
            ScoreEncounter fight = TestStage.Find<ScoreEncounter>("Fight");
            SceneObjectsRegister register = WorldHandler.instance.SceneObjectsRegister;
            Assert.Contains(spot, register.grafSpots);
            Assert.Contains(fight, register.gameplayEvents);
            Assert.True(TestStage.Progress.HasProgressableData("Spot") && TestStage.Progress.HasProgressableData("Fight"));
            Assert.True(session.Wait(() => fight.state == Encounter.EncounterState.OPEN));
            // In a new game nobody is wanted: the cluster near the player stays on and its pedestrian walks from the path's start.
            Transform walker = GameObject.Find("Walker").transform;
            Assert.True(session.Wait(() => walker.position.x > 11f));
            Assert.True(TestStage.Find<StreetLifeCluster>("Cluster").gameObject.activeSelf);
            Assert.Equal(10f, walker.position.z, 3);

            // The spot is claimed and the encounter won (its target is met at once).
            spot.SetToPlayerGraffiti();
            WorldHandler.instance.GetCurrentPlayer().motor.SetPositionTeleport(fight.transform.position);
            Assert.True(session.Wait(() => fight.state == Encounter.EncounterState.CLOSED));
            session.Flush();

            session.NewGame(TestStage.Start(build), false);
            spot = TestStage.Find<GraffitiSpot>("Spot");
            fight = TestStage.Find<ScoreEncounter>("Fight");
            Assert.True(spot.ClaimedByPlayableCrew() && spot.IsFinished());
            Assert.True(fight.CompletedEncounter());
            Assert.Equal(Encounter.EncounterState.CLOSED, fight.state);
        }

        [Fact]
        public void GraffitiSpotPaintedByThePlayerChangesCrewGivesRepAndIsSaved()
        {
            using GameSession session = new GameSession();
            Player player = session.NewGame(TestStage.Start(() =>
            {
                TestStage.Spot<GraffitiSpot>("Spot", GraffitiSize.S, new Vector3(0f, 1f, 2f));
            }));
            GraffitiSpot spot = TestStage.Find<GraffitiSpot>("Spot");
            int rep = TestStage.Progress.reputation;

            TestStage.Paint(session, player, spot);

            Assert.True(spot.ClaimedByPlayableCrew() && spot.IsFinished());
            Assert.Equal(rep + GraffitiSpot.GetREP(GraffitiSize.S), TestStage.Progress.reputation);
            GraffitiSpotProgress saved = (GraffitiSpotProgress)TestStage.Progress.GetProgressableData("Spot");
            Assert.Equal(Crew.PLAYERS, saved.bottomCrew);
            Assert.Equal(spot.GraffitiArtInfo.FindByCharacter(player.character).title, saved.bottomGraffitiArt);

            // Painted again by the player's crew, it gives no more REP.
            spot.allowRedo = true;
            TestStage.Paint(session, player, spot);
            Assert.Equal(rep + GraffitiSpot.GetREP(GraffitiSize.S), TestStage.Progress.reputation);
        }

        [Fact]
        public void SprayAtAnMSpotOpensTheGraffitiGameWhoseGesturesPaintThePieceKeptAfterARestart()
        {
            using GameSession session = new GameSession();
            Action build = () => TestStage.Spot<GraffitiSpot>("Spot", GraffitiSize.M, new Vector3(0f, 1f, 2f));
            Player player = session.NewGame(TestStage.Start(build));
            GraffitiSpot spot = TestStage.Find<GraffitiSpot>("Spot");
            int rep = TestStage.Progress.reputation;

            TestStage.Spray(session, player, spot);
            GraffitiGame game = UnityEngine.Object.FindObjectOfType<GraffitiGame>();
            Assert.NotNull(game);
            Assert.Null(player.ability);

            // A stroke (a direction key held) toward a target no unlocked piece starts with hits nothing: the line stays at the centre target.
            Stroke(session, KeyCode.D);
            Assert.Single(game.GetComponentsInChildren<LineRenderer>());
            // A new game's piece of size M is the players' first: from the centre up, right, down, left and back to the centre.
            foreach (KeyCode key in new[] { KeyCode.W, KeyCode.D, KeyCode.S, KeyCode.A, KeyCode.D })
            {
                Stroke(session, key);
            }
            Assert.Equal(6, game.GetComponentsInChildren<LineRenderer>().Length);
            Assert.True(session.Wait(() => !player.inGraffitiGame));
            Assert.True(spot.ClaimedByPlayableCrew() && spot.IsFinished());
            Assert.Equal(rep + GraffitiSpot.GetREP(GraffitiSize.M), TestStage.Progress.reputation);
            Assert.Equal(GraffitiArt.Titles.playersGraf_M0, ((GraffitiSpotProgress)TestStage.Progress.GetProgressableData("Spot")).bottomGraffitiArt);
            session.Flush();

            session.NewGame(TestStage.Start(build), false);
            spot = TestStage.Find<GraffitiSpot>("Spot");
            Assert.True(spot.ClaimedByPlayableCrew() && spot.IsFinished());
        }

        /// <summary>A graffiti game's stroke: a direction key held a few frames, then the spray's wait after a hit.</summary>
        private static void Stroke(GameSession session, KeyCode key)
        {
            PlayerTests.Hold(session, key, 5);
            session.Host.Step(15);
        }

        [Fact]
        public void WantedLevelRisesWithCrimesPoliceSpawnFromTheTubeAndFallsBackInAnEncounter()
        {
            using GameSession session = new GameSession();
            Player player = session.NewGame(TestStage.Start(() =>
            {
                TestStage.Spot<GraffitiSpot>("Wall", GraffitiSize.S, new Vector3(0f, 1f, 2f)).allowRedo = true;
                PoliceTubeSpawner tube = TestStage.Add<PoliceTubeSpawner>("Tube", new Vector3(20f, 0f, 0f));
                Serialized.Set(tube, "spawnableEnemies", new[] { TestStage.CopPrefab() }, "poolableInstantiator", tube.gameObject.AddComponent<PoolableInstantiator>(),
                    "spawnRange", 40f, "maxVerticalSpawnRange", 10f);
                TestStage.Encounter<ScoreEncounter>("Challenge", new Vector3(-5f, 0f, 0f)).targetScore = 1000;
            }));
            WantedManager wanted = WantedManager.instance;
            PoliceTubeSpawner tube = TestStage.Find<PoliceTubeSpawner>("Tube");

            GraffitiSpot wall = TestStage.Find<GraffitiSpot>("Wall");

            // Until the story lets the police into the stage, a piece painted counts no crime.
            TestStage.Paint(session, player, wall);
            Assert.Equal(0, Core.Instance.SaveManager.CurrentSaveSlot.crimeCount);
            TestStage.Progress.policeAllowed = true;
            session.Host.Step();

            // Each small piece is a small vandalism: two stay under the first star; the third makes the player wanted.
            TestStage.Paint(session, player, wall);
            TestStage.Paint(session, player, wall);
            Assert.False(wanted.Wanted);
            TestStage.Paint(session, player, wall);
            Assert.True(wanted.Wanted);
            Assert.Equal(1, wanted.WantedStars);
            Assert.Equal(11, Core.Instance.SaveManager.CurrentSaveSlot.crimeCount);

            // The next heat tick sends a cop up the tube.
            Assert.True(session.Wait(() => tube.SpawnedEnemy != null));
            Assert.Equal(PoliceTubeSpawner.TubeState.UPTOSPAWN, tube.State);
            Assert.Equal(tube.transform.position, tube.SpawnedEnemy.transform.position);

            // A challenge started ends the chase: stars and the saved count go back to zero.
            WorldHandler.instance.GetCurrentPlayer().motor.SetPositionTeleport(TestStage.Find<ScoreEncounter>("Challenge").transform.position);
            Assert.True(session.Wait(() => !wanted.Wanted));
            Assert.Equal(0, wanted.WantedStars);
            Assert.Equal(0, Core.Instance.SaveManager.CurrentSaveSlot.crimeCount);
        }
    }
}
