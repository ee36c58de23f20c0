/*
 * Game-over menu with a resume button that restarts the stage and lifts the game-over pause, and a
 * quit button that ends the current game session. Init stores the UI manager and module and wires
 * the buttons. Show reports whether the menu is already up and hides the buttons if it is not, and
 * Activate shows them again and focuses resume.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
    public class DieMenu : AMenuController
    {
        public Button resumeBtn;
        public Button quitBtn;

        private BaseModule baseModule;

        /// <summary>
        /// Call once: each InitButtons call adds another pair of listeners, so a second call would
        /// run each action twice per click.
        /// </summary>
        public void Init(UIManager uIManager, BaseModule baseModule)
        {
            this.uIManager = uIManager;
            this.baseModule = baseModule;
            this.InitButtons();
        }

        public void InitButtons()
        {
            // The menu is hidden before the stage restarts, and the game-over pause is lifted
            // last.
            resumeBtn.onClick.AddListener(() =>
            {
                uIManager.HideDieMenu();
                Core.Instance.BaseModule.StageManager.RestartStage();
                baseModule.UnPauseGame(PauseType.GameOver);
            });

            quitBtn.onClick.AddListener(() =>
            {
                Core.Instance.BaseModule.QuitCurrentGameSession();
            });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // close this menu if it was open
            if (uIManager.IsInitialized && IsEnabled)
            {
                // Pops only while the UI manager is initialized and this menu is enabled, so the
                // stack does not keep a destroyed menu on top.
                uIManager.PopCurrentMenuInstant();
            }

            // Cleared so this object no longer holds the UI manager or module after destruction.
            uIManager = null;
            baseModule = null;
        }

        /// <summary>
        /// Returns true when already visible; otherwise hides both buttons and returns false, and
        /// the buttons return in Activate.
        /// </summary>
        public bool Show()
        {
            if (gameObject.activeInHierarchy)
            {
                return true;
            }
            else
            {
                resumeBtn.gameObject.SetActive(false);
                quitBtn.gameObject.SetActive(false);
                return false;
            }
        }

        public override void Activate()
        {
            base.Activate();

            resumeBtn.gameObject.SetActive(true);
            quitBtn.gameObject.SetActive(true);
            GameObject go = resumeBtn.gameObject;
            // Focus goes to resume, so keyboard or gamepad navigation starts there.
            uIManager.SetSelectedGameObject(go);
        }
    }
}
