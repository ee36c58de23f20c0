/*
 * Wraps the Rewired input system for the game. The constructor instantiates the Rewired manager
 * prefab and caches player 0. It then builds the GUID, controller, mapping and remapping handlers
 * in dependency order, subscribes to Rewired's controller events and starts with only map category
 * 1 enabled. Query methods resolve a player id through GetRewiredPlayer and return 0 or false when
 * no player is found, while map, vibration and controller-type calls go through the handlers. A
 * connecting controller gets its saved maps from the save manager's input settings and is then
 * announced through static events, and Dispose tears this down and leaves the handler fields null.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Config;
using UnityEngine;

namespace Reptile
{
    public class GameInput : IDisposable
    {
        /// <summary>
        /// Sentinel ids where -1 marks an absent player, controller, element, action or category;
        /// GetAllCurrentEnabledControllerMapCategoryIDs and the controller-connect path compare
        /// against NO_PLAYER.
        /// </summary>
        public const int NO_PLAYER = -1;
        public const int NO_CONTROLLER_ID = -1;
        public const int NO_ELEMENT_ID = -1;
        public const int NO_ACTION_ID = -1;
        public const int NO_CATEGORY_ID = -1;

        /// <summary>
        /// Action ids of the pause map's camera.
        /// </summary>
        public enum GameActions
        {
            /// <summary>
            /// GetAxis(GameActions, ControlTypes) casts these to int unchanged, so they must match
            /// the action ids configured for Rewired.
            /// </summary>
            PAUSE_ZOOM = 67,
            PAUSE_ROTATE_X = 68,
            PAUSE_ROTATE_Y = 69
        }

        /// <summary>
        /// Whose controls to read: CurrentlyActive is the player playing (id 0).
        /// </summary>
        public enum ControlTypes
        {
            /// <summary>
            /// Because the value is used directly as the player id, GetAxis with it takes the
            /// cached firstRewiredPlayer path in GetRewiredPlayer instead of a lookup.
            /// </summary>
            CurrentlyActive = 0
        }

        /// <summary>
        /// Values are cast straight to player ids, so ONE resolves to the cached first player.
        /// </summary>
        public enum PlayerNumber
        {
            ONE = 0
        }

        /// <summary>
        /// Snapshot of which map categories are enabled for one player, built by
        /// GetAllCurrentEnabledControllerMapCategoryIDs and replayed with
        /// EnablePlayerControllerMapIDCollection.
        /// </summary>
        public struct PlayerControllerMapIDCollection
        {
            public int playerId;
            public int[] controllerMapCategoryIDs;

            public PlayerControllerMapIDCollection(int playerId, int[] controllerMapCategoryIDs)
            {
                this.playerId = playerId;
                this.controllerMapCategoryIDs = controllerMapCategoryIDs;
            }
            
            /// <summary>
            /// Uses NO_PLAYER and an empty array rather than null, so enabling this collection
            /// loops zero times and changes nothing.
            /// </summary>
            public static readonly PlayerControllerMapIDCollection INVALID_COLLECTION =
                new PlayerControllerMapIDCollection(NO_PLAYER, new int[] { });

        }
        
        /// <summary>
        /// Saved form of one controller map: the controller type, controller id and player it
        /// belongs to, its category, the hardware GUID string and its bindings; stored in the input
        /// settings and applied through RewiredMappingHandler.AddSavedControllerMapToPlayer.
        /// </summary>
        public struct ControllerSaveMap
        {
            /// <summary>
            /// Never assigned here, so it holds the struct's default field values, with a null
            /// binding list.
            /// </summary>
            public static readonly ControllerSaveMap INVALID_CONTROLLERMAP;

            public ControllerType controllerType;
            public int controllerId;
            public int playerId;
            public List<ControllerActionElementSaveMap> controllerActionElementSaveMaps;
            public int mapCategoryId;
            public string hardwareTypeGuid;

            public ControllerSaveMap(ControllerType controllerType, int controllerId, int playerId,
                List<ControllerActionElementSaveMap> controllerActionElementSaveMaps, int mapCategoryId,
                string hardwareTypeGuid)
            {
                this.controllerType = controllerType;
                this.controllerId = controllerId;
                this.playerId = playerId;
                this.controllerActionElementSaveMaps = controllerActionElementSaveMaps;
                this.mapCategoryId = mapCategoryId;
                this.hardwareTypeGuid = hardwareTypeGuid;
            }
        }

        /// <summary>
        /// One saved binding of an action to a controller element, recorded by key code, element
        /// identifier id, element type and the axis pole it contributes.
        /// </summary>
        public struct ControllerActionElementSaveMap
        {
            /// <summary>
            /// Also never assigned, so it holds default field values.
            /// </summary>
            public static readonly ControllerActionElementSaveMap INVALID_CONTROLLER_ACTION_SAVE_MAP;

            public int actionId;
            public KeyCode keyCode;
            public int elementIdentifierId;
            public ControllerElementType elementType;
            public Pole axisContribution;

            public ControllerActionElementSaveMap(int actionId, KeyCode keyCode, int elementIdentifierId,
                ControllerElementType elementType, Pole axisContribution)
            {
                this.actionId = actionId;
                this.keyCode = keyCode;
                this.elementIdentifierId = elementIdentifierId;
                this.elementType = elementType;
                this.axisContribution = axisContribution;
            }
        }

        /// <summary>
        /// Signature shared by the three static events below; they carry the controller type and
        /// Rewired controller id taken from the event args.
        /// </summary>
        public delegate void ControllerConnectionDelegate(ControllerType controllerType, int controllerId);

        /// <summary>
        /// Static, so subscribers are shared by every GameInput instance; they are raised only
        /// while an instance is subscribed to ReInput, from its constructor until Dispose.
        /// </summary>
        public static event ControllerConnectionDelegate OnControllerConnected;
        public static event ControllerConnectionDelegate OnControllerDisconnected;
        public static event ControllerConnectionDelegate OnControllerPreDisconnect;

        private GameObject rewiredInputManagerPrefab;
        private RewiredMappingHandler rewiredMappingHandler;
        private RewiredControllerHandler rewiredControllerHandler;
        private RewiredRemappingHandler rewiredRemappingHandler;
        private IRewiredControllerGuidHandler rewiredControllerGuidHandler;
        private SaveManager saveManager;

        /// <summary>
        /// Cached player 0; GetRewiredPlayer returns it directly for id 0, and it is passed into
        /// the controller and mapping handlers.
        /// </summary>
        private Rewired.Player firstRewiredPlayer;

        /// <summary>
        /// Supplies the default controller type when a player has no current controller.
        /// </summary>
        private APlatform platform;

        /// <summary>
        /// Order matters: the prefab must exist before ReInput is configured or queried, the GUID
        /// handler before the controller handler that takes it, and the controller handler before
        /// the mapping and remapping handlers. SetupStartInputMaps runs last because it goes
        /// through rewiredMappingHandler.
        /// </summary>
        public GameInput(GameObject rewiredInputManagerPrefab, SaveManager saveManager,
            InputControllerGuidData inputControllerGuidData, APlatform platform)
        {
            this.rewiredInputManagerPrefab = rewiredInputManagerPrefab;
            this.saveManager = saveManager;
            this.platform = platform;

            InitializeRewiredPrefab();
            InitializeRewiredParameters();
            InitializeFirstRewiredPlayer();

            rewiredControllerGuidHandler =
                ControllerGuidHandlerFactory.CreateRewiredControllerGuidHandler(inputControllerGuidData, platform);
            rewiredControllerHandler = new RewiredControllerHandler(firstRewiredPlayer, rewiredControllerGuidHandler, platform);
            rewiredMappingHandler =
                new RewiredMappingHandler(rewiredControllerHandler, firstRewiredPlayer, rewiredControllerGuidHandler, platform);
            rewiredRemappingHandler = new RewiredRemappingHandler(rewiredControllerHandler);

            // Subscribed only after all handlers exist, since the connect callback uses the
            // controller and mapping handlers.
            ReInput.ControllerConnectedEvent += OnRewiredControllerConnected;
            ReInput.ControllerDisconnectedEvent += OnRewiredControllerDisconnected;
            ReInput.ControllerPreDisconnectEvent += OnRewiredControllerPreDisconnect;

            SetupStartInputMaps();
        }

        public RewiredMappingHandler RewiredMappingHandler
        {
            get { return rewiredMappingHandler; }
        }

        public RewiredControllerHandler RewiredControllerHandler
        {
            get { return rewiredControllerHandler; }
        }

        public RewiredRemappingHandler RewiredRemappingHandler
        {
            get { return rewiredRemappingHandler; }
        }

        public Rewired.Player FirstRewiredPlayer
        {
            get { return firstRewiredPlayer; }
        }

        public bool IsRewiredInitialized
        {
            get { return ReInput.isReady; }
        }
        
        public CursorLockMode CurrentCursorLockMode
        {
            get { return Cursor.lockState; }
        }
        
        public bool IsCursorVisible
        {
            get { return Cursor.visible; }
        }

        /// <summary>
        /// Disposes the controller and GUID handlers and clears the player and handler references,
        /// then unsubscribes from ReInput; the mapping and remapping handlers are only dropped, not
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            rewiredControllerHandler.Dispose();
            rewiredControllerHandler = null;
            rewiredMappingHandler = null;
            rewiredRemappingHandler = null;

            firstRewiredPlayer = null;
            saveManager = null;

            rewiredControllerGuidHandler.Dispose();
            rewiredControllerGuidHandler = null;

            DisposeRewired();
        }

        /// <summary>
        /// Adds every saved map from the settings in list order; an empty list adds nothing.
        /// </summary>
        public void ApplyInputSettings(InputSettings inputSettings)
        {
            List<ControllerSaveMap> savedMaps = inputSettings.savedMaps;
            for (int i = 0; i < savedMaps.Count; i++)
            {
                rewiredMappingHandler.AddSavedControllerMapToPlayer(savedMaps[i]);
            }
        }

        /// <summary>
        /// Returns 0 when the player id resolves to no Rewired player, so callers need no null
        /// check.
        /// </summary>
        public float GetAxis(int actionId, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return 0f;
            }

            return rewiredPlayer.GetAxis(actionId);
        }
        
        public float GetAxis(GameActions action, ControlTypes controlType)
        {
            return GetAxis((int)action, (int)controlType);
        }

        public float GetAxisPreviousFrame(int action, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return 0f;
            }

            return rewiredPlayer.GetAxisPrev(action);
        }

        public bool GetButtonHeld(int actionId, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return false;
            }

            return rewiredPlayer.GetButton(actionId);
        }

        public bool GetButtonHeldPrevFrame(int actionId, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return false;
            }

            return rewiredPlayer.GetButtonPrev(actionId);
        }

        /// <summary>
        /// True only if the action is held and the given controller type is its current input
        /// source; for example, holding the action on the keyboard while asking about Joystick
        /// gives false.
        /// </summary>
        public bool GetButtonHeldForControllerType(ControllerType controllerType, int actionId, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return false;
            }

            return rewiredPlayer.IsCurrentInputSource(actionId, controllerType) && rewiredPlayer.GetButton(actionId);
        }

        /// <summary>
        /// True only on the frame the action went down, through Rewired's GetButtonDown.
        /// </summary>
        public bool GetButtonNew(int actionId, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return false;
            }

            return rewiredPlayer.GetButtonDown(actionId);
        }

        public bool GetButtonNewForControllerType(ControllerType controllerType, int actionId, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return false;
            }

            return rewiredPlayer.IsCurrentInputSource(actionId, controllerType) && rewiredPlayer.GetButtonDown(actionId);
        }

        /// <summary>
        /// Same as the id overload but looks the action up by its name.
        /// </summary>
        public bool GetButtonNew(string actionName, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return false;
            }

            return rewiredPlayer.GetButtonDown(actionName);
        }

        public bool GetButtonUp(int actionId, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return false;
            }

            return rewiredPlayer.GetButtonUp(actionId);
        }

        /// <summary>
        /// Also counts negative-button presses, so pushing an axis to its negative side counts as a
        /// new press too.
        /// </summary>
        public bool GetAnyButtonNew(int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return false;
            }

            return rewiredPlayer.GetAnyButtonDown() || rewiredPlayer.GetAnyNegativeButtonDown();
        }

        /// <summary>
        /// True when the action went down this frame and no button at all was held on the previous
        /// frame; for example, if another button was already held, pressing this action returns
        /// false.
        /// </summary>
        public bool IsOnlyButtonNew(int actionId, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return false;
            }

            return !rewiredPlayer.GetAnyButtonPrev() && GetButtonNew(actionId, playerId);
        }

        public bool IsInputSourceForAction(ControllerType controllerType, int actionId, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return false;
            }

            return rewiredPlayer.IsCurrentInputSource(actionId, controllerType);
        }

        /// <summary>
        /// Resolved through GetCurrentControllerType, so with no current controller the platform's
        /// default type decides.
        /// </summary>
        public bool IsPlayerControllerJoystick(int playerId = 0)
        {
            return GetCurrentControllerType(playerId) == ControllerType.Joystick;
        }
        
        public bool IsPlayerControllerJoystick(PlayerNumber playerNumber)
        {
            return IsPlayerControllerJoystick((int)playerNumber);
        }

        /// <summary>
        /// Treats the mouse as keyboard input: both Keyboard and Mouse return true.
        /// </summary>
        public bool IsPlayerControllerKeyboard(int playerId = 0)
        {
            ControllerType controllerType = GetCurrentControllerType(playerId);
            return controllerType == ControllerType.Keyboard || controllerType == ControllerType.Mouse;
        }

        /// <summary>
        /// Every action must be held with this controller type as its source; the loop stops at the
        /// first one that is not. An empty array returns true.
        /// </summary>
        public bool IsComboHeld(ControllerType controllerType, int[] actionIds, int playerId = 0)
        {
            for (int i = 0; i < actionIds.Length; i++)
            {
                if (!GetButtonHeldForControllerType(controllerType, actionIds[i], playerId))
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsAnyJoystickControllerConnected()
        {
            return rewiredControllerHandler.IsAnyJoystickConnected();
        }

        public void SetCursorVisibility(bool visible)
        {
            Cursor.visible = visible;
        }
        
        public void SetCursorLockMode(CursorLockMode cursorLockMode)
        {
            Cursor.lockState = cursorLockMode;
        }

        /// <summary>
        /// Shows the cursor; in exclusive full screen it is confined to the window, otherwise it is
        /// left free.
        /// </summary>
        public void SetUICursorMode()
        {
            SetCursorVisibility(true);
            if (Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen)
            {
                SetCursorLockMode(CursorLockMode.Confined);
            }
            else
            {
                SetCursorLockMode(CursorLockMode.None);    
            }
            
        }

        /// <summary>
        /// Hides the cursor and confines it regardless of the screen mode.
        /// </summary>
        public void SetGameCursorMode()
        {
            SetCursorVisibility(false);
            SetCursorLockMode(CursorLockMode.Confined);
        }

        /// <summary>
        /// Enables this player's mouse controller; does nothing if the player is not found.
        /// </summary>
        public void EnableMouse(int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return;
            }

            rewiredPlayer.controllers.Mouse.enabled = true;
        }

        public void DisableMouse(int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return;
            }

            rewiredPlayer.controllers.Mouse.enabled = false;
        }

        /// <summary>
        /// Reads Rewired's global mouse rather than a player's, so it does not depend on
        /// EnableMouse or DisableMouse.
        /// </summary>
        public Vector2 GetMousePosition()
        {
            return ReInput.controllers.Mouse.screenPosition;
        }

        public Vector2 GetMouseDelta()
        {
            return ReInput.controllers.Mouse.screenPositionDelta;
        }

        public void EnableControllerMap(int controllerMapCategoryID, int playerId = 0)
        {
            rewiredMappingHandler.EnableControllerMap(controllerMapCategoryID, playerId);
        }

        /// <summary>
        /// Enables each category in array order for one player; an empty array does nothing.
        /// </summary>
        public void EnableControllerMaps(int[] controllerMapCategoryIDs, int playerId = 0)
        {
            for (int i = 0; i < controllerMapCategoryIDs.Length; i++)
            {
                rewiredMappingHandler.EnableControllerMap(controllerMapCategoryIDs[i], playerId);
            }
        }

        public void EnablePlayerControllerMapIDCollection(PlayerControllerMapIDCollection playerControllerMapCollection)
        {
            EnableControllerMaps(playerControllerMapCollection.controllerMapCategoryIDs,
                playerControllerMapCollection.playerId);
        }

        public void DisableControllerMap(int controllerMapCategoryID, int playerId = 0)
        {
            rewiredMappingHandler.DisableControllerMap(controllerMapCategoryID, playerId);
        }

        public void DisableAllControllerMaps(int playerId = 0)
        {
            rewiredMappingHandler.DisableAllControllerInputMaps(playerId);
        }

        /// <summary>
        /// Ids at or below NO_PLAYER return INVALID_COLLECTION without asking the mapping handler;
        /// otherwise the handler's unique enabled category ids are paired with the player id.
        /// </summary>
        public PlayerControllerMapIDCollection GetAllCurrentEnabledControllerMapCategoryIDs(int playerId = 0)
        {
            if (playerId <= NO_PLAYER)
            {
                return PlayerControllerMapIDCollection.INVALID_COLLECTION;
            }

            int[] controllerMapsIds = rewiredMappingHandler.GetAllUniqueEnabledControllerMapCategoryIDs(playerId);
            return new PlayerControllerMapIDCollection(playerId, controllerMapsIds);
        }

        public void ListenToLastActiveControllerChanged(
            RewiredControllerHandler.GameInputLastActiveControllerChangedDelegate
                playerActiveControllerChangedDelegate, int playerId = 0)
        {
            rewiredControllerHandler.AddListenerForLastActiveControllerChanged(
                playerActiveControllerChangedDelegate, playerId);
        }

        public void StopListenToLastActiveControllerChanged(
            RewiredControllerHandler.GameInputLastActiveControllerChangedDelegate
                playerActiveControllerChangedDelegate, int playerId = 0)
        {
            // Guards calls made after Dispose, which sets the controller handler to null.
            if (rewiredControllerHandler == null)
            {
                return;
            }

            rewiredControllerHandler.RemoveListenerForLastActiveControllerChanged(
                playerActiveControllerChangedDelegate, playerId);
        }

        /// <summary>
        /// Falls back to the platform's default controller type when the player has no current
        /// controller.
        /// </summary>
        public ControllerType GetCurrentControllerType(int playerId = 0)
        {
            Controller playerCurrentController = rewiredControllerHandler.GetPlayerCurrentController(playerId);
            if (playerCurrentController == null)
            {
                return platform.PlatformDefaultControllerType;
            }

            return playerCurrentController.type;
        }

        /// <summary>
        /// Returns default(PlayerSaveData) for an unknown player; userAssignableMapsOnly is passed
        /// through to Rewired.
        /// </summary>
        public PlayerSaveData GetInputSaveData(bool userAssignableMapsOnly, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return default(PlayerSaveData);
            }

            return rewiredPlayer.GetSaveData(userAssignableMapsOnly);
        }

        /// <summary>
        /// Only joysticks vibrate; other controller types and unknown players return early.
        /// </summary>
        public void SetVibrationOnCurrentController(float leftMotor, float rightMotor, float duration = 0.1f, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return;
            }

            if (GetCurrentControllerType(playerId) != ControllerType.Joystick)
            {
                return;
            }

            // The rumble setting scales both motors to full or zero; for example, leftMotor 0.8
            // with rumble off sends 0. If the settings are not loaded, the multiplier stays 1.
            float rumbleMultiplier = 1f;
            // This local comes from Core.Instance and hides the saveManager field of the same
            // name.
            SaveManager saveManager = Core.Instance.SaveManager;
            if (saveManager != null && saveManager.Settings != null)
            {
                rumbleMultiplier = saveManager.Settings.gameplaySettings.rumble ? 1f : 0f;
            }

            rewiredControllerHandler.SetVibrationOnCurrentJoystick(rumbleMultiplier * leftMotor,
                rumbleMultiplier * rightMotor, duration, playerId);
        }

        /// <summary>
        /// Applies the same player and joystick checks as SetVibrationOnCurrentController before
        /// stopping.
        /// </summary>
        public void StopVibrationOnCurrentController(int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return;
            }

            if (GetCurrentControllerType(playerId) != ControllerType.Joystick)
            {
                return;
            }

            rewiredControllerHandler.StopVibrationOnCurrentJoystick(playerId);
        }

        /// <summary>
        /// Reapplies saved maps for one controller of the given type; unknown players are skipped.
        /// </summary>
        public void RestoreSavedInputMap(ControllerType controllerType, int controllerId, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return;
            }

            ApplySavedControllerMapsToController(rewiredPlayer, controllerType, controllerId);
        }

        public void ApplyLayoutManagerRuleSet(string ruleSetTag, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null)
            {
                return;
            }

            rewiredMappingHandler.ApplyLayoutManagerRuleSet(ruleSetTag, rewiredPlayer);
        }

        /// <summary>
        /// Instantiates the Rewired manager as a child of Core.Instance's transform; ReInput is
        /// used only after this call.
        /// </summary>
        private void InitializeRewiredPrefab()
        {
            UnityEngine.Object.Instantiate(rewiredInputManagerPrefab, Core.Instance.transform);
        }

        /// <summary>
        /// Turns Rewired's logging off.
        /// </summary>
        private void InitializeRewiredParameters()
        {
            ReInput.configuration.logLevel = LogLevelFlags.Off;
        }

        /// <summary>
        /// Caches player 0 once; GetRewiredPlayer relies on this cache for id 0.
        /// </summary>
        private void InitializeFirstRewiredPlayer()
        {
            firstRewiredPlayer = RewiredUtility.GetRewiredPlayerByPlayerId(0);
            if (firstRewiredPlayer == null)
            {
                HandleNoRewiredPlayerFound(0);
            }
        }

        /// <summary>
        /// Order: saved maps are restored for the new controller first, the mapping handler then
        /// sets its enabled maps, and only after that are the static listeners told.
        /// </summary>
        private void OnRewiredControllerConnected(ControllerStatusChangedEventArgs controllerStatusChangedEventArgs)
        {
            ApplySavedControllerMapsToConnectedController(controllerStatusChangedEventArgs);
            rewiredMappingHandler.SetEnabledInputMapsOnConnectedController(controllerStatusChangedEventArgs.controller);

            // Alert others of the controller connecting
            if (OnControllerConnected != null)
            {
                OnControllerConnected.Invoke(controllerStatusChangedEventArgs.controllerType,
                    controllerStatusChangedEventArgs.controllerId);
            }
        }

        /// <summary>
        /// Controllers not assigned to any player report NO_PLAYER and get no saved maps.
        /// </summary>
        private void ApplySavedControllerMapsToConnectedController(
            ControllerStatusChangedEventArgs controllerStatusChangedEventArgs)
        {
            int rewiredPlayerId =
                rewiredControllerHandler.GetAssignedPlayerIDForController(controllerStatusChangedEventArgs.controller);
            if (rewiredPlayerId == NO_PLAYER)
            {
                return;
            }

            Rewired.Player rewiredPlayer = GetRewiredPlayer(rewiredPlayerId);

            ApplySavedControllerMapsToController(rewiredPlayer, controllerStatusChangedEventArgs.controllerType,
                controllerStatusChangedEventArgs.controllerId);
        }

        /// <summary>
        /// For each map of this controller type on the player, looks up the saved map by controller
        /// type, controller id, player id and the map's category, and hands the result to the
        /// mapping handler.
        /// </summary>
        private void ApplySavedControllerMapsToController(Rewired.Player rewiredPlayer, ControllerType controllerType,
            int controllerId)
        {
            if (rewiredPlayer == null)
            {
                return;
            }

            IEnumerable<Rewired.ControllerMap> controllerMaps = rewiredPlayer.controllers.maps.GetAllMaps(controllerType);
            foreach (Rewired.ControllerMap controllerMap in controllerMaps)
            {
                // Precondition: the saveManager field and its Settings must be non-null here.
                ControllerSaveMap savedMap = saveManager.Settings.inputSettings.GetSavedControllerMap(controllerType,
                    controllerId, rewiredPlayer.id, controllerMap.categoryId);
                rewiredMappingHandler.AddSavedControllerMapToPlayer(savedMap);
            }
        }

        /// <summary>
        /// Only forwards to the static event; no map handling happens on disconnect.
        /// </summary>
        private void OnRewiredControllerDisconnected(
            ControllerStatusChangedEventArgs controllerStatusChangedEventArgs)
        {
            //Alert others of the controller disconnecting
            if (OnControllerDisconnected != null)
            {
                OnControllerDisconnected.Invoke(controllerStatusChangedEventArgs.controllerType,
                    controllerStatusChangedEventArgs.controllerId);
            }
        }

        /// <summary>
        /// Forwards the pre-disconnect notice to static listeners in the same way.
        /// </summary>
        private void OnRewiredControllerPreDisconnect(
            ControllerStatusChangedEventArgs controllerStatusChangedEventArgs)
        {
            if (OnControllerPreDisconnect != null)
            {
                OnControllerPreDisconnect.Invoke(controllerStatusChangedEventArgs.controllerType,
                    controllerStatusChangedEventArgs.controllerId);
            }
        }

        /// <summary>
        /// Start state: every map is disabled for player 0, then only category 1 is enabled.
        /// </summary>
        private void SetupStartInputMaps()
        {
            DisableAllControllerMaps();

            EnableControllerMap(1);
        }

        /// <summary>
        /// Removes the three ReInput handlers added in the constructor; this runs last in Dispose.
        /// </summary>
        private void DisposeRewired()
        {
            ReInput.ControllerConnectedEvent -= OnRewiredControllerConnected;
            ReInput.ControllerDisconnectedEvent -= OnRewiredControllerDisconnected;
            ReInput.ControllerPreDisconnectEvent -= OnRewiredControllerPreDisconnect;
        }

        private void HandleNoRewiredPlayerFound(int playerId)
        {
        }

        // Return the player corresponding to playerId
        // A playerId of -1 corresponds with the Rewired SystemPlayer which is not mapped.
        // A playerId of 0 corresponds with the first "mapped" player, further details can be read here.
        // https://guavaman.com/projects/rewired/docs/GettingStartedWithInput.html#understanding-the-player-object
        private Rewired.Player GetRewiredPlayer(int playerId = 0)
        {
            // Id 0 uses the cached player without a lookup; any other id, including -1, goes
            // through RewiredUtility.
            if (playerId == 0)
            {
                return firstRewiredPlayer;
            }

            return RewiredUtility.GetRewiredPlayerByPlayerId(playerId);
        }
    }
}
