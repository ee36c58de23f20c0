using System;
using System.Linq;
using Host;
using Reptile;
using Rewired;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using Xunit;

namespace Reptile.Tests
{
    /// <summary>The player as WorldHandler and StageManager set it up in the start stage, driven by its input and abilities.</summary>
    public class PlayerTests
    {
        /// <summary>A new game's player, standing on the stage's floor.</summary>
        private static Player Spawn(GameSession game, Action<Stage> build = null)
        {
            Player player = game.NewGame(build);
            Assert.True(player.IsGrounded());
            return player;
        }

        [Fact]
        public void ANewGamesPlayerStandsOnItsTower_AndAWalkAndJumpOffItLandsOnTheFloorAndWinsIronLegs()
        {
            using GameSession game = new GameSession();
            // The start point on top of a solid 40 m tower; at 40.4 m the fall's last step starts above the floor's probe reach and ends below it.
            Player player = game.NewGame(stage =>
            {
                GameObject.Find("PlayerSpawner").transform.position = new Vector3(0f, 40.4f, 0f);
                TestStage.Add<BoxCollider>("Tower", new Vector3(0f, 20.2f, 0f)).size = new Vector3(4f, 40.4f, 4f);
            });
            game.Host.Step(300);
            Assert.True(player.IsGrounded());
            Assert.Equal(40.4f, player.transform.position.y, 3);

            ReInput.controllers.Keyboard.SetKey(KeyCode.W, true);
            game.Host.Step(6);
            Press(game, KeyCode.Space);
            Assert.True(game.Wait(() => player.IsGrounded() && player.transform.position.z > 2f));
            ReInput.controllers.Keyboard.SetKey(KeyCode.W, false);
            Assert.Equal(0f, player.transform.position.y, 3);
            Assert.True(Steamworks.SteamUserStats.GetAchievement("ACH_IRONLEGS", out bool ironLegs) && ironLegs);
        }

        internal static void Hold(GameSession game, KeyCode key, int frames)
        {
            ReInput.controllers.Keyboard.SetKey(key, true);
            game.Host.Step(frames);
            ReInput.controllers.Keyboard.SetKey(key, false);
        }

        internal static void Press(GameSession game, KeyCode key)
        {
            // Polled in the frame, read by the next fixed step (one frame in six has none).
            ReInput.controllers.Keyboard.Press(key);
            game.Host.Step(3);
        }

        [Fact]
        public void AirTricksBuildACombo_LandingScoresIt_AndBoostSpendsCharge()
        {
            using GameSession game = new GameSession();
            Player player = Spawn(game);
            // Before any combo the pause menu shows a best combo of 0, not a blank.
            Assert.Equal("0", PausedBestCombo(game));
            Press(game, KeyCode.Escape);
            Press(game, KeyCode.Space);
            Press(game, KeyCode.Q);
            Assert.Same(player.airTrickAbility, player.ability);
            game.Host.Step(60);
            Press(game, KeyCode.E);
            game.Host.Step(60);
            Assert.Equal(2, player.tricksInCombo);
            Assert.Equal(2f, player.scoreMultiplier);
            Assert.Equal(0f, player.score);

            // Landed on the floor: outside any trick the combo runs out and is banked as base score times multiplier.
            Assert.True(game.Wait(() => player.IsGrounded()));
            game.Host.Step(60);
            Assert.False(player.IsComboing());
            Assert.Equal((200 + 200) * 2, player.score);
            Assert.Equal(2, player.tricksInLastCombo);
            Assert.Equal(800f, TestStage.Progress.highestCombo);

            float charge = player.boostCharge;
            Hold(game, KeyCode.LeftShift, 60);
            Assert.Same(player.boostAbility, player.ability);
            Assert.Equal(player.boostSpeed, player.GetForwardSpeed(), 3);
            Assert.InRange(player.boostCharge, charge - player.boostChargeUsePerSecond, charge - player.boostChargeUsePerSecond * 0.5f);

            // The landed combo is the stage's best in the pause menu, also after a restart.
            Assert.Equal("800", PausedBestCombo(game));
            game.NewGame(null, false);
            Assert.Equal("800", PausedBestCombo(game));
        }

