using System;
using System.Collections.Generic;
using System.IO;
using Reptile;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Player = Rewired.Player;

namespace Host
{
    /// <summary>
    /// The engine's part: builds the world (boot scene, scene contents, asset bundles), starts the
    /// boot scene and runs frames at 60 a second. Inputs are Rewired action names pressed for one
    /// frame. The program and the tests both start the game here.
    /// </summary>
    public sealed class GameHost
    {
        public const float FrameTime = 1f / 60f;

        /// <summary>The game's data next to the program, as a built game ships it.</summary>
        public static string DefaultStreamingAssets => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>The default save folder: under the user's home.</summary>
        public static string DefaultDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".reptile", "data");

        /// <summary>Wall-clock time of the last frame's end: the game's storage thread and save waits run on real time, so frames do too.</summary>
        private readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        private GameHost()
        {
        }

        /// <summary>
        /// Builds the world for the given save folder and loads the boot scene, whose Bootstrap
        /// starts the game on the first frames.
        /// </summary>
        public static GameHost Start(string dataFolder, string streamingAssets = null, SystemLanguage systemLanguage = SystemLanguage.English)
        {
            Engine.Reset();
            ReloadGameStatics();
            Directory.CreateDirectory(dataFolder);
            Engine.SetDataPaths(Path.GetFullPath(dataFolder), Path.GetFullPath(streamingAssets ?? DefaultStreamingAssets));
            Engine.SetPlayerSettings(systemLanguage,
                new Resolution { width = 1280, height = 720, refreshRate = 60 },
                new Resolution { width = 1920, height = 1080, refreshRate = 60 });
            Application.targetFrameRate = 60;
            Content.Register();
            Engine.Start(Content.BootstrapScene);
            return new GameHost();
        }

        /// <summary>
        /// A game started again in the same process begins as in a new one: the game's static
        /// references to an earlier game's objects, singletons and event handlers are cleared.
        /// </summary>
        private static void ReloadGameStatics()
        {
            System.Reflection.Assembly game = typeof(Core).Assembly;
            foreach (Type type in game.GetTypes())
            {
                if (type.ContainsGenericParameters)
                {
                    continue;
                }
                foreach (System.Reflection.FieldInfo field in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    object value = field.IsLiteral || field.IsInitOnly || field.FieldType.IsValueType ? null : field.GetValue(null);
                    if (value is Delegate || value is UnityEngine.Object || (value != null && value.GetType().Assembly == game))
                    {
                        field.SetValue(null, null);
                    }
                }
            }
        }

        public bool HasQuit => Engine.QuitRequested;

