/*
 * Runs one action-rebinding attempt for a settings row. StartAttemptMappingAction records the
 * player and bindable categories and clears earlier conflicts, then the caller polls
 * UpdateAttemptMappingSingleController or UpdateAttemptMappingDoubleController until a pressed
 * element is detected. A detected press either reassigns the row's existing binding for that
 * controller type or, when there is none, creates a new one. On success the row's shown binding is
 * updated, keyboard and mouse bindings are kept exclusive, conflicts are recomputed and the
 * attempt ends; IsMappingAction and HasConflict expose that state.
 */
using System.Collections.Generic;
using Rewired;

namespace Reptile
{
    /// <summary>
    /// Wrapper/helper class around some of the input UI action remapping functionality.
    /// </summary>
    public class RewiredInputUIActionBinder
    {
        private RewiredMappingHandler rewiredMappingHandler;
        private RewiredRemappingHandler rewiredRemappingHandler;
        private RewiredControllerHandler rewiredControllerHandler;
        
        /// <summary>
        /// Set by StartAttemptMappingAction and cleared when a remap succeeds or
        /// StopAttemptMappingAction runs; the update methods here don't check it, so callers must.
        /// </summary>
        private bool isMappingAction;
        private bool foundConflict;
        private int rewiredPlayerId;
        
        /// <summary>
        /// Reused list filled by the remapping handler; GetConflictingActionIds hands out this same
        /// instance, so its contents change on the next detection or start.
        /// </summary>
        private List<RewiredRemappingHandler.ConflictInfo> conflicts;
        /// <summary>
        /// Categories searched for conflicts; holds the value from the last
        /// StartAttemptMappingAction call and is null before the first.
        /// </summary>
        private int[] bindableCategoryIds;

        public RewiredInputUIActionBinder(
            RewiredMappingHandler rewiredMappingHandler, 
            RewiredRemappingHandler rewiredRemappingHandler,
            RewiredControllerHandler rewiredControllerHandler)
        {
            this.rewiredMappingHandler = rewiredMappingHandler;
            this.rewiredRemappingHandler = rewiredRemappingHandler;
            this.rewiredControllerHandler = rewiredControllerHandler;

            conflicts = new List<RewiredRemappingHandler.ConflictInfo>();
        }

        public bool IsMappingAction
        {
            get { return isMappingAction; }
        }

        public bool HasConflict
        {
            get { return foundConflict; }
        }

        public List<RewiredRemappingHandler.ConflictInfo> GetConflictingActionIds()
        {
            return conflicts;
        }

        /// <summary>
        /// Must come before any update call, since DetectConflictingMappings uses the stored player
        /// id and categories.
        /// </summary>
        public void StartAttemptMappingAction(int rewiredPlayerId, int[] bindableCategoryIds)
        {
            this.rewiredPlayerId = rewiredPlayerId;
            this.bindableCategoryIds = bindableCategoryIds;
            
            foundConflict = false;
            isMappingAction = true;
            conflicts.Clear();
        }

        public void StopAttemptMappingAction()
        {
            isMappingAction = false;
        }

        public void DetectConflictingMappings(Controller controller)
        {
            // Cleared first so the result covers only this controller; HasConflict becomes true
            // when the handler added at least one entry.
            conflicts.Clear();
            
            rewiredRemappingHandler.RetrieveConflictingActionIds(
                controller, 
                bindableCategoryIds,
                conflicts,
                rewiredPlayerId);
            
            foundConflict = conflicts.Count > 0;
        }
        
        public void UpdateAttemptMappingSingleController(
            Controller controller, 
            InputSelectionRowController inputSelectionRowController,
            int controllerMapCategoryId)
        {
            ControllerPollingInfo controllerPollingInfo;
            // Nothing happens until the handler reports a polled button, so this can be called
            // repeatedly until input arrives.
            if (!rewiredRemappingHandler.DetectPollForButton(controller, out controllerPollingInfo))
                return;
            
            UpdateAttemptMappingForController(
                controller,
                inputSelectionRowController,
                controllerPollingInfo,
                controllerMapCategoryId);
        }