        /// <summary>The stage's best combo as the pause menu (opened by Escape) shows it.</summary>
        private static string PausedBestCombo(GameSession game)
        {
            Press(game, KeyCode.Escape);
            return Serialized.Get<TMPro.TextMeshProUGUI>(UnityEngine.Object.FindObjectOfType<PauseMenu>(), "highestComboValueText").text;
        }

        [Fact]
        public void AJumpPressedAgainInTheAirIsAnAirDash()
        {
            using GameSession game = new GameSession();
            Player player = Spawn(game);
            Press(game, KeyCode.Space);
            Assert.True(player.GetVelocity().y > 0f);
            game.Host.Step(6);
            Press(game, KeyCode.Space);
            Assert.Same(player.airDashAbility, player.ability);
            Assert.False(player.airDashAbility.haveAirDash);
        }

        [Fact]
        public void RunningThenPullingBackQuickTurnsThePlayerTheOtherWay()
        {
            using GameSession game = new GameSession();
            Player player = Spawn(game);
            Hold(game, KeyCode.W, 60);
            Vector3 run = player.dir;
            ReInput.controllers.Keyboard.SetKey(KeyCode.S, true);
            game.Host.Step(3);
            Assert.Same(player.quickTurnAbility, player.ability);
            Assert.Equal(-run, player.dir);
            game.Host.Step(60);
            ReInput.controllers.Keyboard.SetKey(KeyCode.S, false);
            Assert.True(Vector3.Dot(player.GetVelocity(), -run) > player.stats.runSpeed * 0.9f);
        }

        [Fact]
        public void ABMXOnlyGateRefusesThePlayerOnFootAndOpensForABMXRider()
        {
            using GameSession game = new GameSession();
            Player player = game.NewGame(TestStage.Start(() =>
            {
                BMXOnlyGateway gate = Serialized.Fill(Piece<BMXOnlyGateway>("Gate", new Vector3(0f, 0f, 1f)));
                gate.GetComponent<BoxCollider>().size = new Vector3(3f, 2f, 3f);
            }));
            BMXOnlyGateway gate = TestStage.Find<BMXOnlyGateway>("Gate");
            Assert.True(game.Wait(() => gate.redLight.activeSelf));
            Assert.True(gate.door != null);

            // With a BMX as the gear, taken out.
            player.SetCurrentMoveStyleEquipped(MoveStyle.BMX);
            Press(game, KeyCode.C);
            Assert.True(game.Wait(() => gate.greenLight.activeSelf));
            Assert.True(game.Wait(() => gate.door == null));
        }

        [Fact]
        public void LocksTheStoryPutsOnThePlayerAreKeptAfterARestart()
        {
            using GameSession game = new GameSession();
            Action<Stage> build = TestStage.Start(() =>
            {
                ProgressObject start = Serialized.FillData(Piece<ProgressObject>("StoryStart", new Vector3(0f, 0f, 4f)));
                Serialized.Set(start, "uid", "progress-story-start");
                start.OnTrigger.AddListener(start.SetPlayerStartStory);
            });
            Player player = game.NewGame(build);
            Hold(game, KeyCode.W, 60);
            Assert.True(game.Wait(() => player.phoneLocked));
            Assert.True(player.boostAbility.locked && player.switchToEquippedMovestyleLocked);
            // Seated there; pushed forward after a second, the player stands up and walks on.
            Assert.Same(player.sitAbility, player.ability);
            game.Host.Step(50);
            Hold(game, KeyCode.W, 30);
            Assert.Null(player.ability);
            Assert.True(player.GetForwardSpeed() > 1f);
            game.Flush();

            player = game.NewGame(build, false);
            Assert.True(player.phoneLocked && player.boostAbility.locked && player.pseudoGraffitiAbility.locked && player.switchToEquippedMovestyleLocked);
            // Locked out of the boost, the boost key does nothing.
            Hold(game, KeyCode.LeftShift, 30);
            Assert.NotSame(player.boostAbility, player.ability);
        }

