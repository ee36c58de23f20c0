using System;
using System.Reflection;
using Host;
using Reptile;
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
        /// <summary>What the engine does when the player's collider enters a trigger: the player's OnTriggerEnter.</summary>
        private static void Touch(Player player, Component trigger)
        {
            typeof(Player).GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(player, new object[] { trigger.GetComponent<Collider>() });
        }

        /// <summary>A level exit to the stage, with the spawner it brings players in at.</summary>
        private static StageTransition Exit(Stage to, Vector3 at, bool allowEntry = true)
        {
            GameObject go = new GameObject("ExitTo" + to);
            go.transform.position = at;
            go.AddComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<Teleport>();
            PlayerSpawner spawner = new GameObject("SpawnFrom" + to).AddComponent<PlayerSpawner>();
            spawner.transform.position = at + Vector3.back * 5f;
            StageTransition exit = go.AddComponent<StageTransition>();
            exit.allowEntry = allowEntry;
            return Serialized.Set(exit, "uid", "exit-" + to, "sceneToLoad", to.ToString(), "playerSpawner", spawner);
        }

        [Fact]
        public void AStageExitSendsThePlayerBackWhileEntryIsRefusedAndOnceAllowedLoadsTheNextStageAtItsWayBack()
        {
            using GameSession game = new GameSession();
            Player player = game.NewGame(stage =>
            {
                if (stage == Stage.Prelude)
                {
                    Exit(Stage.hideout, new Vector3(50f, 0f, 0f), false);
                }
                else if (stage == Stage.hideout)
                {
                    Exit(Stage.Prelude, new Vector3(-20f, 0f, 30f));
                }
            });
            StageTransition exit = UnityEngine.Object.FindObjectOfType<StageTransition>();
            player.transform.position = new Vector3(49f, 0f, 0f);
            Touch(player, exit);
            Assert.Equal(new Vector3(50f, 0f, -5f), player.transform.position);
            Assert.Equal(Stage.Prelude, Core.Instance.BaseModule.CurrentStage);

            exit.AllowEntry();
            Touch(player, exit);
            // (The stage's music then starts from the phone's music app, which the start's phone lacks: the loading screen is not awaited.)
            Assert.True(game.Wait(() => !Core.Instance.BaseModule.IsLoading && Core.Instance.BaseModule.CurrentStage == Stage.hideout && WorldHandler.instance?.GetCurrentPlayer() != null));
            player = WorldHandler.instance.GetCurrentPlayer();
            Assert.Equal(new Vector3(-20f, 0f, 25f), player.transform.position);
            Assert.Equal(Stage.hideout, GameSession.Saves.CurrentSaveSlot.CurrentStage);
        }

        /// <summary>What the phone's camera app does when its shutter closes: tells every photo objective.</summary>
        private static void TakePhoto(Camera camera)
        {
            Delegate taken = (Delegate)typeof(Reptile.Phone.AppCamera).GetField("OnTakenPhoto", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            taken?.DynamicInvoke(camera);
            for (int i = 0; i < 70; i++)
            {
                Engine.Step(1f / 60f);
            }
        }

        [Fact]
        public void APhotoObjectiveCountsAPhotoOfItsTargetInFrameAndInRangeOnly()
        {
            Engine.Reset();
            GameObject target = new GameObject("Target");
            target.transform.position = new Vector3(0f, 1f, 10f);
            BoxCollider box = target.AddComponent<BoxCollider>();
            box.size = new Vector3(1f, 2f, 1f);
            MissionPhotoObjective objective = target.AddComponent<MissionPhotoObjective>();
            objective.InitPhotoObjective(box, null);
            Camera camera = new GameObject("PhoneCamera").AddComponent<Camera>();

            TakePhoto(camera);
            Assert.Equal(1, objective.SuccesfulPhotoCount);

            // Looking away, or from beyond the objective's reach, the photo does not count.
            camera.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            TakePhoto(camera);
            camera.transform.rotation = Quaternion.identity;
            camera.transform.position = new Vector3(0f, 1f, -20f);
            TakePhoto(camera);
            Assert.Equal(1, objective.SuccesfulPhotoCount);
        }

        [Fact]
        public void ACollectablePickedUpUnlocksItsItemOnceAndStaysGone()
        {
            using GameSession game = new GameSession();
            OutfitUnlockable outfit = ScriptableObject.CreateInstance<OutfitUnlockable>();
            outfit.Uid = "outfit-spring";
            outfit.outfitName = "Spring";
            Player player = game.NewGame(stage =>
            {
                if (stage == Stage.Prelude)
                {
                    GameObject go = new GameObject("OutfitCollectable");
                    Serialized.Set(go.AddComponent<Collectable>(), "uid", "collectable-spring").unlock = outfit;
                }
            });
            Collectable collectable = UnityEngine.Object.FindObjectOfType<Collectable>();
            UnlockableSaveData saved = GameSession.Saves.CurrentSaveSlot.GetUnlockableDataByUid(outfit.Uid);
            Assert.False(saved.IsUnlocked);

            collectable.PickupCollectable(player);
            Assert.True(saved.IsUnlocked);
            Assert.False(collectable.gameObject.activeSelf);
            Assert.True(((CollectableProgress)GameSession.Saves.CurrentSaveSlot.GetCurrentStageProgress().GetProgressableData("collectable-spring")).pickedUp);
            Assert.True(Core.Instance.UIManager.IsShowingNotification);

            // Taken again (another copy of the item), nothing more is announced.
            Core.Instance.UIManager.PopAllMenusInstant();
            collectable.PickupCollectable(player);
            Assert.False(Core.Instance.UIManager.IsShowingNotification);
        }

        [Fact]
        public void TalkingToAnNPCPlaysItsDialogueThenMovesItsLevelAndTheStoryObjectiveOn()
        {
            using GameSession game = new GameSession();
            Player player = game.NewGame(stage =>
            {
                if (stage != Stage.Prelude)
                {
                    return;
                }
                TimelineAsset timeline = ScriptableObject.CreateInstance<TimelineAsset>();
                timeline.CreateTrack<DialogueTrack>("Dialogue").CreateClip<DialogueClip>().duration = 2.0;
                NPC npc = Talker("npc-frank", timeline);
                npc.highestDialogLevel = 1;
                ProgressObject next = Serialized.Set(new GameObject("NextObjective").AddComponent<ProgressObject>(), "uid", "progress-next");
                Serialized.Set(next, "specifiedStoryObjectiveToAdvanceTo", Story.ObjectiveID.museumPt2);
                npc.dialogues[0].OnEndSequence.AddListener(next.AdvanceStoryObjective);
                GraffitiSpot target = Serialized.Set(Serialized.FillData(new GameObject("NextTarget").AddComponent<GraffitiSpot>()), "uid", "spot-next");
                target.beTargetForObjective = Story.ObjectiveID.museumPt2;
            });
            NPC frank = UnityEngine.Object.FindObjectOfType<NPC>();
            Assert.Equal(Story.ObjectiveID.museumPt1, GameSession.Saves.CurrentSaveSlot.CurrentStoryObjective);

            frank.StartDialogueByNumber(frank.dialogueLevel);
            Assert.True(game.Wait(() => player.sequenceState == SequenceState.IN_SEQUENCE));
            Assert.Equal(PlayState.Playing, GameObject.Find("Talk").GetComponent<PlayableDirector>().state);
            Assert.True(game.Wait(() => player.sequenceState == SequenceState.NONE));

            Assert.Equal(1, frank.dialogueLevel);
            Assert.Equal(1, ((NPCProgress)GameSession.Saves.CurrentSaveSlot.GetCurrentStageProgress().GetProgressableData("npc-frank")).dialogueLVL);
            Assert.Equal(Story.ObjectiveID.museumPt2, GameSession.Saves.CurrentSaveSlot.CurrentStoryObjective);
            GameObject[] targets = WorldHandler.instance.StoryManager.GetCurrentObjectivesObjects(out int count);
            Assert.Equal(new[] { GameObject.Find("NextTarget") }, targets[..count]);
            Assert.NotSame(player.talkAbility, player.ability);
        }

        /// <summary>An NPC whose first dialogue plays the timeline on its talk sequence.</summary>
        private static NPC Talker(string uid, TimelineAsset timeline)
        {
            PlayableDirector talk = new GameObject("Talk").AddComponent<PlayableDirector>();
            talk.playableAsset = timeline;
            talk.playOnAwake = false;
            NPC npc = Serialized.Set(new GameObject(uid).AddComponent<NPC>(), "uid", uid);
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
            DialogueUI dialogue = Serialized.Get<DialogueUI>(Core.Instance.UIManager, "dialogueUI");
            TextMeshProUGUI line = Serialized.Get<TextMeshProUGUI>(dialogue, "textLabel");

            amy.StartDialogueByNumber(0);
            Assert.True(game.Wait(() => line.text == "Hey. Ready to roll?"));
            Assert.True(line.maxVisibleCharacters < line.text.Length);
            Assert.True(game.Wait(() => talk.time >= 1.0));
            Assert.Equal(line.text.Length, line.maxVisibleCharacters);
            double held = talk.time;
            game.Host.Step(30);
            Assert.Equal(held, talk.time);
            Assert.Equal("Hey. Ready to roll?", line.text);

            Rewired.ReInput.controllers.Keyboard.Press(KeyCode.Return);
            Assert.True(game.Wait(() => line.text == "Then keep up."));
            Assert.True(game.Wait(() => talk.time >= 2.0 && dialogue.ReadyToResume));
            game.Host.Step(30);
            Assert.Equal(SequenceState.IN_SEQUENCE, player.sequenceState);
            Rewired.ReInput.controllers.Keyboard.Press(KeyCode.Return);
            Assert.True(game.Wait(() => player.sequenceState == SequenceState.NONE));
            Assert.False(dialogue.IsShowingDialogue());
            Assert.True(player.userInputEnabled);
        }
    }
}
