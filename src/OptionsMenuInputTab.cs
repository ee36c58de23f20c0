/*
 * Runs an options tab where the player rebinds Rewired actions for keyboard/mouse and gamepad,
 * with one InputSelectionRowController per action row. Activate subscribes to controller change,
 * connect and disconnect events and lays out the columns. StartAttemptMappingAction swaps
 * controller maps and locks the rows, and the binder starts listening one frame later. Update then
 * drives the binder each frame until it stops, after which conflicts are marked on rows and the
 * map swap is undone a frame later. Per-device conflict flags are shared state: while set, losing
 * the gamepad or leaving the tab restores the saved input map and clears the row marks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Reptile
{
	public class OptionsMenuInputTab : AOptionsMenuTab
	{
		/// <summary>
		/// Begins rebinding one row. It returns early for Custom controllers, for movement-axis
		/// rows while a joystick is current, and when the row reports category -1 for the current
		/// controller type. listeningFor and the category are set before the coroutine, because the
		/// binder itself only starts one frame later in DelayListening.
		/// </summary>
		public void StartAttemptMappingAction(InputSelectionRowController inputSelectionRowController)
		{
			if (currentController.type == ControllerType.Custom)
			{
				return;
			}
			if (inputSelectionRowController.IsMovementAxis && currentController.type == ControllerType.Joystick)
			{
				return;
			}
			listeningForCategoryId = inputSelectionRowController.GetControllerMapCategoryId(currentController.type);
			if (listeningForCategoryId == -1)
			{
				listeningForCategoryId = -1;
				return;
			}
			SetupListeningControllerMaps();
			listeningFor = inputSelectionRowController;
			DisableInputSelectionRowsButtons();
			SetupControllerForMappingAttempt(listeningFor, currentController);
			ShowCancelBindingContainer();
			StartCoroutine(DelayListening());
		}

		/// <summary>
		/// The column setup relies on DetermineControllerAdjustments having set the can-adjust
		/// flags first. HideGamepadMovementAxisBindings runs after SetupControllerColumns, so
		/// movement-axis rows end with no gamepad cell even though ShowGamepadColumn just showed
		/// it.
		/// </summary>
		public override void Activate()
		{
			base.Activate();
			gameInput.ListenToLastActiveControllerChanged(OnLastActiveControllerChanged, 0);
			GameInput.OnControllerConnected += OnControllerConnected;
			GameInput.OnControllerDisconnected += OnControllerDisconnected;
			GameInput.OnControllerPreDisconnect += OnControllerPreDisconnect;
			DetermineControllerAdjustments();
			SetupControllerColumns();
			HideCancelBindingContainer();
			HideGamepadMovementAxisBindings();
			rewiredPlayerId = gameInput.FirstRewiredPlayer.id;
			currentController = rewiredControllerHandler.GetPlayerCurrentController(0);
		}

		/// <summary>
		/// Teardown runs only while isActive, so deactivating a tab that was never activated does
		/// not unsubscribe or roll back anything.
		/// </summary>
		public override void Deactivate()
		{
			if (isActive)
			{
				OnDeactivateInputTab();
			}
			base.Deactivate();
		}

		/// <summary>
		/// Only device kinds that can currently be adjusted are reset, so the gamepad is reset only
		/// while a joystick is connected. Keyboard and Mouse are separate controller types and are
		/// reset one after the other. Both conflict flags are cleared unconditionally before the
		/// settings are saved.
		/// </summary>
		public void ResetToDefault()
		{
			if (canAdjustGamepadBindings)
			{
				ResetControllerTypeToDefault(ControllerType.Joystick);
				ResetGamepadColumn();
			}
			if (canAdjustKeyboardMouseBindings)
			{
				ResetControllerTypeToDefault(ControllerType.Keyboard);
				ResetControllerTypeToDefault(ControllerType.Mouse);
				ResetKeyboardMouseColumn();
			}
			hasConflictedGamepadBindings = false;
			hasConflictedKeyboardMouseBindings = false;
			saveManager.SaveSettings();
		}

		/// <summary>
		/// Row controllers are collected once, from the children of inputFields as they exist at
		/// Awake. Every loop in this class walks this fixed array.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			gameInput = Core.Instance.GameInput;
			inputSelectionRowControllers = inputFields.GetComponentsInChildren<InputSelectionRowController>();
			rewiredControllerHandler = gameInput.RewiredControllerHandler;
			rewiredRemappingHandler = gameInput.RewiredRemappingHandler;
			rewiredMappingHandler = gameInput.RewiredMappingHandler;
			inputUIActionBinder = new RewiredInputUIActionBinder(rewiredMappingHandler, rewiredRemappingHandler, rewiredControllerHandler);
		}

		/// <summary>
		/// Per-frame polling happens only while the binder reports that a mapping is in progress.
		/// </summary>
		protected void Update()
		{
			if (inputUIActionBinder.IsMappingAction)
			{
				UpdateListeningForInput();
			}
		}

		/// <summary>
		/// Enables map 5 and disables map 1 for player 0. SetupMenuControllerMaps performs the
		/// exact reverse once listening ends.
		/// </summary>
		private void SetupListeningControllerMaps()
		{
			gameInput.EnableControllerMap(5, 0);
			gameInput.DisableControllerMap(1, 0);
		}

		/// <summary>
		/// Rows stop receiving raycasts, so pointer clicks cannot reach them during listening.
		/// HandleStopAttemptMappingAction re-enables them.
		/// </summary>
		private void DisableInputSelectionRowsButtons()
		{
			for (int i = 0; i < inputSelectionRowControllers.Length; i++)
			{
				inputSelectionRowControllers[i].DisableRaycastTarget();
			}
		}

		/// <summary>
		/// Picks the cell that shows the listening state. Any other controller type leaves the row
		/// unchanged.
		/// </summary>
		private void SetupControllerForMappingAttempt(InputSelectionRowController inputSelectionRowController, Controller controller)
		{
			if (controller.type == ControllerType.Joystick)
			{
				inputSelectionRowController.ShowAttemptMappingGamepadActionBinding();
				return;
			}
			if (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse)
			{
				inputSelectionRowController.ShowAttemptMappingKeyboardMouseActionBinding();
			}
		}

		private void ShowCancelBindingContainer()
		{
			cancelBindingContainer.SetActive(true);
		}

		/// <summary>
		/// The one-frame wait means the map swap from StartAttemptMappingAction is already in place
		/// when the binder starts. The binder receives every distinct bindable category across all
		/// rows, not just the selected row's category.
		/// </summary>
		private IEnumerator DelayListening()
		{
			yield return null;
			int[] bindableCategories = GetAllCurrentBindableCategories();
			inputUIActionBinder.StartAttemptMappingAction(rewiredPlayerId, bindableCategories);
			yield break;
		}

		/// <summary>
		/// The current controller is re-read for player 0 on every change. Only switches to a
		/// joystick get extra handling, and the previous controller is passed along for that.
		/// </summary>
		private void OnLastActiveControllerChanged(int playerId, ControllerType controllerType)
		{
			Controller lastActiveController = currentController;
			currentController = rewiredControllerHandler.GetPlayerCurrentController(0);
			if (controllerType == ControllerType.Joystick)
			{
				OnHandleLastActiveControllerChangedToGamepad(lastActiveController);
			}
		}

		/// <summary>
		/// If gamepad conflicts are pending and the previous controller was also a joystick, the
		/// saved map for that previous joystick's id is restored. This happens before glyphs are
		/// refreshed for the new pad.
		/// </summary>
		private void OnHandleLastActiveControllerChangedToGamepad(Controller lastActiveController)
		{
			if (hasConflictedGamepadBindings && lastActiveController.type == ControllerType.Joystick)
			{
				HandleHasConflictedBindings(ControllerType.Joystick, lastActiveController.id, rewiredPlayerId);
			}
			if (canAdjustGamepadBindings)
			{
				RefreshGamepadButtonGlyphs();
			}
		}

		private void RefreshGamepadButtonGlyphs()
		{
			for (int i = 0; i < inputSelectionRowControllers.Length; i++)
			{
				inputSelectionRowControllers[i].RefreshGamepadActionElementMap();
				inputSelectionRowControllers[i].RefreshGamepadButtonGlyph();
			}
		}

		/// <summary>
		/// The flags are recomputed on any connection, but only a joystick connection can reveal
		/// the gamepad column.
		/// </summary>
		private void OnControllerConnected(ControllerType controllerType, int controllerId)
		{
			DetermineControllerAdjustments();
			if (controllerType == ControllerType.Joystick)
			{
				OnGamepadConnected();
			}
		}

		/// <summary>
		/// In this class keyboard/mouse adjusting is always allowed. The gamepad flag follows
		/// whether any joystick is connected.
		/// </summary>
		private void DetermineControllerAdjustments()
		{
			canAdjustKeyboardMouseBindings = true;
			canAdjustGamepadBindings = gameInput.IsAnyJoystickControllerConnected();
		}

		private void OnGamepadConnected()
		{
			if (!canAdjustGamepadBindings)
			{
				return;
			}
			ShowGamepadColumn();
		}

		/// <summary>
		/// The header is shown only when both kinds are adjustable. Each row's gamepad cell is
		/// shown and its element map refreshed before its glyph is refreshed.
		/// </summary>
		private void ShowGamepadColumn()
		{
			gamepadColumnHeader.SetActive(canAdjustGamepadBindings && canAdjustKeyboardMouseBindings);
			for (int i = 0; i < inputSelectionRowControllers.Length; i++)
			{
				inputSelectionRowControllers[i].ShowGamepadBinding();
				inputSelectionRowControllers[i].RefreshGamepadActionElementMap();
				inputSelectionRowControllers[i].RefreshGamepadButtonGlyph();
			}
		}

		private void ShowKeyboardMouseColumn()
		{
			keyboardColumnHeader.SetActive(true);
			for (int i = 0; i < inputSelectionRowControllers.Length; i++)
			{
				inputSelectionRowControllers[i].ShowKeyboardMouseBinding();
				inputSelectionRowControllers[i].RefreshKeyboardMouseActionElementMap();
				inputSelectionRowControllers[i].RefreshKeyboardMouseBinding();
			}
		}

		/// <summary>
		/// If another joystick is still connected, only the glyphs are refreshed; otherwise the
		/// whole gamepad column is hidden.
		/// </summary>
		private void OnControllerDisconnected(ControllerType controllerType, int controllerId)
		{
			DetermineControllerAdjustments();
			currentController = rewiredControllerHandler.GetPlayerCurrentController(0);
			if (canAdjustGamepadBindings)
			{
				RefreshGamepadButtonGlyphs();
				return;
			}
			DisableGamepadColumn();
		}

		/// <summary>
		/// Restores the saved map for this controller, then clears every row's mark for this type
		/// along with the matching flag.
		/// </summary>
		private void HandleHasConflictedBindings(ControllerType controllerType, int controllerId, int playerId)
		{
			gameInput.RestoreSavedInputMap(controllerType, controllerId, playerId);
			ResetInputSelectionRowsConflictStates(controllerType);
		}

		/// <summary>
		/// The pre-disconnect event still carries the joystick's id, which lets conflicts be rolled
		/// back against it before it is gone.
		/// </summary>
		private void OnControllerPreDisconnect(ControllerType controllerType, int controllerId)
		{
			if (controllerType == ControllerType.Joystick)
			{
				HandleGamepadPredisconnect(controllerId);
			}
		}

		/// <summary>
		/// An active mapping is cancelled only if the current controller is a joystick, so
		/// keyboard/mouse listening survives a pad disconnect.
		/// </summary>
		private void HandleGamepadPredisconnect(int controllerId)
		{
			if (hasConflictedGamepadBindings)
			{
				HandleHasConflictedBindings(ControllerType.Joystick, controllerId, rewiredPlayerId);
			}
			if (inputUIActionBinder.IsMappingAction && currentController.type == ControllerType.Joystick)
			{
				CancelInputMapping();
			}
		}

		/// <summary>
		/// Keyboard and Mouse share one flag and one set of row marks, so clearing for either type
		/// clears both.
		/// </summary>
		private void ResetInputSelectionRowsConflictStates(ControllerType controllerType)
		{
			for (int i = 0; i < inputSelectionRowControllers.Length; i++)
			{
				SetConflictState(controllerType, inputSelectionRowControllers[i], false);
			}
			if (controllerType == ControllerType.Joystick)
			{
				hasConflictedGamepadBindings = false;
				return;
			}
			if (controllerType == ControllerType.Keyboard || controllerType == ControllerType.Mouse)
			{
				hasConflictedKeyboardMouseBindings = false;
			}
		}

		/// <summary>
		/// Axis rows match on both action id and pole, so the positive and negative halves of one
		/// axis are judged independently.
		/// </summary>
		private bool DetermineAxisConflict(List<RewiredRemappingHandler.ConflictInfo> conflicts, int actionId, Pole axisContribution)
		{
			return conflicts.FindIndex(0, (RewiredRemappingHandler.ConflictInfo conflictInfo) => conflictInfo.actionId == actionId && conflictInfo.axisContribution == axisContribution) >= 0;
		}

		/// <summary>
		/// Any conflict entry with the same action id counts, whatever its axis contribution.
		/// </summary>
		private bool DetermineConflict(List<RewiredRemappingHandler.ConflictInfo> conflicts, int actionId)
		{
			return conflicts.FindIndex(0, (RewiredRemappingHandler.ConflictInfo conflictInfo) => conflictInfo.actionId == actionId) >= 0;
		}

		private void SetConflictState(ControllerType controllerType, InputSelectionRowController inputSelectionRowController, bool hasConflict)
		{
			if (controllerType == ControllerType.Keyboard || controllerType == ControllerType.Mouse)
			{
				inputSelectionRowController.SetKeyboardMouseConflictedState(hasConflict);
				return;
			}
			if (controllerType == ControllerType.Joystick)
			{
				inputSelectionRowController.SetGamepadConflictedState(hasConflict);
			}
		}

		/// <summary>
		/// Conflicts are evaluated while listeningFor and currentController are still set. Every
		/// row is then refreshed and made clickable again. Clearing listeningFor and setting the
		/// category back to -1 returns the tab to its idle state.
		/// </summary>
		private void HandleStopAttemptMappingAction()
		{
			HandleConflicts(currentController);
			StopShowingMappingAttemptOnController(listeningFor, currentController);
			HideCancelBindingContainer();
			for (int i = 0; i < inputSelectionRowControllers.Length; i++)
			{
				inputSelectionRowControllers[i].RefreshGamepadButtonGlyph();
				inputSelectionRowControllers[i].RefreshKeyboardMouseBinding();
				inputSelectionRowControllers[i].EnableRaycastTarget();
			}
			listeningFor = null;
			listeningForCategoryId = -1;
		}

		/// <summary>
		/// With no conflict reported, the marks for this controller type are cleared. This lets a
		/// successful rebind remove earlier conflict marks.
		/// </summary>
		private void HandleConflicts(Controller controller)
		{
			if (inputUIActionBinder.HasConflict)
			{
				HandleConflictingInputBindings(controller);
				return;
			}
			ResetInputSelectionRowsConflictStates(controller.type);
		}

		/// <summary>
		/// A null list leaves the existing row marks and flags unchanged.
		/// </summary>
		private void HandleConflictingInputBindings(Controller controller)
		{
			List<RewiredRemappingHandler.ConflictInfo> conflictingActionIds = inputUIActionBinder.GetConflictingActionIds();
			if (conflictingActionIds == null)
			{
				return;
			}
			SetInputSelectionRowsConflictStates(controller.type, conflictingActionIds);
		}

		/// <summary>
		/// Every row's mark for the type is overwritten, true or false, and the flag becomes
		/// whether any row conflicts. Example: conflicts holding {actionId 3, Positive} mark a
		/// button row with action 3 and an axis row with action 3 and Positive, but not an axis row
		/// with action 3 and Negative.
		/// </summary>
		private void SetInputSelectionRowsConflictStates(ControllerType controllerType, List<RewiredRemappingHandler.ConflictInfo> conflicts)
		{
			bool anyRowConflicts = false;
			for (int i = 0; i < inputSelectionRowControllers.Length; i++)
			{
				bool rowConflicts = false;
				if (inputSelectionRowControllers[i].IsMovementAxis)
				{
					rowConflicts = DetermineAxisConflict(conflicts, inputSelectionRowControllers[i].InputActionId, inputSelectionRowControllers[i].AxisContribution);
				}
				else
				{
					rowConflicts = DetermineConflict(conflicts, inputSelectionRowControllers[i].InputActionId);
				}
				SetConflictState(controllerType, inputSelectionRowControllers[i], rowConflicts);
				if (rowConflicts)
				{
					anyRowConflicts = true;
				}
			}
			if (controllerType == ControllerType.Joystick)
			{
				hasConflictedGamepadBindings = anyRowConflicts;
				return;
			}
			if (controllerType == ControllerType.Keyboard || controllerType == ControllerType.Mouse)
			{
				hasConflictedKeyboardMouseBindings = anyRowConflicts;
			}
		}

		private void DisableGamepadColumn()
		{
			gamepadColumnHeader.SetActive(false);
			for (int i = 0; i < inputSelectionRowControllers.Length; i++)
			{
				inputSelectionRowControllers[i].HideGamepadBinding();
			}
		}

		/// <summary>
		/// Each column is either shown with fresh bindings or hidden, based on the flags set in
		/// DetermineControllerAdjustments.
		/// </summary>
		private void SetupControllerColumns()
		{
			if (canAdjustKeyboardMouseBindings)
			{
				ShowKeyboardMouseColumn();
			}
			else
			{
				DisableKeyboardColumn();
			}
			if (canAdjustGamepadBindings)
			{
				ShowGamepadColumn();
				return;
			}
			DisableGamepadColumn();
		}

		private void DisableKeyboardColumn()
		{
			keyboardColumnHeader.SetActive(false);
			for (int i = 0; i < inputSelectionRowControllers.Length; i++)
			{
				inputSelectionRowControllers[i].HideKeyboardMouseBinding();
			}
		}

		private void HideCancelBindingContainer()
		{
			cancelBindingContainer.SetActive(false);
		}

		private void HideGamepadMovementAxisBindings()
		{
			for (int i = 0; i < inputSelectionRowControllers.Length; i++)
			{
				if (inputSelectionRowControllers[i].IsMovementAxis)
				{
					inputSelectionRowControllers[i].HideGamepadBinding();
				}
			}
		}

		/// <summary>
		/// Rolls back unsaved conflicting bindings. The current controller's id is passed for
		/// Joystick, Keyboard and Mouse alike. It must run before currentController is cleared in
		/// OnDeactivateInputTab.
		/// </summary>
		private void HandleConflictedStates(int inputmapCategoryId, int playerId)
		{
			if (hasConflictedGamepadBindings)
			{
				HandleHasConflictedBindings(ControllerType.Joystick, currentController.id, playerId);
			}
			if (hasConflictedKeyboardMouseBindings)
			{
				HandleHasConflictedBindings(ControllerType.Keyboard, currentController.id, playerId);
				HandleHasConflictedBindings(ControllerType.Mouse, currentController.id, playerId);
			}
		}

		private void StopShowingMappingAttemptOnController(InputSelectionRowController inputSelectionRowController, Controller controller)
		{
			if (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse)
			{
				inputSelectionRowController.StopShowingAttemptMappingKeyboardMouseActionBinding();
				return;
			}
			if (controller.type == ControllerType.Joystick)
			{
				inputSelectionRowController.StopShowingAttemptMappingGamepadActionBinding();
			}
		}

		/// <summary>
		/// The order matters here. An in-progress mapping is stopped first, while currentController
		/// and listeningFor are still valid. Then events are unsubscribed, conflicts are rolled
		/// back, and only after that are the flags and currentController cleared.
		/// </summary>
		private void OnDeactivateInputTab()
		{
			if (inputUIActionBinder.IsMappingAction)
			{
				inputUIActionBinder.StopAttemptMappingAction();
				HandleStopAttemptMappingAction();
			}
			gameInput.StopListenToLastActiveControllerChanged(OnLastActiveControllerChanged, 0);
			GameInput.OnControllerConnected -= OnControllerConnected;
			GameInput.OnControllerDisconnected -= OnControllerDisconnected;
			GameInput.OnControllerPreDisconnect -= OnControllerPreDisconnect;
			HandleConflictedStates(0, rewiredPlayerId);
			hasConflictedGamepadBindings = false;
			hasConflictedKeyboardMouseBindings = false;
			currentController = null;
			ClearColumns();
			HideCancelBindingContainer();
		}

		/// <summary>
		/// Strips all three bindings from every row. Activate later rebuilds them through
		/// SetupControllerColumns.
		/// </summary>
		private void ClearColumns()
		{
			for (int i = 0; i < inputSelectionRowControllers.Length; i++)
			{
				inputSelectionRowControllers[i].RemoveGamepadBinding();
				inputSelectionRowControllers[i].RemoveKeyboardBinding();
				inputSelectionRowControllers[i].RemoveMouseBinding();
			}
		}

		private void ResetGamepadColumn()
		{
			for (int i = 0; i < inputSelectionRowControllers.Length; i++)
			{
				inputSelectionRowControllers[i].SetGamepadConflictedState(false);
				inputSelectionRowControllers[i].RefreshGamepadActionElementMap();
				inputSelectionRowControllers[i].RefreshGamepadButtonGlyph();
			}
		}

		private void ResetKeyboardMouseColumn()
		{
			for (int i = 0; i < inputSelectionRowControllers.Length; i++)
			{
				inputSelectionRowControllers[i].SetKeyboardMouseConflictedState(false);
				inputSelectionRowControllers[i].RefreshKeyboardMouseActionElementMap();
				inputSelectionRowControllers[i].RefreshKeyboardMouseBinding();
			}
		}

		/// <summary>
		/// A new press of action 55 for player 0 cancels listening. Otherwise the binder is
		/// advanced one step, and once it reports mapping has ended, the tab is returned to its
		/// idle state.
		/// </summary>
		private void UpdateListeningForInput()
		{
			if (gameInput.GetButtonNew(55, 0))
			{
				CancelInputMapping();
				if (canAdjustGamepadBindings)
				{
					RefreshGamepadButtonGlyphs();
				}
				return;
			}
			UpdateAttemptMappingAction(currentController, listeningFor, listeningForCategoryId);
			if (!inputUIActionBinder.IsMappingAction)
			{
				StopAttemptMappingAction();
			}
		}

		/// <summary>
		/// Conflicts are re-detected against the current controller after the binder stops, so
		/// HandleConflicts inside StopAttemptMappingAction sees up-to-date results.
		/// </summary>
		private void CancelInputMapping()
		{
			inputUIActionBinder.StopAttemptMappingAction();
			inputUIActionBinder.DetectConflictingMappings(currentController);
			StopAttemptMappingAction();
		}

		/// <summary>
		/// A joystick is listened to alone. Keyboard and mouse are listened to together, each
		/// passing the other type as its partner, so either device can supply the new binding.
		/// </summary>
		private void UpdateAttemptMappingAction(Controller controller, InputSelectionRowController inputSelectionRowController, int controllerMapCategoryId)
		{
			if (controller.type == ControllerType.Joystick)
			{
				inputUIActionBinder.UpdateAttemptMappingSingleController(controller, inputSelectionRowController, controllerMapCategoryId);
				return;
			}
			if (controller.type == ControllerType.Keyboard)
			{
				inputUIActionBinder.UpdateAttemptMappingDoubleController(controller, inputSelectionRowController, ControllerType.Mouse, controllerMapCategoryId);
				return;
			}
			if (controller.type == ControllerType.Mouse)
			{
				inputUIActionBinder.UpdateAttemptMappingDoubleController(controller, inputSelectionRowController, ControllerType.Keyboard, controllerMapCategoryId);
			}
		}

		/// <summary>
		/// The UI is restored at once, while the controller maps are switched back one frame later.
		/// </summary>
		private void StopAttemptMappingAction()
		{
			HandleStopAttemptMappingAction();
			StartCoroutine(DelayStopListening());
		}

		private IEnumerator DelayStopListening()
		{
			yield return null;
			SetupMenuControllerMaps();
			yield break;
		}

		private void SetupMenuControllerMaps()
		{
			gameInput.EnableControllerMap(1, 0);
			gameInput.DisableControllerMap(5, 0);
		}

		/// <summary>
		/// Restores default maps for each bindable category on player 0's current controller of the
		/// given type.
		/// </summary>
		private void ResetControllerTypeToDefault(ControllerType controllerType)
		{
			int[] allCurrentBindableCategories = GetAllCurrentBindableCategories();
			for (int i = 0; i < allCurrentBindableCategories.Length; i++)
			{
				rewiredMappingHandler.RestoreDefaultControllerMapForCurrentController(allCurrentBindableCategories[i], controllerType, 0);
			}
		}

		/// <summary>
		/// Collects category ids in first-seen order, skipping -1 and duplicates. Example: rows
		/// reporting 2, -1, 2, 4 yield [2, 4].
		/// </summary>
		private int[] GetAllCurrentBindableCategories()
		{
			List<int> categoryIds = new List<int>();
			for (int i = 0; i < inputSelectionRowControllers.Length; i++)
			{
				int bindableControllerMapCategoryId = inputSelectionRowControllers[i].GetBindableControllerMapCategoryId();
				if (bindableControllerMapCategoryId != -1 && !categoryIds.Contains(bindableControllerMapCategoryId))
				{
					categoryIds.Add(bindableControllerMapCategoryId);
				}
			}
			return categoryIds.ToArray();
		}

		[SerializeField]
		private GameObject inputFields;

		[SerializeField]
		private GameObject gamepadColumnHeader;

		[SerializeField]
		private GameObject keyboardColumnHeader;

		[SerializeField]
		private GameObject cancelBindingContainer;

		private GameInput gameInput;

		private RewiredControllerHandler rewiredControllerHandler;

		private RewiredRemappingHandler rewiredRemappingHandler;

		private RewiredMappingHandler rewiredMappingHandler;

		/// <summary>
		/// One entry per action row, filled in Awake.
		/// </summary>
		private InputSelectionRowController[] inputSelectionRowControllers;

		/// <summary>
		/// The row currently listening for input, or null when idle.
		/// </summary>
		private InputSelectionRowController listeningFor;

		/// <summary>
		/// Player 0's current controller. It is cleared on deactivate and re-read on activation, on
		/// controller changes and on disconnects.
		/// </summary>
		private Controller currentController;

		private RewiredInputUIActionBinder inputUIActionBinder;

		/// <summary>
		/// Set when keyboard or mouse rows hold unsaved conflicting bindings that must be rolled
		/// back.
		/// </summary>
		private bool hasConflictedKeyboardMouseBindings;

		/// <summary>
		/// Set when gamepad rows hold unsaved conflicting bindings that must be rolled back.
		/// </summary>
		private bool hasConflictedGamepadBindings;

		private int rewiredPlayerId;

		private bool canAdjustKeyboardMouseBindings = true;

		private bool canAdjustGamepadBindings = true;

		/// <summary>
		/// -1 means not listening. Otherwise it holds the selected row's category for the current
		/// controller type.
		/// </summary>
		private int listeningForCategoryId = -1;
	}
}