        [Fact]
        public void HeldMoveInputRunsThePlayerAlongTheCameraAndTheCameraFollowsBehind()
        {
            using GameSession game = new GameSession();
            Player player = Spawn(game);
            Hold(game, KeyCode.W, 60);
            Assert.Equal(player.stats.runSpeed, player.GetForwardSpeed(), 3);
            Transform cam = player.cam.transform;
            Vector3 behind = player.transform.position - cam.position;
            Assert.True(Vector3.Dot(Vector3.ProjectOnPlane(behind, Vector3.up).normalized, player.dir) > 0.99f);
            Assert.InRange(Vector3.ProjectOnPlane(behind, Vector3.up).magnitude, player.cam.dragDistanceDefault, player.cam.dragDistanceMax + 0.01f);

            // Right turns the player toward the camera's right; the camera is dragged along at its distance.
            Vector3 right = Vector3.ProjectOnPlane(cam.right, Vector3.up).normalized;
            Hold(game, KeyCode.D, 30);
            Assert.True(Vector3.Dot(player.dir, right) > 0.9f);
            Assert.InRange(Vector3.ProjectOnPlane(player.transform.position - cam.position, Vector3.up).magnitude, player.cam.dragDistanceDefault, player.cam.dragDistanceMax + 0.01f);
        }

        /// <summary>Runs, then slides; the slide's loop sound comes from the current move style's sound collection.</summary>
        private static AudioClip SlideLoop(GameSession game, Player player)
        {
            ReInput.controllers.Keyboard.SetKey(KeyCode.W, true);
            Hold(game, KeyCode.LeftControl, 40);
            ReInput.controllers.Keyboard.SetKey(KeyCode.W, false);
            Assert.Same(player.slideAbility, player.ability);
            AudioClip clip = player.playerMovementLoopAudioSource.clip;
            game.Host.Step(90);
            return clip;
        }

        [Fact]
        public void SwitchingMoveStyleShowsTheGearAndPlaysItsSounds()
        {
            using GameSession game = new GameSession();
            Player player = Spawn(game);
            // A new slot's gear: inline skates, carried on the back while on foot.
            Assert.Equal(MoveStyle.INLINE, player.moveStyleEquipped);
            GameObject skate = player.characterVisual.moveStyleProps.skateR;
            Assert.False(skate.activeSelf);
            Assert.Equal("MoveStyle_0_Default/slideLoop", SlideLoop(game, player).name);

            Press(game, KeyCode.C);
            Assert.Same(player.switchMoveStyleAbility, player.ability);
            Assert.Equal(MoveStyle.INLINE, player.moveStyle);
            Assert.True(skate.activeSelf);
            game.Host.Step(90);
            Assert.Equal("MoveStyle_3_Inline/slideLoop", SlideLoop(game, player).name);

            // A switch in a run whose stick is let go stops the run; a later one with the stick held keeps it.
            Hold(game, KeyCode.W, 60);
            Press(game, KeyCode.C);
            game.Host.Step(60);
            ReInput.controllers.Keyboard.SetKey(KeyCode.W, true);
            game.Host.Step(60);
            float speed = player.GetForwardSpeed();
            Press(game, KeyCode.C);
            game.Host.Step(38);
            Assert.Same(player.switchMoveStyleAbility, player.ability);
            Assert.True(player.GetForwardSpeed() >= speed);
            ReInput.controllers.Keyboard.SetKey(KeyCode.W, false);
        }

