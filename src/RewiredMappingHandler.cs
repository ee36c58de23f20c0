/*
 * Resolves, enables and rewrites Rewired controller maps for one player at a time, working out
 * which binding an action has on whatever controller that player is currently using. Every public
 * entry point first turns a player id into a Rewired player through GetRewiredPlayer, then asks
 * the injected controller handler for the current controller and branches on its type. Keyboard
 * and mouse are searched as one device, with the keyboard tried first. Any other controller is
 * searched directly. When no controller is current, the platform's default controller type picks
 * either the keyboard/mouse search or a joystick map instance looked up by the default hardware
 * GUID. Saved bindings are applied by clearing a map's element maps and recreating each saved one,
 * with joystick saves first checked against the map's hardware GUID.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Data.Mapping;
using UnityEngine;

namespace Reptile
{
    /// <summary>
    ///     Class solely responsible for querying/manipulating [Rewired] InputMaps depending on the current Controller.
    /// </summary>
    public class RewiredMappingHandler
    {
        /// <summary>
        /// Supplies the player's current controller, optionally filtered by type. It also supplies
        /// the player assigned to a controller and the controller map for a category, which the
        /// lookups and deletions below depend on.
        /// </summary>
        private RewiredControllerHandler rewiredControllerHandler;
        /// <summary>
        /// Returned by GetRewiredPlayer for player id 0 without any further lookup, so the first
        /// player never goes through RewiredUtility.
        /// </summary>
        private Rewired.Player firstRewiredPlayer;
        /// <summary>
        /// Turns a controller into its hardware GUID and provides the default controller GUID,
        /// which the joystick fallback uses when the player has no current controller.
        /// </summary>
        private IRewiredControllerGuidHandler rewiredControllerGuidHandler;
        /// <summary>
        /// Only its PlatformDefaultControllerType is read, and only to choose between the
        /// keyboard/mouse fallback and the joystick fallback when no controller is current.
        /// </summary>
        private APlatform platform;

        /// <summary>
        /// Only stores the four collaborators; nothing is queried until a method is called, so each
        /// dependency is first touched lazily by whichever method needs it.
        /// </summary>
        public RewiredMappingHandler(RewiredControllerHandler rewiredControllerHandler, Rewired.Player firstRewiredPlayer,
            IRewiredControllerGuidHandler rewiredControllerGuidHandler, APlatform platform)
        {
            this.rewiredControllerHandler = rewiredControllerHandler;
            this.firstRewiredPlayer = firstRewiredPlayer;
            this.rewiredControllerGuidHandler = rewiredControllerGuidHandler;
            this.platform = platform;
        }

        /// <summary>
        ///     Enables the [ControllerMap] that contains actions for the specified CategoryId of buttons or sticks.
        ///     Controller Layout(s) ([Left-Handed] / [Right-Handed]) for enabled maps can be controlled with
        ///     [ControllerMapLayoutManager], to alternate inputs on Controller-Specific [ControllerMaps].
        /// </summary>
        /// <param name="controllerMapCategoryID"></param>
        public void EnableControllerMap(int controllerMapCategoryID, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            // An id that resolves to no player makes every enable/disable call a silent no-op
            // rather than an error.
            if (rewiredPlayer == null) return;
            // Passing only a category id enables each of the player's maps in that category,
            // whatever controller they belong to, so a later-connected controller can be covered
            // by calling this again.
            rewiredPlayer.controllers.maps.SetMapsEnabled(true, controllerMapCategoryID);
        }

        /// <summary>
        ///     Disables the [ControllerMap] that contains actions for the specified CategoryId of buttons or sticks.
        /// </summary>
        /// <param name="controllerMapCategoryID"></param>
        public void DisableControllerMap(int controllerMapCategoryID, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return;
            rewiredPlayer.controllers.maps.SetMapsEnabled(false, controllerMapCategoryID);
        }

        /// <summary>
        ///     Disables all active [ControllerMaps] for a given player.
        /// </summary>
        public void DisableAllControllerInputMaps(int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return;
            // Turns off every category at once, unlike DisableControllerMap which targets a single
            // category id.
            rewiredPlayer.controllers.maps.SetAllMapsEnabled(false);
        }

        /// <summary>
        ///     Enables the provided Rule Set tag on a Rewired Player’s Layout Manager.
        ///     Refer to: <see href="https://guavaman.com/projects/rewired/docs/ControllerMaps.html#switch-layout" />
        /// </summary>
        /// <param name="ruleSetTag"></param>
        /// <param name="rewiredPlayer"></param>
        public void ApplyLayoutManagerRuleSet(string ruleSetTag, Rewired.Player rewiredPlayer)
        {
            // The player is passed in directly here rather than resolved from an id, so the caller
            // owns the lookup.
            if (rewiredPlayer == null) return;
            // The tag is matched with string Equals, so it must match exactly and is
            // case-sensitive; only the matching rule set is switched on, and rule sets already
            // enabled stay enabled.
            rewiredPlayer.controllers.maps.layoutManager
                .ruleSets.Find(item => item.tag.Equals(ruleSetTag)).enabled = true;
            // Enabling a rule set only sets a flag; Apply is what makes the layout manager reload
            // the player's maps according to the enabled rule sets.
            rewiredPlayer.controllers.maps.layoutManager.Apply();
        }

        /// <summary>
        ///     Retrieves the currently mapped [ActionElementMap] for a given action on the current Controller’s layout and
        ///     [ControllerMap] active [Player].
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="playerId"></param>
        /// <returns></returns>
        public ActionElementMap GetCurrentControllerActionElementMap(string actionName, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return null;
            // The current controller is resolved without a type filter, so the answer follows
            // whichever device the player last used.
            Controller controller = rewiredControllerHandler.GetPlayerCurrentController(playerId);
            // With no current controller the binding shown comes from the platform default device
            // rather than from any connected hardware.
            if (controller == null) return GetDefaultActionElementMap(actionName, rewiredPlayer);
            // Keyboard and mouse are handled together because an action may be bound on either; a
            // mouse-type current controller still checks the keyboard first.
            if (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse)
            {
                return GetPlayerKeyboardMouseActionElementMap(actionName, rewiredPlayer);
            }

            // Any other controller type is searched directly on that controller's maps, with
            // disabled maps included because of the false argument further down.
            return GetPlayerControllerActionElementMap(actionName, controller, rewiredPlayer);
        }

        /// <summary>
        ///     Retrieves the currently mapped [ActionElementMap] for a given action
        ///     on the current Controller’s layout and [ControllerMap]
        ///     for the active [Player(s)], filtered by an optional controllerType.
        /// </summary>
        /// <param name="actionId"></param>
        /// <param name="controllerType"></param>
        /// <param name="playerId"></param>
        /// <returns></returns>
        public ActionElementMap GetCurrentControllerActionElementMap(int actionId, ControllerType controllerType,
            int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return null;
            // Unlike the string overload, the current controller is looked up by the requested
            // type, so a keyboard query still works while a gamepad is active.
            Controller controller = rewiredControllerHandler.GetPlayerCurrentControllerByType(controllerType, playerId);
            // The type is passed on so the default lookup returns a keyboard/mouse binding only
            // when both the platform default and the requested type are keyboard-like.
            if (controller == null) return GetDefaultActionElementMap(actionId, controllerType, rewiredPlayer);
            if (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse)
            {
                return GetPlayerKeyboardMouseActionElementMap(actionId, rewiredPlayer);
            }

            return GetPlayerControllerActionElementMap(actionId, controller, rewiredPlayer);
        }

        /// <summary>
        ///     Gets the [ActionElement] ID of the [ElementIdentifier] in the [ControllerMap]
        ///     that is mapped to the specicified actionID, for the given [Player] ID and a given
        ///     [ControllerType].
        /// </summary>
        /// <param name="actionId"></param>
        /// <param name="controllerType"></param>
        /// <param name="playerId"></param>
        /// <returns></returns>
        public int GetCurrentControllerActionElementId(int actionId, ControllerType controllerType,
            int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            // An action id of -1 is treated as "no action" and short-circuits to the same -1
            // result used when nothing is mapped.
            if (rewiredPlayer == null || actionId == -1) return -1;
            var controller =
                rewiredControllerHandler.GetPlayerCurrentControllerByType(controllerType, playerId);
            ActionElementMap actionElementMap = null;
            var mouseMapUsed = false;
            if (controller == null)
                actionElementMap = GetDefaultActionElementMap(actionId, controllerType, rewiredPlayer);
            else if (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse)
            {
                // Attempt to get the Keyboard Action Element.
                actionElementMap = GetPlayerKeyboardActionElementMap(actionId, rewiredPlayer);
                // The keyboard is searched before the mouse; the mouse is consulted only when the
                // keyboard has no binding for the action.
                if (actionElementMap == null)
                {
                    actionElementMap = GetPlayerMouseActionElementMap(actionId, rewiredPlayer);
                    // Records that the element id will come from the mouse's identifier space,
                    // which needs converting before it is returned.
                    mouseMapUsed = true;
                }
            }
            else
                actionElementMap = GetPlayerControllerActionElementMap(actionId, controller, rewiredPlayer);

            // No binding on any searched device yields -1, the same value used for an unknown
            // player or action.
            if (actionElementMap == null) return -1;
            var actionElementId = actionElementMap.elementIdentifierId;
            // Mouse element ids are translated into the keyboard sprite index space so one sprite
            // lookup can serve both devices. For example, a keyboard hit returns its
            // elementIdentifierId unchanged, while a mouse hit returns the converted value.
            if (mouseMapUsed) actionElementId = TextMeshProButtonSpriteHandler.ConvertMouseElementIdToKeyboardSpriteIndex(actionElementId);
            return actionElementId;
        }

        /// <summary>
        ///     Retrieves the identifier ID of an ActionElement by its name.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="controllerType"></param>
        /// <param name="playerId"></param>
        /// <returns></returns>
        public int GetCurrentControllerActionElementId(string action, ControllerType controllerType,
            int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            // Same -1 sentinel as the int overload, but there is no guard on the action argument
            // here.
            if (rewiredPlayer == null) return - 1;
            Controller controller =
                rewiredControllerHandler.GetPlayerCurrentControllerByType(controllerType, playerId);
            ActionElementMap actionElementMap = null;
            if (controller == null)
                actionElementMap = GetDefaultActionElementMap(action, rewiredPlayer);
            else if (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse)
                actionElementMap = GetPlayerKeyboardMouseActionElementMap(action, rewiredPlayer);
            else
                actionElementMap = GetPlayerControllerActionElementMap(action, controller, rewiredPlayer);

            // Unlike the int overload, a mouse result is returned as the raw elementIdentifierId
            // with no sprite-index conversion.
            return actionElementMap != null ? actionElementMap.elementIdentifierId : -1;
        }

        /// <summary>
        ///     Retrieves all [ActionElementMap] matching the provided action ID for all controllers.
        /// </summary>
        /// <param name="actionId"></param>
        /// <param name="playerId"></param>
        /// <returns></returns>
        public List<ActionElementMap> GetAllControllersActionElementMaps(int actionId, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            // Callers must tell null (no such player) apart from an empty list (player exists but
            // the action is unbound).
            if (rewiredPlayer == null) return null;
            // Spans every controller the player has, so one action can come back with several
            // entries, for example one keyboard key and one gamepad button.
            return GetAllPlayerControllersActionElementMaps(actionId, rewiredPlayer);
        }

        /// <summary>
        ///     Retrieves all [ActionElementMap] matching the provided action ID for specified controller ID and
        ///     [ControllerType].
        /// </summary>
        /// <param name="actionId"></param>
        /// <param name="controllerId"></param>
        /// <param name="controllerType"></param>
        /// <param name="playerId"></param>
        /// <returns></returns>
        public List<ActionElementMap> GetAllControllerActionElementMaps(int actionId, int controllerId,
            ControllerType controllerType, int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return null;
            // Narrows the search to one controller identified by both type and id, still returning
            // a fresh list that may be empty.
            return GetAllPlayerControllerActionElementMaps(actionId, controllerId, controllerType, rewiredPlayer);
        }

        /// <summary>
        ///     Restores the default [ControllerMap] for the provided [ControllerMapCategoryID] — E.g (Player, UI) —
        ///     for a [Controller] and [ControllerType] and ControllerType.
        /// </summary>
        /// <param name="controllerMapCategoryId"></param>
        /// <param name="controllerType"></param>
        /// <param name="playerId"></param>
        public void RestoreDefaultControllerMapForCurrentController(int controllerMapCategoryId,
            ControllerType controllerType, int playerId = 0)
        {
            // Nothing is restored when the player currently has no controller of the requested
            // type.
            Controller controller = rewiredControllerHandler.GetPlayerCurrentControllerByType(controllerType);
            if (controller == null) return;
            // The value derived from the controller type is passed on as the layout id argument,
            // so the restored map is the one for that layout.
            int defaultCategoryForControllerType =
                RewiredUtility.GetDefaultCategoryForControllerType(controllerType);
            // The playerId is forwarded here, while the controller lookup above uses the handler's
            // own default player.
            SetDefaultControllerMap(controllerMapCategoryId, controller, defaultCategoryForControllerType, playerId);
        }

        /// <summary>
        ///     Restores the default [ControllerMap] for the provided [ControllerMapCategoryID] — E.g (Player, UI) —
        ///     for a [Controller] and the [ControllerLayoutId] — E.g ([Left-Handed] / [Right-Handed]).
        /// </summary>
        /// <param name="controllerMapCategoryId"></param>
        /// <param name="controller"></param>
        /// <param name="controllerLayoutId"></param>
        /// <param name="playerId"></param>
        public void SetDefaultControllerMap(int controllerMapCategoryId, Controller controller, int controllerLayoutId
            ,int playerId = 0)
        {
            if (controller == null) return;
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return;
            // Loads the map for this controller, category and layout from Rewired's configured
            // defaults into the player, which discards any custom bindings currently held in that
            // map.
            rewiredPlayer.controllers.maps.LoadMap(controller.type, controller.id, controllerMapCategoryId,
                controllerLayoutId);
        }

        /// <summary>
        ///     Retrieves the IDs of [Reptile.ControllerMapCategory] for all currently enabled [ControllerMap].
        /// </summary>
        /// <param name="playerId"></param>
        /// <returns></returns>
        public int[] GetAllUniqueEnabledControllerMapCategoryIDs(int playerId = 0)
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer(playerId);
            // An empty array rather than null, so callers such as
            // SetEnabledInputMapsOnConnectedController can loop without a null check.
            if (rewiredPlayer == null) return new int[0];
            var enabledPlayerControllerMaps = GetAllUniqueEnabledPlayerControllerMaps(rewiredPlayer);
            if (enabledPlayerControllerMaps == null) return new int[0];
            // Yields one id per category, in the order the maps were first met, even when several
            // controllers have that category enabled.
            return ExtractCategoryIDsFromControllerMaps(enabledPlayerControllerMaps);
        }

        /// <summary>
        ///     In situations where the specified [Controller] triggers a change of [ControllerType],
        ///     it may be required to enable specific [ControllerMap]. For example, when switching from Keyboard to Gamepad,
        ///     activate the "Player" action maps for the gamepad.
        /// </summary>
        /// <param name="controller"></param>
        public void SetEnabledInputMapsOnConnectedController(Controller controller)
        {
            if (controller == null) return;
            // A controller not assigned to any player reports -1, and then nothing is enabled.
            var controllerPlayerId = rewiredControllerHandler.GetAssignedPlayerIDForController(controller);
            if (controllerPlayerId == -1) return;
            // Reads the categories already enabled on any of the player's controllers. Re-enabling
            // them by category extends them to the new controller; for example, if the keyboard
            // has categories 0 and 2 enabled, the new gamepad's maps in categories 0 and 2 get
            // enabled too.
            var enabledControllerMapsToEnable =
                GetAllUniqueEnabledControllerMapCategoryIDs(controllerPlayerId);
            for (var enabledMapIndex = 0; enabledMapIndex < enabledControllerMapsToEnable.Length; enabledMapIndex++)
                EnableControllerMap(enabledControllerMapsToEnable[enabledMapIndex], controllerPlayerId);
        }

        /// <summary>
        ///     Replaces the necessary action element maps in existing [ControllerMap] with provided
        ///     [GameInput.ControllerSaveMap].
        /// </summary>
        /// <param name="controllerSaveMap"></param>
        public void AddSavedControllerMapToPlayer(GameInput.ControllerSaveMap controllerSaveMap)
        {
            // If a saved map is marked as invalid abort application
            if (controllerSaveMap.Equals(GameInput.ControllerSaveMap.INVALID_CONTROLLERMAP)) return;
            // The save map names its own player, so saves for players other than the first go
            // through RewiredUtility.
            Rewired.Player rewiredPlayer = GetRewiredPlayer(controllerSaveMap.playerId);
            if (rewiredPlayer == null) return;
            // Find relevant [ControllerMap], e.g for [Player] or [UI]
            Rewired.ControllerMap mapToUpdate = rewiredPlayer.controllers.maps.GetMap(controllerSaveMap.controllerType,
                controllerSaveMap.controllerId, controllerSaveMap.mapCategoryId, 0);
            // Only layout 0 of the saved category is looked up; when the player has no such map
            // the save is dropped silently.
            if (mapToUpdate == null) return;
            // Joystick saves go through a hardware GUID check first, while keyboard and mouse
            // saves are applied straight away.
            if (controllerSaveMap.controllerType == ControllerType.Joystick)
                ApplyJoystickSavedControllerMap(controllerSaveMap, mapToUpdate);
            else
                ApplySavedControllerMapToControllerMap(controllerSaveMap, mapToUpdate);
        }

        /// <summary>
        ///     Replaces the necessary [ActionElementMap] in the provided [ControllerMap] with the mapping
        ///     contained in provided [GameInput.ControllerSaveMap]
        /// </summary>
        /// <param name="controllerSaveMap"></param>
        /// <param name="controllerMap"></param>
        public void ApplySavedControllerMapToControllerMap(GameInput.ControllerSaveMap controllerSaveMap,
            Rewired.ControllerMap controllerMap)
        {
            // The invalid-map check is repeated because this method is public and can be called
            // without going through AddSavedControllerMapToPlayer.
            if (controllerSaveMap.Equals(GameInput.ControllerSaveMap.INVALID_CONTROLLERMAP)) return;
            List<GameInput.ControllerActionElementSaveMap> newActionElementMaps =
                controllerSaveMap.controllerActionElementSaveMaps;
            // An empty save must return before the clear below, otherwise it would wipe every
            // existing binding in the map and put nothing back.
            if (newActionElementMaps.Count == 0) return;
            // Clear and create brand new [ElementMaps], re-add and apply to avoid
            // Element conflicts.
            controllerMap.ClearElementMaps();
            // Each saved entry becomes a new element map in list order, with the controller type
            // taken from the save map rather than from each entry.
            foreach (var newActionElementMap in newActionElementMaps)
            {
                CreateNewActionElementMap(newActionElementMap, controllerMap, controllerSaveMap.controllerType);
            }
        }

        /// <summary>
        ///     Deletes an [ActionElementMap] in the [ControllerMap] for the specified [controllerType]
        /// , [playerId], and [mapCategoryId], by actionElementMapId.
        /// </summary>
        public void DeleteActionElementMap(ControllerType controllerType, int actionElementMapId, int controllerMapCategoryId, int playerId = 0)
        {
            // Nothing is deleted when the player has no controller of this type or no map for the
            // category.
            Controller controller = rewiredControllerHandler.GetPlayerCurrentControllerByType(controllerType);
            if (controller == null) return;
            Rewired.ControllerMap controllerMap =
                rewiredControllerHandler.GetControllerMap(controllerMapCategoryId, controller, playerId);
            if (controllerMap == null) return;
            // The id is an ActionElementMap id, not the element identifier id returned by
            // GetCurrentControllerActionElementId.
            controllerMap.DeleteElementMap(actionElementMapId);
        }

        private int[] ExtractCategoryIDsFromControllerMaps(List<Rewired.ControllerMap> controllerMaps)
        {
            // A null list yields an empty array, so callers never receive null from this helper.
            if (controllerMaps == null) return new int[] { };
            // The result has exactly one slot per map, keeping the same order, so duplicates
            // survive unless the input is already unique.
            var enabledMapControllerMapCategoryIDs = new int[controllerMaps.Count];
            for (var enabledMapIndex = 0; enabledMapIndex < controllerMaps.Count; enabledMapIndex++)
                enabledMapControllerMapCategoryIDs[enabledMapIndex] = controllerMaps[enabledMapIndex].categoryId;
            return enabledMapControllerMapCategoryIDs;
        }

        private ActionElementMap GetPlayerKeyboardActionElementMap(string actionName, Rewired.Player rewiredPlayer)
        {
            if (rewiredPlayer == null) return null;
            // A player without a keyboard assigned gets null here, which lets the keyboard/mouse
            // helpers fall through to the mouse.
            if (!rewiredPlayer.controllers.hasKeyboard) return null;
            Controller keyboardController = rewiredPlayer.controllers.Keyboard;
            return GetPlayerControllerActionElementMap(actionName, keyboardController, rewiredPlayer);
        }

        private ActionElementMap GetPlayerKeyboardActionElementMap(int actionId, Rewired.Player rewiredPlayer)
        {
            if (rewiredPlayer == null) return null;
            // Same keyboard-assignment guard as the string overload, so both lookup styles behave
            // the same for a player with no keyboard.
            if (!rewiredPlayer.controllers.hasKeyboard) return null;
            Controller keyboardController = rewiredPlayer.controllers.Keyboard;
            return GetPlayerControllerActionElementMap(actionId, keyboardController, rewiredPlayer);
        }

        private ActionElementMap GetPlayerMouseActionElementMap(string actionName, Rewired.Player rewiredPlayer)
        {
            // A player without a mouse assigned gets null, which ends the keyboard-then-mouse
            // chain with no result.
            if (rewiredPlayer == null || !rewiredPlayer.controllers.hasMouse) return null;
            Controller mouseController = rewiredPlayer.controllers.Mouse;
            return GetPlayerControllerActionElementMap(actionName, mouseController, rewiredPlayer);
        }

        private ActionElementMap GetPlayerMouseActionElementMap(int actionId, Rewired.Player rewiredPlayer)
        {
            // Same mouse guard as the string overload; a null player or a missing mouse both give
            // null.
            if (rewiredPlayer == null || !rewiredPlayer.controllers.hasMouse) return null;
            Controller mouseController = rewiredPlayer.controllers.Mouse;
            return GetPlayerControllerActionElementMap(actionId, mouseController, rewiredPlayer);
        }

        /// <summary>
        /// The keyboard binding wins when both devices bind the action; the mouse is only a
        /// fallback.
        /// </summary>
        private ActionElementMap GetPlayerKeyboardMouseActionElementMap(string actionName, Rewired.Player rewiredPlayer)
        {
            if (rewiredPlayer == null) return null;
            ActionElementMap keyboardActionElementMap =
                GetPlayerKeyboardActionElementMap(actionName, rewiredPlayer);
            if (keyboardActionElementMap == null)
                keyboardActionElementMap = GetPlayerMouseActionElementMap(actionName, rewiredPlayer);
            return keyboardActionElementMap;
        }

        /// <summary>
        /// Same keyboard-first rule as the string overload, keyed by action id instead of name.
        /// </summary>
        private ActionElementMap GetPlayerKeyboardMouseActionElementMap(int actionId, Rewired.Player rewiredPlayer)
        {
            if (rewiredPlayer == null) return null;
            ActionElementMap keyboardActionElementMap =
                GetPlayerKeyboardActionElementMap(actionId, rewiredPlayer);
            if (keyboardActionElementMap == null)
                keyboardActionElementMap = GetPlayerMouseActionElementMap(actionId, rewiredPlayer);
            return keyboardActionElementMap;
        }

        private ActionElementMap GetPlayerControllerActionElementMap(string actionName, Controller controller,
            Rewired.Player rewiredPlayer)
        {
            // A null player yields null before the maps helper is touched.
            if (rewiredPlayer == null) return null;

            // The false argument keeps disabled maps in the search, so a binding in a currently
            // disabled category can still be returned.
            return rewiredPlayer.controllers.maps.GetFirstElementMapWithAction(controller, actionName, false);
        }

        private ActionElementMap GetPlayerControllerActionElementMap(int actionId, Controller controller,
            Rewired.Player rewiredPlayer)
        {
            if (rewiredPlayer == null) return null;

            // Same search keyed by action id, again including disabled maps and returning the
            // first match found.
            return rewiredPlayer.controllers.maps.GetFirstElementMapWithAction(controller, actionId, false);
        }

        private List<ActionElementMap> GetAllPlayerControllersActionElementMaps(int actionId, Rewired.Player rewiredPlayer)
        {
            if (rewiredPlayer == null) return null;
            List<ActionElementMap> actionElementMaps = new List<ActionElementMap>();
            // Fills the fresh list with matches from every controller the player has, disabled
            // maps included.
            rewiredPlayer.controllers.maps.GetElementMapsWithAction(actionId, false, actionElementMaps);
            return actionElementMaps;
        }

        private List<ActionElementMap> GetAllPlayerControllerActionElementMaps(int actionId, int controllerId,
            ControllerType controllerType, Rewired.Player rewiredPlayer)
        {
            if (rewiredPlayer == null) return null;
            List<ActionElementMap> actionElementMaps = new List<ActionElementMap>();
            // The controller type and id restrict the search to one device, still including
            // disabled maps.
            rewiredPlayer.controllers.maps.GetElementMapsWithAction(controllerType, controllerId, actionId, false,
                actionElementMaps);
            return actionElementMaps;
        }

        private JoystickMap GetJoystickInstanceFirstActionElementMap(string actionName, Controller controller, Rewired.Player rewiredPlayer)
        {
            if (controller.type != ControllerType.Joystick) return null;
            var controllerGuid = rewiredControllerGuidHandler.GetControllerGuid(controller);
            return GetJoystickInstanceFirstActionElementMapByGUID(actionName, controllerGuid, rewiredPlayer);
        }

        private JoystickMap GetJoystickInstanceFirstActionElementMap(int actionId, Controller controller, Rewired.Player rewiredPlayer)
        {
            if (controller.type != ControllerType.Joystick) return null;
            var controllerGuid = rewiredControllerGuidHandler.GetControllerGuid(controller);
            foreach (var mapCategory in ReInput.mapping.MapCategories)
            {
                JoystickMap joystickMap = ReInput.mapping.GetJoystickMapInstance(controllerGuid, mapCategory.id, 0);
                if (joystickMap.ContainsAction(actionId)) return joystickMap;
            }

            return null;
        }

        // Cycle through all map categories to attempt to identify JoystickMap if the categoryId is not known
        private JoystickMap GetJoystickInstanceFirstActionElementMapByGUID(string actionName, Guid controllerGuid,
            Rewired.Player rewiredPlayer)
        {
            // The maps searched are built from Rewired's mapping data for the GUID rather than
            // read from the player's assigned maps, so no joystick has to be connected. The first
            // category in MapCategories order that contains the action wins.
            foreach (var mapCategory in ReInput.mapping.MapCategories)
            {
                JoystickMap joystickMap =
                    ReInput.mapping.GetJoystickMapInstance(controllerGuid, mapCategory.id, 0);
                if (joystickMap.ContainsAction(actionName)) return joystickMap;
            }

            return null;
        }

        private JoystickMap GetJoystickInstanceFirstActionElementMapByGUID(int actionId, Guid controllerGuid,
            Rewired.Player rewiredPlayer)
        {
            // Only layout 0 of each category is searched; a match under another layout is not
            // found.
            foreach (var mapCategory in ReInput.mapping.MapCategories)
            {
                JoystickMap joystickMap =
                    ReInput.mapping.GetJoystickMapInstance(controllerGuid, mapCategory.id, 0);
                // Returns the whole map, not the binding; callers pick the element map out of it
                // themselves.
                if (joystickMap.ContainsAction(actionId)) return joystickMap;
            }

            return null;
        }

        /// <summary>
        /// Collects only enabled maps, keeping the first one met for each category. For example,
        /// enabled Player maps on both keyboard and mouse give a single entry.
        /// </summary>
        private List<Rewired.ControllerMap> GetAllUniqueEnabledPlayerControllerMaps(Rewired.Player rewiredPlayer)
        {
            if (rewiredPlayer == null) return null;
            var uniqueEnabledPlayerControllerMaps = new List<Rewired.ControllerMap>();
            foreach (Rewired.ControllerMap controllerMap in rewiredPlayer.controllers.maps.GetAllMaps())
                if (controllerMap.enabled)
                    AddPossibleUniqueEnabledPlayerControllerMap(uniqueEnabledPlayerControllerMaps, controllerMap);

            // Order follows GetAllMaps, so which controller's map represents a category depends on
            // that order.
            return uniqueEnabledPlayerControllerMaps;
        }

        private void AddPossibleUniqueEnabledPlayerControllerMap(List<Rewired.ControllerMap> uniqueEnabledPlayerControllerMaps,
            Rewired.ControllerMap candidate)
        {
            if (uniqueEnabledPlayerControllerMaps == null || candidate == null) return;
            // Uniqueness is judged by category id alone; a second map for the same category from
            // another controller or layout is dropped.
            var isUnique = uniqueEnabledPlayerControllerMaps.FindIndex(enabledControllerMap =>
                enabledControllerMap.categoryId == candidate.categoryId) < 0;
            if (isUnique)
                uniqueEnabledPlayerControllerMaps.Add(candidate);
        }

        /// <summary>
        ///     Retrieves the [Player] with the provided PlayerId, if playerID is not the id of the
        ///     first [Player] 1, then it will be retrieved dynamically.
        /// </summary>
        /// <param name="playerId"></param>
        private Rewired.Player GetRewiredPlayer(int playerId = 0)
        {
            // Id 0 is served from the cached player; any other id goes through RewiredUtility and
            // may come back null, which every caller checks.
            if (playerId == 0) return firstRewiredPlayer;
            return RewiredUtility.GetRewiredPlayerByPlayerId(playerId);
        }

        private void ApplyJoystickSavedControllerMap(GameInput.ControllerSaveMap controllerSaveMap,
            Rewired.ControllerMap controllerMap)
        {
            // Skip when only one of the saved and the current hardware guids is empty
            Guid parsedControllerSaveTypeGuid;
            // A string that fails to parse leaves the out value as Guid.Empty, so an unreadable
            // saved GUID is treated the same as an empty one.
            Guid.TryParse(controllerSaveMap.hardwareTypeGuid, out parsedControllerSaveTypeGuid);
            var emptySaveMapGuid = parsedControllerSaveTypeGuid.Equals(Guid.Empty);
            var emptyControllerMapGuid = controllerMap.hardwareGuid.Equals(Guid.Empty);
            // Because && binds tighter than ||, this rejects the save exactly when one GUID is
            // empty and the other is not; both empty or both non-empty go on to be applied.
            if (emptySaveMapGuid && !emptyControllerMapGuid || !emptySaveMapGuid &&
                emptyControllerMapGuid)
                return;
            // Applying means clearing the map's element maps and recreating them from the save.
            ApplySavedControllerMapToControllerMap(controllerSaveMap, controllerMap);
        }

        private void ReplaceExistingActionElementMap(
            GameInput.ControllerActionElementSaveMap controllerActionElementSaveMap, Rewired.ControllerMap controllerMap,
            ControllerType controllerType)
        {
            ActionElementMap possibleExistingMap =
                controllerMap.GetFirstButtonMapWithAction(controllerActionElementSaveMap.actionId, true);
            if (possibleExistingMap == null)
            {
                ElementAssignment newBindingElement =
                    RewiredStructUtility.CreateNewBindingElementAssignment(controllerActionElementSaveMap,
                        controllerType);
                controllerMap.ReplaceOrCreateElementMap(newBindingElement);
            }
            else
            {
                ElementAssignment existingBindingElement =
                    RewiredStructUtility.CreateExistingBindingElementAssignment(controllerActionElementSaveMap,
                        controllerType, possibleExistingMap.id);
                controllerMap.ReplaceElementMap(existingBindingElement);
            }
        }

        private void CreateNewActionElementMap(GameInput.ControllerActionElementSaveMap controllerActionElementSaveMap,
            Rewired.ControllerMap controllerMap, ControllerType controllerType)
        {
            ElementAssignment newBindingElement =
                RewiredStructUtility.CreateNewBindingElementAssignment(controllerActionElementSaveMap,
                    controllerType);
            // The map is cleared before this is called, so plain creation is used and no existing
            // element map for the same action is looked for.
            controllerMap.CreateElementMap(newBindingElement);
        }

        private ActionElementMap GetDefaultActionElementMap(string actionName, Rewired.Player rewiredPlayer)
        {
            // Any platform default other than Keyboard, including Mouse, sends the lookup to the
            // joystick default.
            if (platform.PlatformDefaultControllerType == ControllerType.Keyboard)
                return GetDefaultKeyboardMouseActionElementMap(actionName, rewiredPlayer);
            return GetDefaultJoystickActionElementMap(actionName, rewiredPlayer);
        }

        private ActionElementMap GetDefaultActionElementMap(int actionId, ControllerType controllerType,
            Rewired.Player rewiredPlayer)
        {
            // Both conditions must hold: for example, a keyboard-default platform asked for a
            // Joystick type still gets the joystick default below.
            if (platform.PlatformDefaultControllerType == ControllerType.Keyboard)
            {
                if (controllerType == ControllerType.Keyboard || controllerType == ControllerType.Mouse)
                    return GetDefaultKeyboardMouseActionElementMap(actionId, rewiredPlayer);
            }

            // Also reached on a keyboard-default platform when the requested type is not keyboard
            // or mouse.
            return GetDefaultJoystickActionElementMap(actionId, rewiredPlayer);
        }

        private ActionElementMap GetDefaultActionElementMap(int actionId, Rewired.Player rewiredPlayer)
        {
            if (platform.PlatformDefaultControllerType == ControllerType.Keyboard)
                return GetDefaultKeyboardMouseActionElementMap(actionId, rewiredPlayer);
            return GetDefaultJoystickActionElementMap(actionId, rewiredPlayer);
        }


        // Utilize Keyboard and Mouse together as a "Keyboard Type" Controller
        private ActionElementMap GetDefaultKeyboardMouseActionElementMap(string actionName, Rewired.Player rewiredPlayer)
        {
            // Keyboard and mouse together act as the single "Keyboard" device; the mouse is tried
            // only when the keyboard has no binding.
            var defaultActionElementMap = GetPlayerKeyboardActionElementMap(actionName, rewiredPlayer);
            if (defaultActionElementMap == null)
                return GetPlayerMouseActionElementMap(actionName, rewiredPlayer);
            return defaultActionElementMap;
        }

        private ActionElementMap GetDefaultKeyboardMouseActionElementMap(int actionId, Rewired.Player rewiredPlayer)
        {
            // Same keyboard-then-mouse order as the string overload, keyed by action id.
            var defaultActionElementMap = GetPlayerKeyboardActionElementMap(actionId, rewiredPlayer);
            if (defaultActionElementMap == null)
                return GetPlayerMouseActionElementMap(actionId, rewiredPlayer);
            return defaultActionElementMap;
        }

        private ActionElementMap GetDefaultJoystickActionElementMap(string actionName,
            Rewired.Player rewiredPlayer)
        {
            // The default GUID comes from the injected handler rather than from any connected
            // joystick.
            var defaultJoystickGuid = rewiredControllerGuidHandler.GetDefaultControllerGuid();
            // The null-conditional yields null when no category's map for that GUID contains the
            // action, instead of dereferencing a missing map.
            return GetJoystickInstanceFirstActionElementMapByGUID(actionName, defaultJoystickGuid, rewiredPlayer)
                ?.GetFirstElementMapWithAction(actionName);
        }

        private ActionElementMap GetDefaultJoystickActionElementMap(int actionId, Rewired.Player rewiredPlayer)
        {
            // The same default GUID is used for id lookups, so name and id queries resolve against
            // the same default joystick.
            var defaultJoystickGuid = rewiredControllerGuidHandler.GetDefaultControllerGuid();
            // First finds the map instance containing the action, then the first element map for
            // it within that map; either step can end in null.
            return GetJoystickInstanceFirstActionElementMapByGUID(actionId, defaultJoystickGuid, rewiredPlayer)
                ?.GetFirstElementMapWithAction(actionId);
        }
    }
}
