/*
 * Checks the game's input through Core's GameInput by stepping real frames: each test starts a
 * host in a fresh temp data folder, presses keys or joystick elements, steps a frame and reads
 * actions back. StartGame, Press and Wait are the shared helpers. Rebind follows the options
 * menu's two calls: poll the pressed element, then reassign the action's first binding on that
 * controller to it. Saving and loading finish later, so tests wait on IsSaving or a transaction's
 * IsDone before using settings. Only the last test starts twice over one folder, to cover a later
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Host;
using Reptile;
using Rewired;
using Steamworks;
using TMPro;
using UnityEngine;
using Xunit;
using Action = RewiredConsts.Action;

namespace Reptile.Tests
{
    /// <summary>The game's input as Core creates it: actions, remapping, saved bindings, controllers.</summary>
    public class InputTests
    {
        /// <summary>
        /// The remapping call below takes the in-game map id as an int, so it is cast once here.
        /// </summary>
        private const int InGame = (int)ControllerMapID.InGame;

        /// <summary>Starts the game in its own temp data folder and runs it up to the title.</summary>
        internal static GameHost StartGame(string dataFolder = null)
        {
            // Without a folder, each start gets a new GUID-named folder under the temp path, so
            // one test's saved settings never reach another; passing a folder reuses it across
            // starts.
            GameHost game = GameHost.Start(dataFolder ?? Path.Combine(Path.GetTempPath(), "reptile-tests", Guid.NewGuid().ToString("N")));
            game.Settle();
            // Fails here, at startup, instead of in a later assertion on a half-started game.
            Assert.True(GameHost.IsSettled());
            return game;
        }

        private static void Press(GameHost game, KeyCode key)
        {
            // The key is only read on the following Step, so a check after Press sees exactly one
            // frame of it; the next Step with no press already reads it as released.
            ReInput.controllers.Keyboard.Press(key);
            game.Step();
        }

        /// <summary>Runs frames until done (the storage works on its own thread), up to 10 s of real time.</summary>
        internal static void Wait(GameHost game, Func<bool> done)
        {
            // The limit is wall-clock time, not frames, because the storage thread's progress
            // doesn't depend on frame count.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
            {
                game.Step();
                // The short sleep gives the storage thread time between frames instead of
                // spinning.
                Thread.Sleep(2);
            }
            // Checked again after the loop so a timeout fails the test instead of returning
            // quietly.
            Assert.True(done());
        }

        /// <summary>The options' rebinding: poll the element pressed, then reassign the action's binding on that controller to it.</summary>
        private static ActionElementMap Rebind(GameHost game, Controller controller, int actionId, System.Action press)
        {
            RewiredRemappingHandler remapping = Core.Instance.GameInput.RewiredRemappingHandler;
            // Takes the action's first element map on this controller as the binding to replace;
            // the [0] throws if the action has no binding there.
            ActionElementMap binding = Core.Instance.GameInput.RewiredMappingHandler
                .GetAllControllerActionElementMaps(actionId, controller.id, controller.type)[0];
            // The press must land before the Step so DetectPollForButton finds it in that frame.
            press();
            game.Step();
            Assert.True(remapping.DetectPollForButton(controller, out ControllerPollingInfo info));
            // Replaces the binding in the in-game map on the positive pole; the returned map is
            // the new binding, whose key the tests check.
            Assert.True(remapping.AttemptElementReassignment(controller, info, actionId, InGame, Pole.Positive, binding, out ActionElementMap updated));
            return updated;
        }

        private static ActionElementMap Rebind(GameHost game, int actionId, KeyCode key)
        {
            return Rebind(game, ReInput.controllers.Keyboard, actionId, () => ReInput.controllers.Keyboard.Press(key));
        }

        [Fact]
        public void AKeyPressedIsReadByTheGameThroughItsEnabledMapsOnly()
        {
            GameHost game = StartGame();
            GameInput input = Core.Instance.GameInput;

            // Space is SkipSequenceHold in the UI map (on) and Jump in the in-game map (off at start).
            Press(game, KeyCode.Space);
            // In one frame Space reads as both newly pressed and held for SkipSequenceHold, while
            // Jump stays off because its map is disabled.
            Assert.True(input.GetButtonNew(Action.SkipSequenceHold));
            Assert.True(input.GetButtonHeld(Action.SkipSequenceHold));
            Assert.False(input.GetButtonNew(Action.Jump));
            Assert.True(input.IsPlayerControllerKeyboard());

            // One frame with no press: the action reads as released, so a Press lasts exactly one
            // frame.
            game.Step();
            Assert.False(input.GetButtonHeld(Action.SkipSequenceHold));
            Assert.True(input.GetButtonUp(Action.SkipSequenceHold));

            // Once the in-game map is on, the same key reads as Jump.
            input.EnableControllerMap(InGame);
            Press(game, KeyCode.Space);
            Assert.True(input.GetButtonNew(Action.Jump));
        }

        [Fact]
        public void ARebindMovesTheActionAndSurvivesASaveAndLoadOfTheSettings()
        {
            GameHost game = StartGame();
            GameInput input = Core.Instance.GameInput;
            SaveManager saveManager = Core.Instance.SaveManager;
            input.EnableControllerMap(InGame);

            Assert.Equal(KeyCode.K, Rebind(game, Action.Jump, KeyCode.K).keyCode);
            Press(game, KeyCode.K);
            Assert.True(input.GetButtonNew(Action.Jump));
            // Space no longer gives Jump, so the rebind replaced the old key instead of adding a
            // second one.
            Press(game, KeyCode.Space);
            Assert.False(input.GetButtonNew(Action.Jump));

            saveManager.SaveSettings();
            // The map must not change until the save has finished, or the save could record the
            // defaults set next.
            Wait(game, () => !saveManager.IsSaving);
            // Putting the keyboard's in-game map back to its default turns K off, so the K that
            // works later can only come from the loaded settings.
            input.RewiredMappingHandler.SetDefaultControllerMap(InGame, ReInput.controllers.Keyboard, 0);
            Press(game, KeyCode.K);
            Assert.False(input.GetButtonNew(Action.Jump));

            // Settings are reset before the local load, so the bindings applied next come from
            // what the load read.
            saveManager.ResetSettings();
            ATransaction load = saveManager.LoadSettingsLocal();
            Wait(game, () => load.IsDone);
            Assert.True(load.IsSuccess);
            // Loading alone doesn't touch Rewired; the loaded bindings only take effect through
            // ApplyInputSettings.
            input.ApplyInputSettings(saveManager.Settings.inputSettings);
            Press(game, KeyCode.K);
            Assert.True(input.GetButtonNew(Action.Jump));
            Press(game, KeyCode.Space);
            Assert.False(input.GetButtonNew(Action.Jump));
        }

        [Fact]
        public void ARebindOntoAKeyOfAnotherActionIsReportedAsAConflict()
        {
            GameHost game = StartGame();
            RewiredRemappingHandler remapping = Core.Instance.GameInput.RewiredRemappingHandler;
            Keyboard keyboard = ReInput.controllers.Keyboard;

            // Both rebinds replace Jump's first binding, so the second one moves Jump from K to F:
            // K is free, F is not.
            Assert.False(remapping.DetectConflictInMapping(keyboard, Rebind(game, Action.Jump, KeyCode.K)));
            // F is Spray's key in the in-game map.
            Assert.True(remapping.DetectConflictInMapping(keyboard, Rebind(game, Action.Jump, KeyCode.F)));
            List<RewiredRemappingHandler.ConflictInfo> conflicts = new List<RewiredRemappingHandler.ConflictInfo>();
            // Both sides of the clash are listed: the action already on F and the action just
            // moved onto it.
            remapping.RetrieveConflictingActionIds(keyboard, new[] { InGame }, conflicts);
            Assert.Contains(conflicts, c => c.actionId == Action.Spray);
            Assert.Contains(conflicts, c => c.actionId == Action.Jump);
        }

        [Fact]
        public void AJoystickConnectedGetsItsGuidAndGlyphsFromItsSteamInputType()
        {
            GameHost game = StartGame();
            GameInput input = Core.Instance.GameInput;
            // The expected GUID comes from a serialized field on Core and, as a string, is the key
            // into the glyph dictionary.
            Guid dualSense = new Guid(Serialized.Get<InputControllerGuidData>(Core.Instance, "inputControllerGuidData").dualSenseGuid);
            ButtonSpriteData sprites = Core.Instance.platformData.buttonSpriteData;
            // The start gives each pad family its own glyphs.
            TMP_SpriteAsset dualSenseGlyphs = Serialized.Get<ButtonSpriteDictionary>(sprites, "buttonSpriteAssets")[dualSense.ToString()];
            // Makes sure the final check can't pass on the default glyphs.
            Assert.NotSame(sprites.defaultButtonSpriteAsset, dualSenseGlyphs);

            // The joystick gets a random hardware GUID, so the expected GUID can only come from
            // the Steam Input type registered next for the pad's id.
            Joystick pad = ReInput.controllers.ConnectJoystick("DualSense Wireless Controller", Guid.NewGuid());
            SteamInput.ConnectController(ESteamInputType.k_ESteamInputType_PS5Controller, pad.id);
            pad.Press(4);
            game.Step();

            // The pad's UI map was switched on when it connected, so its bottom button submits.
            Assert.True(input.GetButtonNew(Action.UISubmit));
            Assert.True(input.IsPlayerControllerJoystick());
            // The player's current joystick type GUID is the one mapped from the Steam Input type,
            // not the pad's hardware GUID.
            Assert.Equal(dualSense, input.RewiredControllerHandler.GetPlayerCurrentControllerTypeGuid(ControllerType.Joystick));
            // A new label has no sprite asset, so the one checked next can only be set by the
            // handler, from the current controller's GUID.
            TextMeshProUGUI label = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            new TextMeshProButtonSpriteHandler(sprites, input).SetCurrentControllerUITextButtonSpriteAsset(label);
            Assert.Same(dualSenseGlyphs, label.spriteAsset);
        }

        [Fact]
        public void APadsSavedRebindIsAppliedWhenThePadConnectsInALaterRun()
        {
            // The folder and the hardware GUID are fixed up front: the second start reuses the
            // folder, and the reconnected pad must match the saved one.
            string folder = Path.Combine(Path.GetTempPath(), "reptile-tests", Guid.NewGuid().ToString("N"));
            Guid hardware = Guid.NewGuid();
            GameHost game = StartGame(folder);
            Joystick pad = ReInput.controllers.ConnectJoystick("Pad", hardware);
            // In the first run, Jump moves to element 7 on this pad, and the settings holding it
            // are saved.
            Rebind(game, pad, Action.Jump, () => pad.Press(7));
            Core.Instance.SaveManager.SaveSettings();
            Wait(game, () => !Core.Instance.SaveManager.IsSaving);

            // The next run loads the settings before any pad is plugged in.
            game = StartGame(folder);
            GameInput input = Core.Instance.GameInput;
            ATransaction load = Core.Instance.SaveManager.LoadSettingsLocal();
            Wait(game, () => load.IsDone);
            // Applied while no pad is connected, so the pad's binding has to be kept and put in
            // place when the pad connects.
            input.ApplyInputSettings(Core.Instance.SaveManager.Settings.inputSettings);
            input.EnableControllerMap(InGame);
            pad = ReInput.controllers.ConnectJoystick("Pad", hardware);
            pad.Press(7);
            game.Step();
            // Element 7 gives Jump in the new run, and element 4 gives nothing for Jump.
            Assert.True(input.GetButtonNew(Action.Jump));
            pad.Press(4);
            game.Step();
            Assert.False(input.GetButtonNew(Action.Jump));
        }
    }
}