        public void UpdateAttemptMappingDoubleController(
            Controller forController, 
            InputSelectionRowController inputSelectionRowController, 
            ControllerType otherType,
            int controllerMapCategoryId)
        {
            
            // Polls the given controller first; if it produced input, the other type's controller
            // is not polled in this call, so the first controller wins a simultaneous press.
            ControllerPollingInfo controllerPollingInfo;
            if (rewiredRemappingHandler.DetectPollForButton(forController, out controllerPollingInfo))
            {
                UpdateAttemptMappingForController(
                    forController,
                    inputSelectionRowController,
                    controllerPollingInfo, 
                    controllerMapCategoryId);
                return;
            }

            // The second controller is the player's current controller of otherType, letting one
            // row accept input from two controller types.
            Controller controllerTwo = rewiredControllerHandler.GetPlayerCurrentControllerByType(otherType);
            if (rewiredRemappingHandler.DetectPollForButton(controllerTwo, out controllerPollingInfo))
            {
                UpdateAttemptMappingForController(
                    controllerTwo,
                    inputSelectionRowController,
                    controllerPollingInfo,
                    controllerMapCategoryId);
            }
        }

        private void UpdateAttemptMappingForController(
            Controller controller, 
            InputSelectionRowController inputSelectionRowController, 
            ControllerPollingInfo controllerPollingInfo,
            int controllerMapCategoryId)
        {
            // A null map means the row has no binding for this controller type yet, which picks
            // the create path instead of reassignment.
            ActionElementMap actionElementMapToUpdate = GetActionElementMapToUpdate(inputSelectionRowController, controller);
            if (actionElementMapToUpdate == null)
            {
                UpdateAttemptCreateNewActionMapping(controller, inputSelectionRowController, controllerPollingInfo, controllerMapCategoryId);
                return;
            }

            UpdateAttemptRemappingAction(
                controller, 
                actionElementMapToUpdate,
                inputSelectionRowController, 
                controllerPollingInfo, 
                controllerMapCategoryId);
        }
        
        private ActionElementMap GetActionElementMapToUpdate(InputSelectionRowController inputSelectionRowController,  Controller controller)
        {
            ActionElementMap actionElementMap = null;

            // Controller types other than joystick, keyboard and mouse fall through to null, so
            // they take the create path.
            if (controller.type == ControllerType.Joystick)
            {
                actionElementMap = inputSelectionRowController.GetGamepadActionElementMap();
            }
            else if (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse)
            {
                actionElementMap = GetKeyboardMouseElementMap(inputSelectionRowController, controller);
            }

            return actionElementMap;
        }

        private ActionElementMap GetKeyboardMouseElementMap(InputSelectionRowController inputSelectionRowController,  Controller controller)
        {
            ActionElementMap actionElementMap = null;
            
            if (controller.type == ControllerType.Keyboard)
            {
                actionElementMap = inputSelectionRowController.GetKeyboardActionElementMap();
            }
            else if (controller.type == ControllerType.Mouse)
            {
                actionElementMap = inputSelectionRowController.GetMouseActionElementMap();
            }

            return actionElementMap;
        }
        
        private void UpdateAttemptCreateNewActionMapping(Controller controller, InputSelectionRowController inputSelectionRowController, ControllerPollingInfo controllerPollingInfo, int controllerMapCategoryId)
        {
            ActionElementMap newActionElementMap;
            bool remappingSuccess = rewiredRemappingHandler.AttemptNewElementAssignment(
                controller, 
                controllerPollingInfo, 
                inputSelectionRowController.InputActionId,
                controllerMapCategoryId,
                inputSelectionRowController.AxisContribution, 
                out newActionElementMap);

            // On failure nothing changes and the attempt stays active, so the next poll can try
            // again.
            if (remappingSuccess)
                FinishRemappingAction(controller, inputSelectionRowController, newActionElementMap, controllerMapCategoryId);
        }
        
