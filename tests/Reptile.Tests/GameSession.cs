using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Host;
using Reptile;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Reptile.Tests
{
    /// <summary>
    /// The game started through the host in its own data folder, logged in as BaseModule logs in,
    /// and quit as the engine quits it (OnApplicationQuit saves, then the world is destroyed).
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        public readonly string Data = Directory.CreateTempSubdirectory().FullName;
        public GameHost Host;

        public static SaveManager Saves => Core.Instance.SaveManager;
        public static AStorage Storage => Core.Instance.Platform.Storage;
        public string LocalFile(string name) => Path.Combine(Data, SaveManager.SAVE_DATA_DIRECTORY, name);
        public string CloudFile(string name) => Path.Combine(Directory.GetDirectories(Path.Combine(Data, "SteamCloud"))[0], name);

        public void Dispose()
        {
            Host?.Quit();
        }

        /// <summary>Quits the running game, starts it again on the same folder and runs it to the title.</summary>
        public void Boot(SystemLanguage language = SystemLanguage.English)
        {
            Dispose();
            Host = GameHost.Start(Data, CopyStreamingAssets(), language);
            Host.Settle();
            // The title's menus finish their transitions, as they do before a player presses on.
            Host.Step(120);
            Assert.True(Core.Instance.IsCoreInitialized);
        }

        /// <summary>The game's data in the session's folder (once), with a second language to switch to.</summary>
        public string CopyStreamingAssets()
        {
            string streaming = Path.Combine(Data, "StreamingAssets");
            if (!Directory.Exists(streaming))
            {
                // The game's data, with a second language to switch to.
                foreach (string file in Directory.GetFiles(GameHost.DefaultStreamingAssets, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(streaming, Path.GetRelativePath(GameHost.DefaultStreamingAssets, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                File.Copy(Path.Combine(streaming, "Localization", "English.fods"), Path.Combine(streaming, "Localization", "German.fods"));
            }
            return streaming;
        }

        /// <summary>Runs frames until the condition holds; frames, like the storage thread, run in real time.</summary>
        public bool Wait(Func<bool> condition, double seconds = 20)
        {
            return Host.RunUntil(condition, (float)seconds);
        }

        /// <summary>Waits until every queued transaction and every save has finished.</summary>
        public void Flush()
        {
            // The storage thread takes a transaction off the queue before it marks it active, so an empty queue and an idle storage
            // can be seen mid-write. A marker queued last starts only when all before it are done.
            ATransaction marker = null;
            Assert.True(Wait(() =>
            {
                if (marker == null || marker.IsDone && (Storage.IsAnyTransactionPending || Saves.IsSaving))
                {
                    marker = Storage.CreateDirectory("", false);
                }
                return marker.IsDone && !Storage.IsAnyTransactionPending && !Saves.IsSaving;
            }));
        }

        /// <summary>The errors and exceptions the game logs from now on, until the next start.</summary>
        public static List<string> LoggedErrors()
        {
            List<string> errors = new List<string>();
            Application.logMessageReceived += (text, trace, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception)
                {
                    errors.Add(text);
                }
            };
            return errors;
        }

        /// <summary>Starts a coroutine on Core; the result tells when it has ended.</summary>
        public Func<bool> Start(IEnumerator routine)
        {
            bool done = false;
            Core.Instance.StartCoroutine(RunToEnd(routine, () => done = true));
            return () => done;
        }

        /// <summary>Runs a coroutine on Core to its end.</summary>
        public void Run(IEnumerator routine)
        {
            Assert.True(Wait(Start(routine)));
        }

        private static IEnumerator RunToEnd(IEnumerator routine, Action done)
        {
            yield return routine;
            done();
        }

        /// <summary>The login as BaseModule runs it: the platform login, then the five user-data loaders.</summary>
        public void Login()
        {
            Run(LoginRoutine());
            Flush();
        }

        public static IEnumerator LoginRoutine()
        {
            AUser user = Core.Instance.Platform.User;
            yield return user.LoginASync();
            yield return user.LoadUserSaveData();
        }

        /// <summary>
        /// Boots, logs in and starts slot 0, a new game or the saved one, through the main menu and the save-slot menu; returns once the stage is set up
        /// with the player spawned. Each stage's scene also holds what build makes in it (built before the stage wakes, as the engine loads a scene).
        /// </summary>
        public Player NewGame(Action<Stage> build = null, bool newGame = true)
        {
            Boot();
            // A key on the splash screen logs in and loads the main menu, where the game starts as the save-slot menu starts it.
            Rewired.ReInput.controllers.Keyboard.Press(KeyCode.Space);
            Assert.True(Wait(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "mainMenu" && GameHost.IsSettled(), 60));
            foreach (Stage stage in Content.Stages)
            {
                Stage built = stage;
                Engine.RegisterScene(stage.ToString(), () =>
                {
                    StageScenes.Build(built);
                    build?.Invoke(built);
                });
            }
            // Play, then slot 0: the save-slot menu starts a new game in an empty slot and loads an occupied one.
            Assert.Equal(newGame, !Saves.IsSaveSlotOccupied(0));
            Assert.True(Host.Press("UISubmit") && Host.Press("UISubmit"));
            // Loaded once the loading screen's extended time is over: then the player's input is on.
            Assert.True(Wait(() => Core.Instance.BaseModule.IsPlayingInStage && Core.Instance.BaseModule.StageManager?.IsExtendingLoadingScreen == false
                && GameHost.IsSettled() && WorldHandler.instance?.GetCurrentPlayer() != null, 60));
            return WorldHandler.instance.GetCurrentPlayer();
        }

        /// <summary>Waits for the popup the Overlay shows and clicks its first (OK) or second (Cancel) button.</summary>
        public void AnswerPopup(int option)
        {
            UIPopup popup = Core.Instance.UIManager.Overlay.popup;
            Assert.True(Wait(() => popup.IsEnabled));
            Button[] buttons = popup.GetComponentsInChildren<Button>();
            buttons[option - 1].onClick.Invoke();
        }
    }
}
