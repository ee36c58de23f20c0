/*
 * Runs the game's character menus end to end inside a GameSession. Each test adds objects to the
 * start stage through a build callback, starts a new game and drives a toilet, a style switch or a
 * character swap. It then checks the player and the save slot, and calls NewGame again with false
 * to see the choice come back. MenuSequence builds the timeline a menu opens from. Click and Walks
 * wait on the session for the menu to be ready or the sequence to end, and Unlock marks an item
 * unlocked in the current save slot.
 */
using System;
using Host;
using Reptile;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

namespace Reptile.Tests
{
    /// <summary>What the player wears: the outfit picked at a toilet and the gear skin picked at a style switch, as the save keeps them.</summary>
    public class CharacterTests
    {
        /// <summary>A sequence whose timeline holds one menu clip on a track of the given kind.</summary>
        private static PlayableDirector MenuSequence<TTrack, TClip>(string name, Transform parent = null) where TTrack : TrackAsset where TClip : PlayableAsset
        {
            TimelineAsset timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            // A one-second clip gives the timeline a non-zero length to play.
            timeline.CreateTrack<TTrack>(name).CreateClip<TClip>().duration = 1.0;
            PlayableDirector director = new GameObject(name).AddComponent<PlayableDirector>();
            // With false the local pose is kept, so a child of the toilet sits at the toilet; a
            // null parent leaves it at the scene root.
            director.transform.SetParent(parent, false);
            director.playableAsset = timeline;
            // Not played on awake; it starts only through the toilet's trigger or
            // SequenceHandler.StartEnteringSequence, as in the tests below.
            director.playOnAwake = false;
            return director;
        }

        /// <summary>Waits until the menu (which the sequence's menu clip opens) has faded in, then clicks its button.</summary>
        private static void Click(GameSession game, MonoBehaviour menu, Func<bool> isTransitioning, int button)
        {
            // Wait's result is asserted, so a menu that never opens or never finishes fading fails
            // here rather than at the click.
            Assert.True(game.Wait(() => menu.gameObject.activeInHierarchy && !isTransitioning()));
            // The index counts the active MenuTimelineButtons under the menu in hierarchy order;
            // invoking onClick stands for the click.
            menu.GetComponentsInChildren<MenuTimelineButton>()[button].onClick.Invoke();
        }

        /// <summary>Once the menu's sequence has ended, holding W a second moves the player.</summary>
        private static void Walks(GameSession game, Player player)
        {
            // Waiting for SequenceState.NONE first means the W held below tests free movement, not
            // the menu.
            Assert.True(game.Wait(() => player.sequenceState == SequenceState.NONE));
            Vector3 from = player.transform.position;
            // After 60 steps of holding W, the player must be more than 1 unit from where it
            // stood.
            PlayerTests.Hold(game, KeyCode.W, 60);
            Assert.True(Vector3.Distance(from, player.transform.position) > 1f);
        }

        private static void Unlock(AUnlockable unlockable)
        {
            // The flag is set straight on the save slot's data for the item's Uid, with no play
            // needed to earn it.
            GameSession.Saves.CurrentSaveSlot.GetUnlockableDataByUid(unlockable.Uid).IsUnlocked = true;
        }

        [Fact]
        public void AnUnlockedOutfitPickedAtAToiletIsWornAndSavedALockedOneIsRefused()
        {
            using GameSession game = new GameSession();
            Action<Stage> build = stage =>
            {
                // Only Content.StartStage gets the toilet.
                if (stage == Content.StartStage)
                {
                    // Its door's trigger is round the player's spawn.
                    PublicToilet toilet = new GameObject("Toilet").AddComponent<PublicToilet>();
                    toilet.transform.position = new Vector3(0f, 0f, 1f);
                    TestStage.Trigger(toilet, new Vector3(3f, 2f, 3f));
                    Serialized.Fill(Serialized.Set(toilet, "sequence", MenuSequence<OutfitSwitchTrack, OutfitSwitchClip>("ToiletSequence", toilet.transform)));
                }
            };
            Player player = game.NewGame(build);
            OutfitSwitchMenu menu = Serialized.Get<OutfitSwitchMenu>(Core.Instance.UIManager, "outfitSwitchUI");
            // Only the player's own character's outfit 2 is unlocked here, so button 2 can be
            // accepted while button 3 is refused below.
            Unlock(Array.Find(Serialized.Get<OutfitUnlockable[]>(menu, "outfitUnlockables"), o => o.character == player.character && o.outfitIndex == 2));
            // The toilet's sequence previews the outfits on the player's own model.
            PlayableDirector sequence = GameObject.Find("ToiletSequence").GetComponent<PlayableDirector>();
            foreach (PlayableBinding output in sequence.playableAsset.outputs)
            {
                // Every output of the timeline, whatever its track type, is bound to the same
                // character visual object.
                sequence.SetGenericBinding(output.sourceObject, player.characterVisual.gameObject);
            }

            // The spray button goes in.
            Rewired.ReInput.controllers.Keyboard.Press(KeyCode.F);
            Click(game, menu, () => menu.IsTransitioning, 3);
            // 30 more steps give the refused click time to show any effect; the outfit must still
            // be 0.
            game.Host.Step(30);
            Assert.Equal(0, player.outfit);
            Click(game, menu, () => menu.IsTransitioning, 2);
            // The accepted click changes the player at once, before the menu closes.
            Assert.Equal(2, player.outfit);
            Walks(game, player);
            // The door opens again: the toilet can be used again.
            Assert.True(GameObject.Find("Toilet").GetComponent<PublicToilet>().CanSwap);
            // The choice is also stored in the save slot's progress for the player's character.
            Assert.Equal(2, GameSession.Saves.CurrentSaveSlot.GetCharacterProgress(player.character).outfit);

            // The second NewGame on the same session must bring the saved outfit back on the new
            // player.
            player = game.NewGame(build, false);
            Assert.Equal(2, player.outfit);
        }