        private void UpdateAttemptRemappingAction(
            Controller controller, 
            ActionElementMap actionElementMapToUpdate,
            InputSelectionRowController inputSelectionRowController, 
            ControllerPollingInfo controllerPollingInfo, 
            int controllerMapCategoryId)
        {
            ActionElementMap newActionElementMap;            
            // Passes the existing map so the handler replaces that element instead of adding a
            // second binding for the action.
            bool remappingSuccess = rewiredRemappingHandler.AttemptElementReassignment(
                controller, 
                controllerPollingInfo, 
                inputSelectionRowController.InputActionId,
                controllerMapCategoryId,
                inputSelectionRowController.AxisContribution, 
                actionElementMapToUpdate, 
                out newActionElementMap);

            if (remappingSuccess)
                FinishRemappingAction(controller, inputSelectionRowController, newActionElementMap, controllerMapCategoryId);
        }
        
        private void FinishRemappingAction(
            Controller controller, 
            InputSelectionRowController rowController, 
            ActionElementMap updatedActionElementMap,
            int controllerMapCategoryId)
        {
            // Updates only the row entry matching the controller type; for any other type no row
            // binding is touched, but conflicts are still recomputed and the attempt ends.
            if (controller.type == ControllerType.Joystick)
            {
                rowController.UpdateGamepadBinding(updatedActionElementMap);
            }
            else if (controller.type == ControllerType.Keyboard)
            {
                FinishMappingKeyboardAction(rowController, updatedActionElementMap, controllerMapCategoryId);
            }
            else if (controller.type == ControllerType.Mouse)
            {
                FinishMappingMouseAction(rowController, updatedActionElementMap, controllerMapCategoryId);
            }

            // Conflicts are checked after the row update, against the controller just rebound, and
            // only then is the attempt closed.
            DetectConflictingMappings(controller);
            StopAttemptMappingAction();            
        }
        
        private void FinishMappingKeyboardAction(
            InputSelectionRowController rowController, ActionElementMap updatedActionElementMap, int controllerMapCategoryId)
        {
            // A row keeps a keyboard or a mouse binding, not both: binding a key first deletes any
            // mouse mapping from the category's map and from the row.
            if (rowController.HasMouseBinding)
                DeleteMouseBinding(rowController, controllerMapCategoryId);
            
            rowController.UpdateKeyboardBinding(updatedActionElementMap);
        }

        private void DeleteMouseBinding(InputSelectionRowController rowController, int controllerMapCategoryId)
        {
            ActionElementMap mouseActionElementMap = rowController.GetMouseActionElementMap();
            // Deletes from the mapping data before clearing the row, using the id of the row's
            // current mouse map.
            rewiredMappingHandler.DeleteActionElementMap(ControllerType.Mouse, mouseActionElementMap.id, controllerMapCategoryId);
            rowController.RemoveMouseBinding();
        }

        private void FinishMappingMouseAction(
            InputSelectionRowController rowController, ActionElementMap updatedActionElementMap, int controllerMapCategoryId)
        {
            // Mirror of the keyboard case: a new mouse binding removes the row's keyboard binding.
            if (rowController.HasKeyboardBinding)
                DeleteKeyboardBinding(rowController, controllerMapCategoryId);
            
            rowController.UpdateMouseBinding(updatedActionElementMap);
        }
        
        private void DeleteKeyboardBinding(InputSelectionRowController rowController, int controllerMapCategoryId)
        {
            ActionElementMap keyboardActionElementMap = rowController.GetKeyboardActionElementMap();
            rewiredMappingHandler.DeleteActionElementMap(ControllerType.Keyboard, keyboardActionElementMap.id, controllerMapCategoryId);
            rowController.RemoveKeyboardBinding();
        }
    }
}