        [Fact]
        public void AHitCostsHpAndKnocksBack_AtZeroTheDieAbilityBringsUpTheDieMenu_WhoseRestartIsAtTheRespawnerReached()
        {
            using GameSession game = new GameSession();
            // A respawner ahead, its trigger box on a child, as a scene holds it: the player runs through it.
            Player player = game.NewGame(TestStage.Start(() =>
            {
                PlayerSpawner respawner = TestStage.Add<PlayerSpawner>("Respawner", new Vector3(0f, 0f, 6f));
                respawner.isRespawner = true;
                Transform box = new GameObject("RespawnerTrigger").transform;
                box.SetParent(respawner.transform, false);
                TestStage.Trigger(box, new Vector3(4f, 2f, 2f));
            }));
            Hold(game, KeyCode.W, 90);
            player.GetHit(1, Vector3.forward, KnockbackAbility.KnockbackType.FAR);
            Assert.Equal(player.maxHP - 1, player.HP);
            Assert.Same(player.knockbackAbility, player.ability);
            // Landed on the floor, the far knockback lasts its two seconds.
            game.Host.Step(130);
            Assert.Null(player.ability);

            player.GetHit(player.HP, Vector3.forward, KnockbackAbility.KnockbackType.FAR);
            Assert.Equal(0, player.HP);
            Assert.Same(player.dieAbility, player.ability);
            game.Host.Step(400);
            DieMenu die = UnityEngine.Object.FindObjectOfType<DieMenu>();
            Assert.True(die.IsEnabled);
            Assert.StartsWith("[Prelude] RestartButton", GameHost.Screen());

            // Restart: the player comes back whole at the respawner reached, with no error logged.
            System.Collections.Generic.List<string> errors = GameSession.LoggedErrors();
            Assert.True(game.Host.Press("UISubmit"));
            Assert.True(game.Wait(() => player == null && WorldHandler.instance?.GetCurrentPlayer() != null && GameHost.IsSettled()));
            Player restarted = WorldHandler.instance.GetCurrentPlayer();
            Assert.False(die.IsEnabled);
            Assert.Equal(restarted.maxHP, restarted.HP);
            Assert.Equal(new Vector3(0f, 0f, 6f), restarted.transform.position);
            Assert.Empty(errors);
        }

        [Fact]
        public void TheDanceWheelPlaysTheUnlockedDanceItPointsAt()
        {
            using GameSession game = new GameSession();
            Player player = Spawn(game);
            Assert.True(Core.Instance.SaveManager.CurrentSaveSlot.dancesUnlocked[0]);
            Press(game, KeyCode.G);
            Assert.Same(player.danceAbility, player.ability);
            game.Host.Step(40);

            // The mouse points up, at the first dance; confirming plays it.
            DanceAbilityUI wheel = Serialized.Get<DanceAbilityUI>(player.danceAbility, "danceUI");
            ReInput.controllers.Mouse.MoveTo(Serialized.Get<Vector2>(wheel, "middleOfScreen") + Vector2.up * 300f);
            game.Host.Step(2);
            Assert.True(game.Host.Press("AcceptMenu"));
            Assert.Equal(DanceAbility.State.DANCE, player.danceAbility.state);
            Assert.Equal(0, player.danceAbility.danceNumber);
            Assert.Equal(Animator.StringToHash(((Dances)0).ToString().ToLowerInvariant()), player.curAnim);
            game.Host.Step(150);
            Assert.Null(player.ability);
        }
    

        /// <summary>A character-select spot round the point, with its NPC and its circle's prefab (its sequences' timelines empty).</summary>
        private static void CharacterSelectSpot(Vector3 at)
        {
            CharacterSelectSpot spot = TestStage.Add<CharacterSelectSpot>("CharacterSelectSpot", at);
            TestStage.Trigger(spot, new Vector3(4f, 2f, 4f));
            TestStage.Add<NPC>("SpotNPC", at, spot.transform);
            spot.characterSelectPrefab = Engine.CreatePrefab(() =>
            {
                CharacterSelect circle = Serialized.Fill(new GameObject("CharacterSelect").AddComponent<CharacterSelect>());
                foreach (PlayableDirector sequence in circle.GetComponentsInChildren<PlayableDirector>(true))
                {
                    sequence.playableAsset = ScriptableObject.CreateInstance<TimelineAsset>();
                }
                return circle.gameObject;
            }).GetComponent<CharacterSelect>();
        }

