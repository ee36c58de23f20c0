/*
 * Shows a dismissible notification as a menu, with text that the localizer resolves from a key
 * plus inserted strings. Init must supply input, module, localizer and UI manager before any other
 * call. The key and inserts are stored, so while the menu is active a change of last active
 * controller rebuilds the text and refreshes its button glyphs. Activate switches input to a
 * single controller map and subscribes to controller changes. A new press of button 2 pops the
 * menu, and Deactivate hands input back to the stage player when no other menu remains.
 */
using Rewired;
using TMPro;
using UnityEngine;

namespace Reptile
{
	public class GameNotificationUI : AMenuController
	{
		[SerializeField] public TextMeshProUGUI messageText;
		
		private string currentLocalizationKey = string.Empty;
		
		private GameInput gameInput;
		private BaseModule baseModule;
		private IGameTextLocalizer localizer;
		private string[] currentTextsToInsert;

		public void Init(GameInput gameInput, BaseModule baseModule, IGameTextLocalizer localizer, UIManager uIManager)
		{
			this.gameInput = gameInput;
			this.baseModule = baseModule;
			this.localizer = localizer;
			this.uIManager = uIManager;
		}

		public void SetNotificationText(string localizationKey, params string[] textsToInsert)
		{
			currentLocalizationKey = localizationKey;
			currentTextsToInsert = textsToInsert;
			string notificationText = localizer.GetNotificationText(currentLocalizationKey, currentTextsToInsert);
			messageText.text = notificationText;
			uIManager.UpdateTextMeshProCurrentControllerButtonGlyph(messageText);
		}

		public void SetNotificationText(NotificationTextAsset textAsset, params string[] textsToInsert)
		{
			SetNotificationText(textAsset.localizationKey, textsToInsert);
		}

		public override void Activate()
		{
			base.Activate();
			EnableMenuInput();

			gameInput.ListenToLastActiveControllerChanged(OnActiveControllerChanged, 0);
		}

		public override void Deactivate()
		{
			base.Deactivate();

			if (!uIManager.IsShowingAnyMenu && baseModule.IsPlayingInStage)
            {
				baseModule.StageManager.RestoreCurrentPlayerInput();
            }

			// Unsubscribes with the same handler and argument used in Activate.
			gameInput.StopListenToLastActiveControllerChanged(OnActiveControllerChanged, 0);
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			// Pops the menu if it is destroyed while still shown. The null checks cover
			// destruction before Init has assigned the references.
			if (IsEnabled && uIManager != null && uIManager.IsShowingAnyMenu) {
				uIManager.PopCurrentMenuInstant();
			}

			if (gameInput != null) {
				gameInput.StopListenToLastActiveControllerChanged(OnActiveControllerChanged, 0);
			}
		}

		private void EnableMenuInput()
		{
			gameInput.DisableAllControllerMaps();
			gameInput.EnableControllerMap(1, 0);
		}

		private void Update()
		{
			if(gameInput.GetButtonNew(2, 0) && IsEnabled)
			{
				DismissNotification();
			}
		}

		private void DismissNotification()
		{
			uIManager.PopCurrentMenuInstant();
		}
		
		private void OnActiveControllerChanged(int playerId, ControllerType lastActiveControllerType)
		{
			SetNotificationText(currentLocalizationKey, currentTextsToInsert);
		}
	}
}
