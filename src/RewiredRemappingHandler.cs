using System.Collections.Generic;
using Rewired;
using Rewired.Data;

namespace Reptile
{
    /// <summary>
    ///     Class solely responsible for querying/manipulating [Rewired] data related to ActionElementMaps
    ///     and ControllerPollingInfo.
    /// </summary>
    public class RewiredRemappingHandler
    {
        private RewiredControllerHandler rewiredControllerHandler;

        private ControllerPollingInfo lastPolledControllerInfo;

        public RewiredRemappingHandler(RewiredControllerHandler rewiredControllerHandler)
        {
            this.rewiredControllerHandler = rewiredControllerHandler;
        }

        public ControllerPollingInfo LastPolledControllerInfo => lastPolledControllerInfo;

        /// <summary>
        ///     Attempts to reassign a [ControllerMap] with the provided [ControllerPollingInfo] Rewired parameter.
        ///     takes the current Player, to make new assignments.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="actionId"></param>
        /// <param name="info"></param>
        /// <param name="controllerMapCategoryId"></param>
        /// <param name="axisContribution"></param>
        /// <param name="actionElementMapToUpdate"></param>
        /// <returns></returns>
        public bool AttemptElementReassignment(Controller controller, ControllerPollingInfo info, int actionId,
            int controllerMapCategoryId, Pole axisContribution, ActionElementMap actionElementMapToUpdate, out ActionElementMap updatedActionElementMap)
        {
            // Set first so that every false return leaves the out value null.
            updatedActionElementMap = null;
            if (controller == null || actionElementMapToUpdate == null) return false;
            rewiredControllerHandler.GetPlayerControllerHelper();
            Rewired.ControllerMap controllerMap =
                rewiredControllerHandler.GetControllerMap(controllerMapCategoryId, controller);
            if (controllerMap == null) return false;
            // Reusing the id of actionElementMapToUpdate makes Rewired replace that binding; the
            // element itself comes from the polled input.
            ElementAssignment newElement = RewiredStructUtility.CreateElementReassignmentFromPollingInfo(
                controller.type, info, actionId, actionElementMapToUpdate.id, axisContribution);
            return controllerMap.ReplaceOrCreateElementMap(newElement, out updatedActionElementMap);
        }

        /// <summary>
        ///     Attempts to create a new [ElementAssignment] with the provided [ControllerPollingInfo] Rewired parameter.
        ///     takes the current Player, to make new assignments.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="actionId"></param>
        /// <param name="info"></param>
        /// <param name="controllerMapCategoryId"></param>
        /// <param name="axisContribution"></param>
        /// <returns></returns>
        public bool AttemptNewElementAssignment(Controller controller, ControllerPollingInfo info, int actionId,
            int controllerMapCategoryId, Pole axisContribution, out ActionElementMap newActionElementMap)
        {
            // Set first so that every false return leaves the out value null.
            newActionElementMap = null;
            if (controller == null) return false;
            rewiredControllerHandler.GetPlayerControllerHelper();
            var controllerMap =
                rewiredControllerHandler.GetControllerMap(controllerMapCategoryId, controller);
            if (controllerMap == null) return false;
            // Unlike the reassignment path, no existing element map id is passed, so this asks for
            // a new binding.
            var element = RewiredStructUtility.CreateNewElementAssignmentFromPollingInfo(controller.type, info,
                actionId, axisContribution);
            return controllerMap.ReplaceOrCreateElementMap(element, out newActionElementMap);
        }

        /// <summary>
        ///     Detects if there are any conflicts in the [ControllerMap] where the specified
        ///     [ActionElementMap] is active.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="actionElementMap"></param>
        /// <param name="playerId"></param>
        /// <returns></returns>
        public bool DetectConflictInMapping(Controller controller, ActionElementMap actionElementMap, int playerId = 0)
        {
            var controllerHelper = rewiredControllerHandler.GetPlayerControllerHelper();
            var checkConflict =
                RewiredStructUtility.CreateElementAssignmentConflictCheck(controller, actionElementMap, playerId);
            // Passing false includes disabled maps in the check, so a clash with a category that
            // is switched off still counts.
            return controllerHelper.conflictChecking.DoesElementAssignmentConflict(checkConflict, false);
        }

        /// <summary>
        ///     Retrieves detected conflicts with the [Controller] for the specified controller map category ID.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="controllerMapCategories"></param>
        /// <param name="actionIds"></param>
        /// <param name="playerId"></param>
        public void RetrieveConflictingActionIds(Controller controller, int[] controllerMapCategories,
            List<ConflictInfo> actionIds, int playerId = 0)
        {
            // A null controller returns before the clear, so the list keeps whatever it held from
            // the previous call.
            if (controller == null) return;
            // Clear results
            actionIds.Clear();
            if (controller.type == ControllerType.Joystick)
            {
                // Joystick conflicts are checked per category against that joystick's own map
                // only.
                RetrieveConflictingActionIDs(controller, controllerMapCategories, actionIds, playerId);
            }
            else
            {
                // Ensure we check Mouse and Keyboard combinations to retrieve conflicting action IDs
                // Only the Keyboard and Mouse combination exist as a "Keyboard" in Rewired, which means
                // a call with a Keyboard Controller, would not retrieve the conflicts for Mouse Map Maps
                // compared to the other way around which would work.
                RetrieveConflictingActionIDsKeyboardMouse(controller, controllerMapCategories,
                    actionIds, playerId);
            }
        }

