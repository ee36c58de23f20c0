using Host;
using Reptile;
using Rewired;
using UnityEngine;
using Xunit;
using State = Reptile.Encounter.EncounterState;

namespace Reptile.Tests
{
    /// <summary>Each encounter kind from its start to success and to failure, through its state machine in the stage.</summary>
    public sealed class EncounterTests : System.IDisposable
    {
        private readonly GameSession session = new GameSession();
        private Player player;

        public void Dispose()
        {
            session.Dispose();
        }

        private void Reach(Encounter encounter, State state)
        {
            Assert.True(session.Wait(() => encounter.state == state), encounter.name + " is " + encounter.state + ", not " + state);
        }

        /// <summary>An encounter with its start trigger, away from the player's spawn.</summary>
        private static T Startable<T>(string name) where T : Encounter
        {
            return TestStage.Encounter<T>(name, new Vector3(0f, 0f, -6f));
        }

        /// <summary>The player steps into the encounter's start trigger once it is open, and back out once it has started (unless it placed the player itself).</summary>
        private void Enter(Encounter encounter)
        {
            Reach(encounter, State.OPEN);
            Vector3 was = player.transform.position;
            Step(encounter.transform.position);
            Reach(encounter, State.MAIN_EVENT);
            if (player.transform.position == encounter.transform.position)
            {
                player.motor.SetPositionTeleport(was);
            }
        }

        /// <summary>The player stands at the point, in whatever trigger is there, for a few physics steps.</summary>
        private void Step(Vector3 at)
        {
            player.motor.SetPositionTeleport(at);
            session.Host.Step(6);
        }

        /// <summary>A failed encounter gives the stage back and opens for another try; a won one closes for good.</summary>
        private void AssertFailed(Encounter encounter)
        {
            Reach(encounter, State.OPEN);
            Assert.False(encounter.CompletedEncounter());
        }

        private void AssertWon(Encounter encounter)
        {
            Reach(encounter, State.CLOSED);
            Assert.True(((EncounterProgress)TestStage.Progress.GetProgressableData(encounter.Uid)).completed);
        }

        private static GameObject Child(string name, Transform parent, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            return go;
        }

        private static GraffitiSpotFinisher Finisher(string name)
        {
            GraffitiSpotFinisher spot = TestStage.Spot<GraffitiSpotFinisher>(name, GraffitiSize.S, new Vector3(0f, 1f, 10f));
            spot.marker = Child("Marker", spot.transform, Vector3.up);
            return spot;
        }

        private CombatEncounter StartFight()
        {
            player = session.NewGame(TestStage.Start(() =>
            {
                Battle battle = TestStage.Add<Battle>("Battle", Vector3.zero);
                Child("CopSpot", Child("Cops", battle.transform, Vector3.zero).transform, new Vector3(0f, 0f, 3f));
                Serialized.Set(battle, "enemySpawnSets", new[] { new Battle.EnemySpawnSet { spawnHolder = battle.transform.Find("Cops"), enemyType = TestStage.CopPrefab().GetComponent<BasicEnemy>() } });
                CombatEncounter fight = Startable<CombatEncounter>("Fight");
                Serialized.Set(fight, "battle", battle, "instantOutro", true);
            }));
            CombatEncounter encounter = TestStage.Find<CombatEncounter>("Fight");
            Enter(encounter);
            return encounter;
        }

        [Fact]
        public void CombatEncounterIsWonByThePlayersTricksOnTheCopWhoseHitsCostHp()
        {
            CombatEncounter fight = StartFight();
            BasicEnemy cop = GameObject.Find("Battle").GetComponentInChildren<BasicEnemy>();

            // The cop walks up to the player and swings his baton: one HP and a knockback.
            Assert.True(session.Wait(() => player.HP < player.maxHP));
            Assert.Equal(player.maxHP - 1, player.HP);
            Assert.Same(player.knockbackAbility, player.ability);

            // On skates (a hit or a landed trick leaves him on foot), the player tricks whenever the cop is in reach.
            for (int i = 0; i < 600 && fight.state == State.MAIN_EVENT; i++)
            {
                if (player.ability == null)
                {
                    KeyCode key = player.moveStyle == MoveStyle.ON_FOOT ? KeyCode.C : KeyCode.Q;
                    if (key == KeyCode.C || Vector3.Distance(cop.transform.position, player.transform.position) < 2.5f)
                    {
                        ReInput.controllers.Keyboard.Press(key);
                    }
                }
                session.Host.Step(5);
            }
            Assert.True(cop.IsDead());
            AssertWon(fight);
        }

