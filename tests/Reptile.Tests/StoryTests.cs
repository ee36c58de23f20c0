/*
 * Plays story events end to end in a GameSession. NewGame takes a callback, run for each stage as
 * it loads, which places exits, spots, collectables, progress objects and NPCs. Each test then
 * holds or presses keys through Rewired and waits on the world, the save slot, the UI or Steam
 * achievements. Exit, Placed and Talker build scene objects with trigger colliders and set private
 * serialized fields by name. TakePhoto skips the phone entirely and fires the camera app's private
 * static event on Engine alone.
 */
using System;
using System.Reflection;
using Host;
using Reptile;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

namespace Reptile.Tests
{
    /// <summary>The story's world events: exits, talks, collectables, photos, character and outfit choice.</summary>
    public class StoryTests
    {
        /// <summary>A level exit to the stage, with the spawner it brings players in at.</summary>
        private static StageTransition Exit(Stage to, Vector3 at, bool allowEntry = true)
        {
            // The exit is a trigger box with Teleport and StageTransition. Its spawner sits 5
            // units behind it on z, since Vector3.back is -z. For example, an exit at (-20, 0, 30)
            // spawns arrivals at (-20, 0, 25).
            GameObject go = new GameObject("ExitTo" + to);
            go.transform.position = at;
            go.AddComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<Teleport>();
            PlayerSpawner spawner = new GameObject("SpawnFrom" + to).AddComponent<PlayerSpawner>();
            spawner.transform.position = at + Vector3.back * 5f;
            StageTransition exit = go.AddComponent<StageTransition>();
            // With allowEntry false the exit refuses the player. uid, sceneToLoad (the stage's
            // name) and playerSpawner are private fields, set by name.
            exit.allowEntry = allowEntry;
            return Serialized.Set(exit, "uid", "exit-" + to, "sceneToLoad", to.ToString(), "playerSpawner", spawner);
        }

        [Fact]
        public void AStageExitSendsThePlayerBackWhileEntryIsRefusedAndOnceAllowedLoadsTheNextStageAtItsWayBack_WhoseSpotsAndAComboWinItsAchievements()
        {
            using GameSession game = new GameSession();
            // Prelude gets an exit to hideout at z = 8 that starts closed. Hideout gets an exit
            // back and a single small spot, so painting that spot covers the stage's every spot.
            Player player = game.NewGame(stage =>
            {
                if (stage == Stage.Prelude)
                {
                    Exit(Stage.hideout, new Vector3(0f, 0f, 8f), false);
                }
                else if (stage == Stage.hideout)
                {
                    Exit(Stage.Prelude, new Vector3(-20f, 0f, 30f));
                    TestStage.Spot<GraffitiSpot>("HideoutSpot", GraffitiSize.S, new Vector3(-10f, 1f, 25f));
                }
            });
            // Finds the Prelude exit placed above, which is later opened with AllowEntry.
            StageTransition exit = UnityEngine.Object.FindObjectOfType<StageTransition>();
            // Run ahead into the exit: it sends the player back, over and over.
            Rewired.ReInput.controllers.Keyboard.SetKey(KeyCode.W, true);
            // Holds W for 180 frames. The closed exit keeps pushing the player back, so z stays
            // within 0 to 8 and the stage does not change.
            game.Host.Step(180);
            Assert.InRange(player.transform.position.z, 0f, 8f);
            Assert.Equal(Stage.Prelude, Core.Instance.BaseModule.CurrentStage);

            // Once reopened, the still-held W carries the player through the exit and loading
            // starts. W is released only after loading has begun.
            exit.AllowEntry();
            Assert.True(game.Wait(() => Core.Instance.BaseModule.IsLoading));
            Rewired.ReInput.controllers.Keyboard.SetKey(KeyCode.W, false);
            // (The stage's music then starts from the phone's music app, which the start's phone lacks: the loading screen is not awaited.)
            Assert.True(game.Wait(() => !Core.Instance.BaseModule.IsLoading && Core.Instance.BaseModule.CurrentStage == Stage.hideout && WorldHandler.instance?.GetCurrentPlayer() != null));
            player = WorldHandler.instance.GetCurrentPlayer();
            // The player arrives at the hideout exit's spawner: (-20, 0, 30) plus back * 5 gives
            // (-20, 0, 25).
            Assert.Equal(new Vector3(-20f, 0f, 25f), player.transform.position);
            Assert.Equal(Stage.hideout, GameSession.Saves.CurrentSaveSlot.CurrentStage);

            // There, painting the stage's every spot wins its Bombed achievement and a combo past its stage score (two air tricks) its Tricked one.
            TestStage.Paint(game, player, TestStage.Find<GraffitiSpot>("HideoutSpot"));
            // Painting the one spot unlocks Bombed, while Tricked must still be off before the
            // combo.
            Assert.True(SteamUserStats.GetAchievement("ACH_HIDEOUTBOMBED", out bool bombed) && bombed);
            Assert.True(SteamUserStats.GetAchievement("ACH_HIDEOUTTRICKED", out bool tricked) && !tricked);
            // Space, then Q, then 60 frames, then E: the two air tricks that should push the combo
            // past the stage score.
            PlayerTests.Press(game, KeyCode.Space);
            PlayerTests.Press(game, KeyCode.Q);
            game.Host.Step(60);
            PlayerTests.Press(game, KeyCode.E);
            Assert.True(game.Wait(() => SteamUserStats.GetAchievement("ACH_HIDEOUTTRICKED", out tricked) && tricked));
        }