        /// <summary>Runs frames of 1/60 s.</summary>
        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames && !Engine.QuitRequested; i++)
            {
                Frame();
            }
        }

        /// <summary>One frame of 1/60 s, lasting at least that long on the wall clock, as the engine's frames at 60 a second do.</summary>
        private void Frame()
        {
            Engine.Step(FrameTime);
            double wait = FrameTime * 1000.0 - clock.Elapsed.TotalMilliseconds;
            if (wait > 0)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(wait));
            }
            clock.Restart();
        }

        /// <summary>Runs frames until the condition holds or the time runs out; true if it holds.</summary>
        public bool RunUntil(Func<bool> condition, float seconds = 30f)
        {
            for (int i = 0; i < seconds * 60f; i++)
            {
                if (condition())
                {
                    return true;
                }
                if (Engine.QuitRequested)
                {
                    return false;
                }
                Frame();
            }
            return condition();
        }

        /// <summary>Presses the action for one frame ("-Action" for its negative direction), then lets the game settle.</summary>
        public bool Press(string actionName)
        {
            return Hold(1, actionName);
        }

        /// <summary>
        /// Holds the actions together ("-Action" for its negative direction) for the given frames, then lets the game settle:
        /// scene loads finish and menu transitions end. False when no binding of the first player holds an action.
        /// </summary>
        public bool Hold(int frames, params string[] actionNames)
        {
            Player player = ReInput.isReady ? ReInput.players.GetPlayer(0) : null;
            for (int i = 0; i < frames; i++)
            {
                foreach (string actionName in actionNames)
                {
                    if (player == null || !(actionName.StartsWith("-") ? PressNegative(player, actionName.Substring(1)) : player.PressAction(actionName)))
                    {
                        return false;
                    }
                }
                Step();
            }
            Settle();
            return true;
        }

        /// <summary>"-UIVertical": the key that pushes the axis action the negative way (down, left).</summary>
        private static bool PressNegative(Player player, string actionName)
        {
            InputAction action = ReInput.mapping.GetAction(actionName);
            List<ActionElementMap> bindings = new List<ActionElementMap>();
            if (action == null || player.controllers.maps.GetElementMapsWithAction(action.id, false, bindings) == 0)
            {
                return false;
            }
            ActionElementMap binding = bindings.Find(b => b.axisContribution == Pole.Negative && b.controllerMap.controllerType == ControllerType.Keyboard);
            if (binding == null)
            {
                return false;
            }
            ReInput.controllers.Keyboard.Press(binding.elementIdentifierId);
            return true;
        }

        /// <summary>Runs at least half a second (the title blinks its text that long before it logs in), then until nothing loads and no menu moves, up to the given time.</summary>
        public void Settle(float seconds = 20f)
        {
            Step(30);
            RunUntil(IsSettled, seconds);
        }

        public static bool IsSettled()
        {
            Core core = Core.Instance;
            if (core == null || !core.IsCoreInitialized)
            {
                return false;
            }
            if (core.BaseModule.IsLoading || core.UIManager.Overlay.IsShowingLoadingScreen)
            {
                return false;
            }
            // Menus animate in and out; a pressed menu button holds navigation off through its press delay.
            MenuNavigationController menus = core.UIManager.GetComponent<MenuNavigationController>();
            if (menus.IsTransitioning)
            {
                return false;
            }
            return !menus.IsShowingAnyMenu || EventSystem.current == null || EventSystem.current.sendNavigationEvents;
        }

        /// <summary>Application.Quit: OnApplicationQuit (the game saves), then the world is torn down.</summary>
        public void Quit()
        {
            Application.Quit(0);
            Step();
        }

        /// <summary>
        /// The screen's stand-in: the selected UI element's name and text; else, in a stage, the player's position and running
        /// ability and the texts the gameplay UI shows; else the active scene.
        /// </summary>
        public static string Screen()
        {
            string scene = "[" + SceneManager.GetActiveScene().name + "] ";
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected == null || !selected.activeInHierarchy)
            {
                Reptile.Player runner = WorldHandler.instance != null ? WorldHandler.instance.GetCurrentPlayer() : null;
                GameplayUI hud = UnityEngine.Object.FindObjectOfType<GameplayUI>();
                if (runner == null || hud == null)
                {
                    return scene + "nothing selected";
                }
                string ability = runner.ability != null ? runner.ability.GetType().Name : "no ability";
                List<string> texts = new List<string>();
                foreach (TMP_Text shown in hud.transform.root.GetComponentsInChildren<TMP_Text>())
                {
                    // Buttons' labels aside: with nothing selected the HUD shows no button.
                    if (!string.IsNullOrEmpty(shown.text) && shown.GetComponentInParent<UnityEngine.UI.Selectable>() == null)
                    {
                        texts.Add(shown.name + ": " + shown.text);
                    }
                }
                return scene + "player at " + runner.transform.position + ", " + ability + (texts.Count > 0 ? " | " + string.Join(" | ", texts) : string.Empty);
            }
            TMP_Text label = selected.GetComponentInChildren<TMP_Text>();
            string text = label != null ? label.text : string.Empty;
            return scene + selected.name + ": " + text;
        }
    }
}