        [Fact]
        public void DancingInACharacterSelectSpotOpensTheCircleOfUnlockedCharactersOnTheFloor()
        {
            using GameSession game = new GameSession();
            Player player = game.NewGame(TestStage.Start(() => CharacterSelectSpot(Vector3.zero)));
            Assert.NotNull(player.inCharacterSelectSpot);
            GameSession.Saves.CurrentSaveSlot.characterSelectLocked = false;
            System.Collections.Generic.List<string> errors = GameSession.LoggedErrors();
            Press(game, KeyCode.G);
            game.Host.Step(40);
            DanceAbilityUI wheel = Serialized.Get<DanceAbilityUI>(player.danceAbility, "danceUI");
            ReInput.controllers.Mouse.MoveTo(Serialized.Get<Vector2>(wheel, "middleOfScreen") + Vector2.up * 300f);
            game.Host.Step(2);
            Assert.True(game.Host.Press("AcceptMenu"));
            Assert.True(game.Wait(() => WorldHandler.instance.characterSelect != null));
            game.Host.Step(60);
            Assert.Empty(errors);
            // A new slot's unlocked characters but the player's own, each on the floor round the spot.
            CharacterSelectCharacter[] circle = WorldHandler.instance.characterSelect.CharactersInCircle;
            Assert.Equal(Math.Min(CharacterSelect.MAX_CHARACTERS_IN_CIRCLE, Enumerable.Range(0, 26).Count(c => (Characters)c != player.character
                && GameSession.Saves.CurrentSaveSlot.GetCharacterProgress((Characters)c).unlocked)), circle.Length);
            Assert.All(circle, c => Assert.Equal(0f, c.StartPos.y, 3));
        }

        /// <summary>Steps until the player's ability is the one the contact with a piece starts.</summary>
        private static void Reach(GameSession game, Player player, Ability ability)
        {
            Assert.True(game.Wait(() => player.ability == ability, 1));
        }

        private static T Piece<T>(string name, Vector3 at) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.position = at;
            go.AddComponent<BoxCollider>().isTrigger = true;
            return go.AddComponent<T>();
        }

        /// <summary>A piece facing the given way whose trigger box runs from a to b, the given size across.</summary>
        private static T Along<T>(string name, Vector3 a, Vector3 b, Vector3 across, Vector3 facing) where T : Component
        {
            T piece = Piece<T>(name, (a + b) * 0.5f);
            piece.transform.rotation = Quaternion.LookRotation(facing, Vector3.Angle(facing, Vector3.up) < 1f ? Vector3.forward : Vector3.up);
            Vector3 span = piece.transform.InverseTransformDirection(b - a);
            piece.GetComponent<BoxCollider>().size = across + new Vector3(Math.Abs(span.x), Math.Abs(span.y), Math.Abs(span.z));
            return piece;
        }