        [Fact]
        public void EncounterIsFailedWhenThePlayerDiesAndItsEnemiesAreCleared()
        {
            CombatEncounter fight = StartFight();
            // Down to his last HP, the player is killed by the cop's swing.
            player.HP = 1;
            Assert.True(session.Wait(() => player.ability == player.dieAbility));
            AssertFailed(fight);
            Assert.Null(GameObject.Find("Battle").GetComponentInChildren<BasicEnemy>());
            Assert.False(((EncounterProgress)TestStage.Progress.GetProgressableData("Fight")).currentlyActive);
        }

        [Fact]
        public void RaceIsWonByThePlayersFinishingGraffitiAndLostToARivals()
        {
            player = session.NewGame(TestStage.Start(() =>
            {
                RaceEncounter race = Startable<RaceEncounter>("Race");
                race.graffitiSpot = Finisher("Finish");
                race.checkpoints = new Collider[] { Child("Checkpoint", null, new Vector3(5f, 0f, 0f)).AddComponent<BoxCollider>() };
                race.checkpoints[0].isTrigger = true;
                race.mustHitAllCheckpoints = true;
                race.outroDelay = 0.2f;
                // A rival of the Franks, racing from far behind the start along a path that ends at the finish's paint position.
                GameObject path = Child("RivalPath", null, Vector3.zero);
                Child("ToFinish", path.transform, race.graffitiSpot.GetGraffitiSpotPlayerPos()).AddComponent<PlayerAIWaypoint>();
                race.racers = new[] { new Racer { character = Characters.girl1, crew = Crew.FRANKS, moveStyle = MoveStyle.SKATEBOARD,
                    spawner = Child("RivalStart", null, new Vector3(3f, 0f, -30f)).transform, path = path.AddComponent<PlayerAIPath>() } };
            }));
            RaceEncounter race = TestStage.Find<RaceEncounter>("Race");
            GraffitiSpotFinisher finish = race.graffitiSpot;

            // The rival reaches the finish first and paints it: its piece loses the race.
            Enter(race);
            Assert.True(session.Wait(() => race.state != State.MAIN_EVENT));
            Assert.Equal(State.MAIN_EVENT_FAILED_DECAY, race.state);
            AssertFailed(race);

            // Passing the checkpoint (the player now respawns there) and painting the finish wins.
            Enter(race);
            Step(race.checkpoints[0].transform.position);
            Assert.Equal(race.checkpoints[0].transform, race.GetRespawner());
            TestStage.Paint(session, player, finish);
            AssertWon(race);
        }

        [Fact]
        public void ScoreEncounterIsLostWhenTimeRunsOutAndWonAtTheTargetScore()
        {
            player = session.NewGame(TestStage.Start(() =>
            {
                ScoreEncounter challenge = Startable<ScoreEncounter>("Challenge");
                challenge.timeLimit = 1f;
                challenge.targetScore = 500;
            }));
            ScoreEncounter challenge = TestStage.Find<ScoreEncounter>("Challenge");
            Enter(challenge);
            Assert.True(Object.FindObjectOfType<GameplayUI>().challengeGroup.activeSelf);
            AssertFailed(challenge);
            Assert.False(Object.FindObjectOfType<GameplayUI>().challengeGroup.activeSelf);

            Enter(challenge);
            // The panel shows the score being made, the running combo's included.
            player.DoTrick(Player.TrickType.SOFT_CORNER);
            session.Host.Step(2);
            Assert.Equal("100", Object.FindObjectOfType<GameplayUI>().totalScoreLabel.text);
            player.DoTrick(Player.TrickType.GROUND_BOOST);
            AssertWon(challenge);
        }

        [Fact]
        public void ComboEncounterIsLostAtAFailTriggerAndWonByAComboMeetingItsRequirements()
        {
            player = session.NewGame(TestStage.Start(() =>
            {
                ComboEncounter combo = Startable<ComboEncounter>("Combo");
                combo.trackSetup = Child("Track", null, Vector3.zero);
                // The start trigger round the spawner, a checkpoint to one side and a fail trigger to the other.
                foreach ((string trigger, float x) in new[] { ("startTrigger", 0f), ("checkpointTrigger", 4f), ("failTrigger", -4f) })
                {
                    Child(trigger, combo.trackSetup.transform, new Vector3(x, 0f, 3f)).AddComponent<BoxCollider>().isTrigger = true;
                }
                Child("spawner", combo.trackSetup.transform, new Vector3(0f, 0f, 3f));
                combo.scoreRequired = 300;
                combo.tricksRequired = 2;
                combo.cornersRequired = 1;
            }));
            ComboEncounter combo = TestStage.Find<ComboEncounter>("Combo");
            Collider checkpoint = combo.trackSetup.transform.Find("checkpointTrigger").GetComponent<Collider>();
            Reach(combo, State.OPEN);
            Assert.False(combo.trackSetup.activeSelf);

            Enter(combo);
            Assert.True(combo.trackSetup.activeSelf);
            Assert.Equal(new Vector3(0f, 0f, 3f), player.transform.position);
            // Standing in the start area keeps the challenge waiting for the player's combo.
            session.Host.Step(180);
            Assert.Equal(State.MAIN_EVENT, combo.state);
            Step(combo.trackSetup.transform.Find("failTrigger").position);
            AssertFailed(combo);

            Enter(combo);
            Step(checkpoint.transform.position);
            player.DoTrick(Player.TrickType.SOFT_CORNER);
            player.DoTrick(Player.TrickType.GRIND_START);
            player.LandCombo();
            AssertWon(combo);
        }