        /// <summary>What the phone's camera app does when its shutter closes: tells every photo objective.</summary>
        private static void TakePhoto(Camera camera)
        {
            // OnTakenPhoto is a private static delegate on AppCamera. It is null when nothing has
            // subscribed, hence the ?. on the invoke.
            Delegate taken = (Delegate)typeof(Reptile.Phone.AppCamera).GetField("OnTakenPhoto", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            taken?.DynamicInvoke(camera);
            // 70 steps at 1/60 s, about 1.17 s, give the objectives time to handle the photo
            // before the count is read.
            for (int i = 0; i < 70; i++)
            {
                Engine.Step(1f / 60f);
            }
        }

        [Fact]
        public void APhotoObjectiveCountsAPhotoOfItsTargetInFrameAndInRangeOnly()
        {
            // Runs on Engine alone, with no game session. The camera at the origin faces +z toward
            // the target at (0, 1, 10).
            Engine.Reset();
            GameObject target = new GameObject("Target");
            target.transform.position = new Vector3(0f, 1f, 10f);
            BoxCollider box = target.AddComponent<BoxCollider>();
            box.size = new Vector3(1f, 2f, 1f);
            MissionPhotoObjective objective = target.AddComponent<MissionPhotoObjective>();
            // The objective is given the 1 x 2 x 1 box as the collider its photos are judged by.
            objective.InitPhotoObjective(box, null);
            Camera camera = new GameObject("PhoneCamera").AddComponent<Camera>();

            TakePhoto(camera);
            Assert.Equal(1, objective.SuccesfulPhotoCount);

            // Looking away, or from beyond the objective's reach, the photo does not count.
            camera.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            TakePhoto(camera);
            camera.transform.rotation = Quaternion.identity;
            // From z = -20 the target is 30 units off, beyond the objective's reach. The count
            // must still be 1 after both photos.
            camera.transform.position = new Vector3(0f, 1f, -20f);
            TakePhoto(camera);
            Assert.Equal(1, objective.SuccesfulPhotoCount);
        }

        /// <summary>A scene object with a trigger of the given size round it.</summary>
        private static T Placed<T>(string name, Vector3 at, float size = 1f) where T : Component
        {
            T placed = TestStage.Add<T>(name, at);
            // The trigger is size wide and deep and always 2 high.
            TestStage.Trigger(placed, new Vector3(size, 2f, size));
            return placed;
        }

        /// <summary>
        /// Holds (true) or releases (false) W, the forward key these tests run with.
        /// </summary>
        private static void Run(bool set) => Rewired.ReInput.controllers.Keyboard.SetKey(KeyCode.W, set);

        [Fact]
        public void CollectablesAndPickupsRunIntoAreTaken_AnItemIsUnlockedOnce_AndAREPPickupGivesAPoint()
        {
            using GameSession game = new GameSession();
            OutfitUnlockable outfit = ScriptableObject.CreateInstance<OutfitUnlockable>();
            // An in-memory outfit with a fixed uid, used to look up its save data below.
            outfit.Uid = "outfit-spring";
            // Named as the start names its outfits, by a key of the Skins sheet.
            outfit.outfitName = "SKIN_DEFAULT";
            Player player = game.NewGame(stage =>
            {
                if (stage == Stage.Prelude)
                {
                    // Laid along the run line from spawn: the collectable at z = 4, the REP pickup
                    // at z = 8, and at z = 12 a copy with its own uid but the same outfit.
                    Serialized.Set(Placed<Collectable>("OutfitCollectable", new Vector3(0f, 0f, 4f)), "uid", "collectable-spring").unlock = outfit;
                    Placed<Pickup>("RepPickup", new Vector3(0f, 0f, 8f)).pickupType = Pickup.PickUpType.REP;
                    Serialized.Set(Placed<Collectable>("OutfitCopy", new Vector3(0f, 0f, 12f)), "uid", "collectable-spring-copy").unlock = outfit;
                }
            });
            Collectable collectable = GameObject.Find("OutfitCollectable").GetComponent<Collectable>();
            Collectable copy = GameObject.Find("OutfitCopy").GetComponent<Collectable>();
            Pickup rep = GameObject.Find("RepPickup").GetComponent<Pickup>();
            GameplayUI ui = UnityEngine.Object.FindObjectOfType<GameplayUI>();
            // The slot's record for the outfit and the stage's rep before any pickup, compared
            // after the run.
            UnlockableSaveData saved = GameSession.Saves.CurrentSaveSlot.GetUnlockableDataByUid(outfit.Uid);
            int reputation = GameSession.Saves.CurrentSaveSlot.GetCurrentStageProgress().reputation;
            Assert.False(saved.IsUnlocked);

            Run(true);
            // Runs until the first collectable is gone; the run pauses for its notification.
            Assert.True(game.Wait(() => !collectable.gameObject.activeSelf));
            Run(false);
            Assert.True(saved.IsUnlocked);
            // The collectable's progress is saved under its own uid.
            Assert.True(((CollectableProgress)GameSession.Saves.CurrentSaveSlot.GetCurrentStageProgress().GetProgressableData("collectable-spring")).pickedUp);
            Assert.True(Core.Instance.UIManager.IsShowingNotification);
            // The name in the notification comes from the SKIN_DEFAULT key, which reads Default.
            Assert.Equal("New outfit: Default!", UnityEngine.Object.FindObjectOfType<GameNotificationUI>().messageText.text);

            // Dismissed, the notification gives input back. The REP pickup gives a point and shows it for a while; the copy of the item announces nothing more.
            Assert.True(game.Host.Press("AcceptMenu"));
            // Running on takes the REP pickup first, at z = 8, then the copy at z = 12.
            Run(true);
            Assert.True(game.Wait(() => !rep.gameObject.activeSelf));
            Assert.Equal(reputation + 1, GameSession.Saves.CurrentSaveSlot.GetCurrentStageProgress().reputation);
            Assert.Equal("+1", ui.addRepLabel.text);
            Assert.True(game.Wait(() => !copy.gameObject.activeSelf));
            Run(false);
            // Taking the copy of an outfit already unlocked brings no new notification.
            Assert.False(Core.Instance.UIManager.IsShowingNotification);
            // 150 frames, 2.5 s at 60 fps, are waited so the +1 label clears and the total shows
            // the new rep.
            game.Host.Step(150);
            Assert.Equal("", ui.addRepLabel.text);
            Assert.Equal((reputation + 1).ToString(), ui.repLabel.text);
        }

        [Fact]
        public void AProgressObjectRunIntoFiresItsEventOnceAndIsSavedAsTriggered()
        {
            using GameSession game = new GameSession();
            Player player = game.NewGame(stage =>
            {
                if (stage == Stage.Prelude)
                {
                    // A trigger 2 wide at z = 4, set by name to advance the story to museumPt2.
                    // Its OnTrigger is wired to AdvanceStoryObjective, so running into it advances
                    // the story.
                    ProgressObject next = Serialized.Set(Placed<ProgressObject>("NextObjective", new Vector3(0f, 0f, 4f), 2f), "uid", "progress-next");
                    Serialized.Set(next, "specifiedStoryObjectiveToAdvanceTo", Story.ObjectiveID.museumPt2);
                    next.OnTrigger.AddListener(next.AdvanceStoryObjective);
                }
            });
            ProgressObject progress = GameObject.Find("NextObjective").GetComponent<ProgressObject>();
            Run(true);
            Assert.True(game.Wait(() => GameSession.Saves.CurrentSaveSlot.CurrentStoryObjective == Story.ObjectiveID.museumPt2));
            Run(false);
            // Once fired, the object is deactivated and saved as triggered under its uid, so it
            // fires only once.
            Assert.False(progress.gameObject.activeSelf);
            Assert.True(((ObjectProgress)GameSession.Saves.CurrentSaveSlot.GetCurrentStageProgress().GetProgressableData("progress-next")).isTriggered);
        }

        [Fact]
        public void TalkingToAnNPCPlaysItsDialogueThenMovesItsLevelAndTheStoryObjectiveOn()
        {
            using GameSession game = new GameSession();
            Player player = game.NewGame(stage =>
            {
                // Only Prelude gets the NPC; other stages stay as they load.
                if (stage != Stage.Prelude)
                {
                    return;
                }
                TimelineAsset timeline = ScriptableObject.CreateInstance<TimelineAsset>();
                // A single 2 s dialogue clip is enough for the talk to play and end on its own.
                timeline.CreateTrack<DialogueTrack>("Dialogue").CreateClip<DialogueClip>().duration = 2.0;
                NPC npc = Talker("npc-frank", timeline);
                // With highestDialogLevel 1 the NPC cannot pass level 1, which the second talk
                // relies on.
                npc.highestDialogLevel = 1;
                // This ProgressObject has no trigger. Only its AdvanceStoryObjective is used, on
                // the end of the first dialogue.
                ProgressObject next = Serialized.Set(new GameObject("NextObjective").AddComponent<ProgressObject>(), "uid", "progress-next");
                Serialized.Set(next, "specifiedStoryObjectiveToAdvanceTo", Story.ObjectiveID.museumPt2);
                npc.dialogues[0].OnEndSequence.AddListener(next.AdvanceStoryObjective);
                // A spot marked as museumPt2's target, so the new objective has something to point
                // at.
                GraffitiSpot target = Serialized.Set(Serialized.FillData(new GameObject("NextTarget").AddComponent<GraffitiSpot>()), "uid", "spot-next");
                target.beTargetForObjective = Story.ObjectiveID.museumPt2;
            });
            NPC frank = UnityEngine.Object.FindObjectOfType<NPC>();
            Assert.Equal(Story.ObjectiveID.museumPt1, GameSession.Saves.CurrentSaveSlot.CurrentStoryObjective);

            // Standing by him, the context label shows the talk icon; the spray button talks.
            GameplayUI ui = UnityEngine.Object.FindObjectOfType<GameplayUI>();
            // The NPC stands at z = 1 with a 3-wide trigger covering the spawn, so the talk prompt
            // shows without moving.
            Assert.True(ui.contextLabel.gameObject.activeSelf && ui.contextTalkIcon.gameObject.activeSelf);
            Rewired.ReInput.controllers.Keyboard.Press(KeyCode.F);
            Assert.True(game.Wait(() => player.sequenceState == SequenceState.IN_SEQUENCE));
            // The talk plays the timeline on the director named Talk.
            Assert.Equal(PlayState.Playing, GameObject.Find("Talk").GetComponent<PlayableDirector>().state);
            Assert.True(game.Wait(() => player.sequenceState == SequenceState.NONE));

            Assert.Equal(1, frank.dialogueLevel);
            // The level reached is also saved under the NPC's uid as dialogueLVL.
            Assert.Equal(1, ((NPCProgress)GameSession.Saves.CurrentSaveSlot.GetCurrentStageProgress().GetProgressableData("npc-frank")).dialogueLVL);
            Assert.Equal(Story.ObjectiveID.museumPt2, GameSession.Saves.CurrentSaveSlot.CurrentStoryObjective);
            // Returns a buffer plus a count. Only its first count entries are compared, and they
            // must be exactly NextTarget.
            GameObject[] targets = WorldHandler.instance.StoryManager.GetCurrentObjectivesObjects(out int count);
            Assert.Equal(new[] { GameObject.Find("NextTarget") }, targets[..count]);
            // After the talk ends, the player's ability is no longer the talk ability.
            Assert.NotSame(player.talkAbility, player.ability);

            // Past his last dialogue he says it again, and his level stays.
            game.Host.Step(10);
            Rewired.ReInput.controllers.Keyboard.Press(KeyCode.F);
            Assert.True(game.Wait(() => player.sequenceState == SequenceState.IN_SEQUENCE));
            Assert.True(game.Wait(() => player.sequenceState == SequenceState.NONE));
            // The second talk replays the last dialogue, and the level stays at 1.
            Assert.Equal(1, frank.dialogueLevel);
        }

        /// <summary>An NPC by the player's spawn whose first dialogue plays the timeline on its talk sequence.</summary>
        private static NPC Talker(string uid, TimelineAsset timeline)
        {
            // playOnAwake is off, so the timeline plays only when the talk starts it.
            PlayableDirector talk = new GameObject("Talk").AddComponent<PlayableDirector>();
            talk.playableAsset = timeline;
            talk.playOnAwake = false;
            // Placed at z = 1 with a 3-wide trigger round the player's spawn; the uid is set so
            // the NPC's progress is saved under it.
            NPC npc = Serialized.Set(Placed<NPC>(uid, new Vector3(0f, 0f, 1f), 3f), "uid", uid);
            npc.dialogues = new[] { new NPC.Dialogue { sequence = talk } };
            return npc;
        }

        [Fact]
        public void AnNPCsTalkTypesOutALineHoldsAtItsEndAndGoesToTheNextLineOnConfirm()
        {
            using GameSession game = new GameSession();
            Player player = game.NewGame(TestStage.Start(() =>
            {
                // Two lines one after the other, under letterbox bars that last past them.
                TimelineAsset timeline = ScriptableObject.CreateInstance<TimelineAsset>();
                // The two 1 s clips are keyed to localized lines. The 3 s bar clip outlasts them,
                // so the sequence cannot end on its own when they finish.
                DialogueTrack lines = timeline.CreateTrack<DialogueTrack>("Lines");
                foreach (string key in new[] { "Dialogue_S1_L01", "Dialogue_S1_L02" })
                {
                    TimelineClip clip = lines.CreateClip<DialogueClip>();
                    clip.duration = 1.0;
                    ((DialogueClip)clip.asset).template.localizationKey = key;
                }
                timeline.CreateTrack<BlackBarTrack>("Bars").CreateClip<BlackBarClip>().duration = 3.0;
                Talker("npc-amy", timeline);
            }));
            NPC amy = UnityEngine.Object.FindObjectOfType<NPC>();
            PlayableDirector talk = amy.dialogues[0].sequence;
            // dialogueUI and textLabel are private fields, read by name.
            DialogueUI dialogue = Serialized.Get<DialogueUI>(Core.Instance.UIManager, "dialogueUI");
            TextMeshProUGUI line = Serialized.Get<TextMeshProUGUI>(dialogue, "textLabel");

            Rewired.ReInput.controllers.Keyboard.Press(KeyCode.F);
            Assert.True(game.Wait(() => line.text == "Hey. Ready to roll?"));
            // Just after the line appears it is still typing, with fewer visible characters than
            // its length.
            Assert.True(line.maxVisibleCharacters < line.text.Length);
            Assert.True(game.Wait(() => talk.time >= 1.0));
            // By the clip's end at 1 s, every character is shown.
            Assert.Equal(line.text.Length, line.maxVisibleCharacters);
            double held = talk.time;
            game.Host.Step(30);
            // The timeline holds at the end of the line: its time does not move over 30 frames
            // without a confirm.
            Assert.Equal(held, talk.time);
            Assert.Equal("Hey. Ready to roll?", line.text);

            // Return confirms and moves to the second line.
            Rewired.ReInput.controllers.Keyboard.Press(KeyCode.Return);
            Assert.True(game.Wait(() => line.text == "Then keep up."));
            Assert.True(game.Wait(() => talk.time >= 2.0 && dialogue.ReadyToResume));
            game.Host.Step(30);
            // Even with the second line done and ReadyToResume true, the sequence stays on until a
            // confirm, though the bars still run.
            Assert.Equal(SequenceState.IN_SEQUENCE, player.sequenceState);
            Rewired.ReInput.controllers.Keyboard.Press(KeyCode.Return);
            // The last confirm ends the sequence, hides the dialogue and gives input back to the
            // player.
            Assert.True(game.Wait(() => player.sequenceState == SequenceState.NONE));
            Assert.False(dialogue.IsShowingDialogue());
            Assert.True(player.userInputEnabled);
        }
    }
}