        /// <summary>A rail through the points, one trigger line along each two, under one path.</summary>
        private static GrindLine[] Rail(params Vector3[] points)
        {
            GrindPath path = new GameObject("Path").AddComponent<GrindPath>();
            GrindNode[] nodes = Array.ConvertAll(points, at => Piece<GrindNode>("Node", at));
            GrindLine[] lines = new GrindLine[points.Length - 1];
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = Along<GrindLine>("Line", points[i], points[i + 1], new Vector3(0.5f, 0.5f, 0.5f), points[i + 1] - points[i]);
                lines[i].transform.SetParent(path.transform, true);
                lines[i].n0 = nodes[i];
                lines[i].n1 = nodes[i + 1];
                nodes[i].grindLines.Add(lines[i]);
                nodes[i + 1].grindLines.Add(lines[i]);
            }
            return lines;
        }

        [Fact]
        public void ARailTouchedCarriesThePlayerAlongItsLinesAndItsEndHandsBackToMovement()
        {
            using GameSession game = new GameSession();
            Player player = Spawn(game);
            Vector3 at = player.transform.position, d = player.dir, right = Vector3.Cross(Vector3.up, d);
            Vector3 corner = at + d * 4f + Vector3.up * 0.2f;
            GrindLine[] rail = Rail(at - d + Vector3.up * 0.2f, corner, corner + right * 4f);
            Reach(game, player, player.grindAbility);
            // On a rail the equipped gear comes out.
            Assert.Equal(player.moveStyleEquipped, player.moveStyle);

            // Past the corner: on the second line, heading to its end.
            game.Host.Step(24);
            Vector3 pos = player.transform.position;
            Assert.Same(rail[1], player.grindAbility.grindLine);
            Assert.True((rail[1].SnapPosToLine(pos) - pos).magnitude < 0.01f);
            Assert.True(Vector3.Dot(pos - corner, right) > 0.5f);

            // At the rail's end the player rolls on at grind speed, back in normal movement.
            for (int i = 0; i < 30 && player.ability != null; i++)
            {
                game.Host.Step();
            }
            Assert.Null(player.ability);
            Assert.True((player.transform.position - rail[1].n1.position).magnitude < 0.5f);
            Assert.True(Vector3.Dot(player.GetVelocity(), right) >= player.stats.grindSpeed - 0.5f);
        }

        /// <summary>A wall to run along from a to b; its forward is the face the player runs on, its trigger 3 m deep.</summary>
        private static WallrunLine Wall(Vector3 a, Vector3 b, Vector3 face)
        {
            WallrunLine wall = Along<WallrunLine>("Wall", a, b, new Vector3(0f, 3f, 6f), face);
            wall.node0 = new GameObject("Node0").transform;
            wall.node0.position = a;
            wall.node1 = new GameObject("Node1").transform;
            wall.node1.position = b;
            return wall;
        }

        [Fact]
        public void AWallTouchedInTheAirIsRunAlong_AJumpLeavesIt_AndItIsNotRetakenBeforeLanding()
        {
            using GameSession game = new GameSession();
            Player player = Spawn(game);
            Vector3 d = player.dir, right = Vector3.Cross(Vector3.up, d);
            Vector3 at = player.transform.position + Vector3.up * 2f;
            player.motor.SetPositionTeleport(at);
            player.motor.Unground();
            WallrunLine wall = Wall(at + right - d * 2f, at + right + d * 20f, -right);
            Reach(game, player, player.wallrunAbility);

            // Along the wall at wallrun speed, a capsule radius off its face.
            game.Host.Step(12);
            Vector3 run = player.transform.position - at;
            Assert.Equal(player.wallrunAbility.wallRunMoveSpeed * 0.02f * 10f, Vector3.Dot(run, d), 1);
            Assert.Equal(1f - player.motor.GetCapsule().radius, Vector3.Dot(run, right), 3);

            Press(game, KeyCode.Space);
            Assert.Null(player.ability);
            Assert.True(player.GetVelocity().y > 0f);
            // Past the wallrun's cooldown the same wall, still in reach, stays off until landing; another is taken.
            game.Host.Step(30);
            Assert.Null(player.ability);
            Vector3 now = player.transform.position;
            Wall(now - right - d * 2f, now - right + d * 20f, right);
            Reach(game, player, player.wallrunAbility);
        }

        [Fact]
        public void LeavingAVertRampUpwardLaunchesTheVert_AndLandingOffTheRampEndsIt()
        {
            using GameSession game = new GameSession();
            // A 30° ramp on the vert layer ahead of the spawn, 4 m long from the floor up to its lip.
            Vector3 up = new Vector3(0f, 0.5f, 0.866f);
            Player player = Spawn(game, TestStage.Start(() =>
            {
                BoxCollider ramp = new GameObject("Ramp").AddComponent<BoxCollider>();
                ramp.gameObject.layer = 23;
                ramp.size = new Vector3(4f, 0.2f, 4f);
                ramp.transform.rotation = Quaternion.LookRotation(up);
                ramp.transform.position = new Vector3(0f, 0f, 6f) + up * 2f - ramp.transform.up * 0.1f;
            }));
            ReInput.controllers.Keyboard.SetKey(KeyCode.W, true);
            Press(game, KeyCode.C);
            Assert.True(game.Wait(() => player.ability == player.vertAbility, 3));
            ReInput.controllers.Keyboard.SetKey(KeyCode.W, false);
            // Launched at the lip, up along the ramp's side at the vert speed.
            Assert.True(player.vertAbility.jumpOffPoint.y > 1.8f);
            Assert.True(player.GetVelocity().y > player.vertTopJumpSpeed * 0.9f);

            // Back down on the ramp the vert goes on; on the floor it ends.
            Assert.True(game.Wait(() => player.IsGrounded(), 3));
            Assert.Same(player.vertAbility, player.ability);
            Assert.True(game.Wait(() => player.ability == null, 3));
            Assert.Equal(0f, player.transform.position.y, 3);
        }

        [Fact]
        public void APoleIsGroundUpIntoAHandplant_AScrewPoleIsScrewedUpByTricks_AndJumpsLeaveBoth()
        {
            using GameSession game = new GameSession();
            Player player = Spawn(game);
            Vector3 at = player.transform.position;
            GrindLine pole = Rail(at, at + Vector3.up * 3f)[0];
            pole.isPole = true;
            Reach(game, player, player.grindAbility);
            game.Host.Step(24);
            Assert.Same(player.handplantAbility, player.ability);
            Assert.True((at + Vector3.up * 3.03f - player.transform.position).magnitude < 0.001f);
            Press(game, KeyCode.Space);
            Assert.Null(player.ability);
            Assert.True(player.GetVelocity().y > player.jumpSpeed);

            // A screw pole, touched from the air once the handplant's cooldown is over, plants the
            // player on its point; trick taps screw both up toward its top.
            game.Host.Step(30);
            Vector3 under = Vector3.ProjectOnPlane(player.transform.position, Vector3.up);
            SkateboardScrewPole screw = Engine.Build(() =>
            {
                // Its trigger runs up the pole, round the player in the air.
                SkateboardScrewPole built = Piece<SkateboardScrewPole>("ScrewPole", under);
                built.GetComponent<BoxCollider>().center = Vector3.up * 3f;
                built.GetComponent<BoxCollider>().size = new Vector3(1f, 6f, 1f);
                built.pole = built.transform;
                built.point = new GameObject("Point").transform;
                built.point.SetParent(built.pole, false);
                built.point.localPosition = Vector3.up * 2f;
                built.maxPoint = new GameObject("Max").transform;
                built.maxPoint.position = built.point.position + Vector3.up * 3f;
                built.audioSource = built.gameObject.AddComponent<AudioSource>();
                return built;
            });
            Vector3 point = screw.point.position;
            Reach(game, player, player.handplantAbility);
            Assert.True((point + Vector3.up * 0.03f - player.transform.position).magnitude < 0.001f);
            for (int i = 0; i < 10; i++)
            {
                Press(game, KeyCode.Q);
            }
            Assert.True(screw.point.position.y > point.y + 0.2f);
            Assert.Equal(screw.point.position.y + 0.03f, player.transform.position.y, 2);

            Press(game, KeyCode.Space);
            Assert.Null(player.ability);
            // Left alone, the pole screws back down to its start.
            game.Host.Step(150);
            Assert.True((point - screw.point.position).magnitude < 0.001f);
        }
    }
}