        /// <summary>
        ///     Detects the currently active button of the current [Controller], along with out [ControllerPollingInfo] that
        ///     contains
        ///     the active [ElementIdentifier].
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool DetectPollForButton(Controller controller, out ControllerPollingInfo info)
        {
            info = new ControllerPollingInfo();
            if (controller == null) return false;
            var controllerHelper = rewiredControllerHandler.GetPlayerControllerHelper();
            // Poll the mouse for a button press, the keyboard and gamepads for any element
            if (controller.type == ControllerType.Mouse)
                info = controllerHelper.polling.PollControllerForFirstButtonDown(controller.type, controller.id);
            else if (controller.type == ControllerType.Keyboard ||
                     controller.type == ControllerType.Joystick)
                info = controllerHelper.polling.PollControllerForFirstElementDown(controller.type,
                    controller.id);
            // A successful poll is not enough on its own; it must also come from the controller
            // being polled and from a matching type.
            return info.success && HandleSuccessFullPollingForButton(info, controller);
        }

        // Handles the verification of controller  guids based on the controller type
        private bool HandleSuccessFullPollingForButton(ControllerPollingInfo info, Controller pollingForController)
        {
            if (pollingForController == null) return false;
            // Make sure a new controller of the same type that was plugged in does not trigger a button
            // event
            if (info.controllerId != pollingForController.id) return false;
            // we have the exact guid for the the joystick we were polling for
            if (info.controllerType == ControllerType.Joystick && pollingForController.type ==
                ControllerType.Joystick) return true;
            // we have a keyboard/mouse combination and we polled for a keyboard-mouse combination
            // as mouse and Keyboard are store as the same controller guid, we need to save the rewired
            // type
            if ((info.controllerType == ControllerType.Keyboard || info.controllerType == ControllerType.Mouse) &&
                (pollingForController.type == ControllerType.Keyboard ||
                 pollingForController.type == ControllerType.Mouse)) return true;
            // Any other mix, such as a joystick press while polling the keyboard, is rejected.
            return false;
        }

        // Retrieves the conflict action IDs based on the Player's ControllerConflictChecker
        private void RetrieveConflictingActionIDs(Controller controller, int[] controllerMapCategories,
            List<ConflictInfo> actionIds, int playerId)
        {
            // Resolved through RewiredUtility even for player 0, unlike the mapping handler's
            // cached first player.
            Rewired.Player rewiredPlayer = RewiredUtility.GetRewiredPlayerByPlayerId(playerId);
            for (var controllerMapIndex = 0; controllerMapIndex < controllerMapCategories.Length; controllerMapIndex++)
            {
                Rewired.ControllerMap controllerMap = rewiredControllerHandler.GetControllerMap(
                    controllerMapCategories[controllerMapIndex], controller, playerId);
                RetrieveConflictingActionIDsForControllerMap(actionIds, controller.type, controller.id,
                    rewiredPlayer, controllerMap);
            }
        }

        // During testing it seems that KeyboardMaps and MouseMaps are updated individually in the RewiredReInputEditor
        // so we need to cycle through both (Keyboard[0] & Mouse[1]) types to properly detect conflicts
        // affecting both controller types.
        private void RetrieveConflictingActionIDsKeyboardMouse(Controller controller, int[] controllerMapCategories,
            List<ConflictInfo> actionIds, int playerId)
        {
            Rewired.Player rewiredPlayer = RewiredUtility.GetRewiredPlayerByPlayerId(playerId);
            // For every category both the keyboard and the mouse map are checked. The list is not
            // de-duplicated, so one conflict can appear once per map.
            for (var controllerMapIndex = 0; controllerMapIndex < controllerMapCategories.Length; controllerMapIndex++)
            {
                Rewired.ControllerMap keyboardMap =
                    rewiredControllerHandler.GetControllerMapByType(controllerMapCategories[controllerMapIndex],
                        controller, ControllerType.Keyboard, playerId);
                Rewired.ControllerMap mouseMap =
                    rewiredControllerHandler.GetControllerMapByType(controllerMapCategories[controllerMapIndex],
                        controller, ControllerType.Mouse, playerId);
                // The same controller id is passed for both types, because keyboard and mouse are
                // checked as one keyboard-type controller.
                RetrieveConflictingActionIDsForControllerMap(actionIds, ControllerType.Keyboard, controller.id,
                    rewiredPlayer,
                    keyboardMap);
                RetrieveConflictingActionIDsForControllerMap(actionIds, ControllerType.Mouse, controller.id,
                    rewiredPlayer,
                    mouseMap);
            }
        }

        //  Retrieves any possible conflicts from the current controller
        private void RetrieveConflictingActionIDsForControllerMap(List<ConflictInfo> conflicts,
            ControllerType controllerType, int controllerId,
            Rewired.Player rewiredPlayer, Rewired.ControllerMap controllerMap)
        {
            // Each conflict records its action and axis pole, so the two halves of one axis (such
            // as Left and Right on a horizontal axis) stay distinct entries.
            foreach (ElementAssignmentConflictInfo conflictingAssignment in rewiredPlayer.controllers.conflictChecking
                .ElementAssignmentConflicts(controllerType, controllerId,
                    controllerMap))
                conflicts.Add(new ConflictInfo(conflictingAssignment.actionId,
                    conflictingAssignment.elementMap.axisContribution));
        }

        /// <summary>
        ///     Struct used as a pair type to pass in actionID and location element type of the ActionElement. Rewired itself
        ///     uses this approach to reflect axis, such as the horizontal axis consisting of "Left" and "Right" actions
        ///     being represented as a single axis.
        /// </summary>
        public struct ConflictInfo
        {
            public int actionId;
            /// <summary>
            /// Separates the Positive and Negative halves of one action, so both can be reported
            /// for the same action id.
            /// </summary>
            public Pole axisContribution;

            public ConflictInfo(int actionId, Pole axisContribution)
            {
                this.actionId = actionId;
                this.axisContribution = axisContribution;
            }
        }
    }
}
