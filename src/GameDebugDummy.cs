/*
 * No-op debug implementation: the debug menu always reports hidden, and every debug action and
 * input update does nothing.
 */
using UnityEngine;

namespace Reptile
{
	public class GameDebugDummy : AGameDebug
	{
		public GameDebugDummy(BaseModule baseModule, SaveManager saveManager, GameInput gameInput, UIManager uIManager) : base(baseModule, saveManager, gameInput, uIManager)
		{
			// The constructor's only effect is disabling a controller map on the game input.
			gameInput.DisableControllerMap(3, 0);
		}

		public override bool IsShowingDebugMenu 
		{
			get
			{
				return false;
			}
		}

		protected override void InitializeFPSCounter()
		{
		}

		protected override void UpdateJoystickInput()
		{
		}

		protected override void UpdateKeyboardInput()
		{
		}

		public override void ToggleDebugMenu()
		{
		}

		public override void ToggleFPSCounter()
		{
		}

		public override void CycleFPSCounterPreset()
		{
		}

		public override void RestartStage()
		{
		}

		public override void SelectStage(Stage stage)
		{
		}
		
		public override void CycleQualitySettings()
		{
		}

		public override void UpdateLocalizationLanguage(SystemLanguage systemLanguage)
		{
		}
	}
}
