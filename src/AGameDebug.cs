/*
 * Defines the per-platform debug hook. A concrete subclass receives the base module, save manager,
 * input and UI manager through the constructor and keeps them in protected fields. Each Update
 * call polls keyboard input and then joystick input. Dispose drops all four references, so
 * subclass code must not use them after it runs.
 */
using UnityEngine;

namespace Reptile
{
    /// <summary>Platform independent interface, use: Core.Instance.gameDebug</summary>
    public abstract class AGameDebug
    {
        public abstract bool IsShowingDebugMenu { get; }
        
        protected BaseModule baseModule;
        protected SaveManager saveManager;
        protected GameInput   gameInput;
        protected UIManager   uIManager;

		public AGameDebug(BaseModule baseModule, SaveManager saveManager, GameInput gameInput, UIManager uIManager)
		{
             this.baseModule   = baseModule;
             this.saveManager  = saveManager;
             this.gameInput    = gameInput;
             this.uIManager    = uIManager;
		}
		
        public virtual void Dispose()
        {
            // This only clears the references and disposes none of the subsystems; Core disposes
            // those itself during teardown.
            baseModule = null;
            saveManager = null;
            gameInput = null;
            uIManager = null;
        }

        public virtual void Update()
        {
            UpdateInput();
        }

        /// <summary>
        /// Keyboard input is polled before joystick input each frame, and a subclass that overrides
        /// this replaces both calls.
        /// </summary>
        protected virtual void UpdateInput()
        {
            UpdateKeyboardInput();
            UpdateJoystickInput();
        }

        protected abstract void InitializeFPSCounter();
        protected abstract void UpdateKeyboardInput();
        protected abstract void UpdateJoystickInput();
        public abstract void ToggleDebugMenu();
        public abstract void ToggleFPSCounter();
        public abstract void CycleFPSCounterPreset();
        public abstract void RestartStage();
        public abstract void SelectStage(Stage stage);
        public abstract void CycleQualitySettings();
        public abstract void UpdateLocalizationLanguage(SystemLanguage systemLanguage);
    }
}