        [Fact]
        public void DreamEncounterPlaysItsMusicAndIsWonByPaintingItsSpot()
        {
            player = session.NewGame(TestStage.Start(() =>
            {
                DreamEncounter dream = Startable<DreamEncounter>("Dream");
                dream.graffitiSpot = Finisher("DreamSpot");
                // The scene wires the spot's finish to the dream's end.
                dream.graffitiSpot.onFinish.AddListener(() => dream.SetEncounterState(State.MAIN_EVENT_SUCCES_DECAY));
            }));
            DreamEncounter dream = TestStage.Find<DreamEncounter>("Dream");
            GraffitiSpotFinisher spot = dream.graffitiSpot;
            Reach(dream, State.OPEN);
            Assert.False(spot.gameObject.activeSelf);
            float farClip = player.cam.GetComponent<Camera>().farClipPlane;

            Enter(dream);
            Assert.True(spot.gameObject.activeSelf);
            Assert.Equal(1500f, player.cam.GetComponent<Camera>().farClipPlane);
            TestStage.Paint(session, player, spot);
            AssertWon(dream);
            Assert.Equal(farClip, player.cam.GetComponent<Camera>().farClipPlane);
            Assert.False(spot.gameObject.activeSelf);
        }

        [Fact]
        public void FloorIsLavaSendsThePlayerBackOnTheFloorAndIsWonAtTheLastTracksSpot()
        {
            player = session.NewGame(TestStage.Start(() =>
            {
                FloorIsLavaEncounter lava = Startable<FloorIsLavaEncounter>("Lava");
                lava.trackSetups = new GameObject[2];
                for (int i = 0; i < 2; i++)
                {
                    lava.trackSetups[i] = Child("Track" + i, null, new Vector3(0f, 5f, 20f * i));
                    Child("spawner", lava.trackSetups[i].transform, Vector3.zero);
                    // The track's platform, and its spot painted from the spawner.
                    Child("Platform", lava.trackSetups[i].transform, new Vector3(0f, -0.5f, 0f)).AddComponent<BoxCollider>().size = new Vector3(4f, 1f, 4f);
                    TestStage.Spot<GraffitiSpot>("LavaSpot" + i, GraffitiSize.S, lava.trackSetups[i].transform.position + new Vector3(0f, 1f, -1f), lava.trackSetups[i].transform);
                }
            }));
            FloorIsLavaEncounter lava = TestStage.Find<FloorIsLavaEncounter>("Lava");
            Enter(lava);
            Assert.True(lava.trackSetups[0].activeSelf && !lava.trackSetups[1].activeSelf);
            Assert.Equal(new Vector3(0f, 5f, 0f), player.transform.position);
            // Run off the platform and down on the floor, the player is sent back to the track's spawner.
            PlayerTests.Hold(session, KeyCode.W, 20);
            Assert.True(session.Wait(() => player.transform.position == new Vector3(0f, 5f, 0f), 3));

            TestStage.Paint(session, player, lava.trackSetups[0].GetComponentInChildren<GraffitiSpot>());
            Assert.True(session.Wait(() => lava.trackSetups[1].activeSelf));
            Assert.False(lava.trackSetups[0].activeSelf);
            Assert.Equal(new Vector3(0f, 5f, 20f), player.transform.position);

            TestStage.Paint(session, player, lava.trackSetups[1].GetComponentInChildren<GraffitiSpot>());
            AssertWon(lava);
        }

        [Fact]
        public void EncounterSavedWhileRunningStartsAgainWhenTheGameIsLoaded()
        {
            System.Action build = () => Startable<ScoreEncounter>("Challenge").timeLimit = 60f;
            player = session.NewGame(TestStage.Start(build));
            Enter(TestStage.Find<ScoreEncounter>("Challenge"));
            session.Flush();

            player = session.NewGame(TestStage.Start(build), false);
            ScoreEncounter challenge = TestStage.Find<ScoreEncounter>("Challenge");
            Assert.True(challenge.state == State.INTRO || challenge.state == State.MAIN_EVENT, challenge.state.ToString());
        }
    }
}
