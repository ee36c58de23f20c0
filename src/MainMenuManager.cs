/*
 * Handles main menu buttons. Each menu switch hides the main menu through the UI manager before
 * showing the slots or options menu, and quitting goes through the application utility.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

namespace Reptile
{
	public class MainMenuManager : AMenuController
	{
		[SerializeField] 
		private Button quitBtn;
		
		public void Init(BaseModule baseModule, UIManager uIManager, SaveManager saveManager)
		{
			this.uIManager = uIManager;
		}

		/// <summary>
		/// The main menu is hidden first so that only the slots menu remains on screen.
		/// </summary>
		public void ShowSaveSlotMenu()
		{
			uIManager.HideMainMenu();
			uIManager.ShowSlotsMenu();
		}
		
		public void ShowOptionsMenu()
		{
			uIManager.HideMainMenu();
			uIManager.ShowOptionsMenu();
		}

		public void QuitGame()
		{
			ApplicationUtility.QuitApplication();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		private void HideQuitButton()
		{
			quitBtn.gameObject.SetActive(false);
		}
	}
}