        [Fact]
        public void AGearSkinPickedAtAStyleSwitchIsPutOnTheGearAndSaved()
        {
            using GameSession game = new GameSession();
            Action<Stage> build = stage =>
            {
                if (stage == Content.StartStage)
                {
                    // No switch object or trigger is built; the test enters this sequence by hand
                    // below.
                    MenuSequence<StyleSwitchTrack, StyleSwitchClip>("StyleSwitchSequence");
                }
            };
            Player player = game.NewGame(build);
            StyleSwitchMenu menu = Serialized.Get<StyleSwitchMenu>(Core.Instance.UIManager, "styleSwitchUI");
            // Skateboard skin 4 is unlocked so that clicking button 4 can pick it.
            Unlock(Serialized.Get<MoveStyleSkin[]>(menu, "skateboardUnlockables")[4]);

            PlayableDirector sequence = GameObject.Find("StyleSwitchSequence").GetComponent<PlayableDirector>();
            SequenceHandler.instance.StartEnteringSequence(sequence);
            Click(game, menu, () => menu.IsTransitioning, 4);
            Walks(game, player);
            // Assert.Same requires the very texture the constructor holds for skin 4 to be on the
            // first skateboard material.
            Texture skin = player.CharacterConstructor.GetMoveStyleSkinTexture(MoveStyle.SKATEBOARD, 4);
            Assert.Same(skin, MoveStyleLoader.GetMoveStyleMaterials(player, MoveStyle.SKATEBOARD)[0].mainTexture);
            Assert.Equal(4, GameSession.Saves.CurrentSaveSlot.GetCharacterProgress(player.character).moveStyleSkin);

            player = game.NewGame(build, false);
            // The skin is back on the gear after the new game, so it came from the save.
            Assert.Same(player.CharacterConstructor.GetMoveStyleSkinTexture(MoveStyle.SKATEBOARD, 4), MoveStyleLoader.GetMoveStyleMaterials(player, MoveStyle.SKATEBOARD)[0].mainTexture);
        }

        [Fact]
        public void ACharacterSwitchedToIsSavedAndSpawnedNextTimeAndItsNPCLeavesTheStage()
        {
            using GameSession game = new GameSession();
            Action<Stage> build = stage =>
            {
                if (stage == Content.StartStage)
                {
                    // An NPC showing girl1 is placed 3 units along x; its isActive is checked
                    // before and after the swap.
                    TestStage.Add<NPC>("GirlNPC", new Vector3(3f, 0f, 0f)).character = Characters.girl1;
                }
            };
            Player player = game.NewGame(build);
            NPC twin = TestStage.Find<NPC>("GirlNPC");
            Assert.True(twin.isActive);

            // As the character select swaps the player for the character picked in its circle.
            player.SetCharacter(Characters.girl1);
            // Switching to girl1 turns off the NPC of the same character, so the player and that
            // NPC are not on stage together.
            Assert.False(twin.isActive);
            // SetCharacter alone already stores girl1 as the slot's current character, with no
            // menu involved.
            Assert.Equal(Characters.girl1, GameSession.Saves.CurrentSaveSlot.currentCharacter);

            player = game.NewGame(build, false);
            // The next game spawns the saved character.
            Assert.Equal(Characters.girl1, player.character);
        }
    }
}
