/*
 * Builds Rewired ElementAssignment and ElementAssignmentConflictCheck values for rebinding, and
 * converts action element maps to and from the game's saved binding records. Dispatchers switch on
 * controller type, then on element type, to pick a specific builder. "Reassignment" builders pass
 * an existing element map id, while "New" builders leave it out. Save-map conversion copies
 * action, element, key and axis fields into GameInput.ControllerActionElementSaveMap, and the two
 * binding builders rebuild assignments from those records with fixed values for everything the
 * record lacks. Unmatched controller or element types fall through to a default struct.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

namespace Reptile
{
	public static class RewiredStructUtility
	{
		public static ElementAssignment CreateElementReassignmentFromPollingInfo(ControllerType controllerType, ControllerPollingInfo info, int actionId, int elementMapId, Pole axisContribution)
		{
			ElementAssignment result = default(ElementAssignment);
			// The three checks are separate ifs on distinct values, so at most one runs; any other
			// controller type returns the default struct.
			if (controllerType == ControllerType.Joystick)
			{
				// Joystick bindings take the pole from the polled element itself, while keyboard
				// and mouse use the caller's axisContribution instead.
				result = RewiredStructUtility.CreateJoystickElementReassignment(info.elementType, actionId, info.elementIdentifierId, info.axisPole, elementMapId);
			}
			if (controllerType == ControllerType.Keyboard)
			{
				// Modifiers are never captured from polling; the polled key is always bound with
				// ModifierKeyFlags.None.
				result = RewiredStructUtility.CreateKeyboardElementReassignment(info.keyboardKey, ModifierKeyFlags.None, actionId, axisContribution, elementMapId);
			}
			if (controllerType == ControllerType.Mouse)
			{
				// Mouse input is always built as a button assignment on the element identifier,
				// whatever the polled element type.
				result = RewiredStructUtility.CreateMouseElementReassignment(actionId, info.elementIdentifierId, axisContribution, elementMapId);
			}
			return result;
		}

		public static ElementAssignment CreateJoystickElementReassignment(ControllerElementType elementType, int actionId, int elementIdentifierId, Pole axisPole, int elementMapId)
		{
			ElementAssignment result = default(ElementAssignment);
			// Buttons keep the given pole; axes ignore it and become full-axis assignments with
			// the boolean argument false. Any other element type returns the default struct.
			if (elementType == ControllerElementType.Button)
			{
				result = ElementAssignment.ButtonAssignment(elementIdentifierId, actionId, axisPole, elementMapId);
			}
			if (elementType == ControllerElementType.Axis)
			{
				result = ElementAssignment.FullAxisAssignment(elementIdentifierId, actionId, false, elementMapId);
			}
			return result;
		}

		public static ElementAssignment CreateKeyboardElementReassignment(KeyCode keyCode, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisPole, int elementMapId)
		{
			return ElementAssignment.KeyboardKeyAssignment(keyCode, modifierKeyFlags, actionId, axisPole, elementMapId);
		}

		public static ElementAssignment CreateMouseElementReassignment(int actionId, int elementIdentifierId, Pole axisPole, int elementMapId)
		{
			return ElementAssignment.ButtonAssignment(elementIdentifierId, actionId, axisPole, elementMapId);
		}

		/// <summary>
		/// Same dispatch as CreateElementReassignmentFromPollingInfo, but every assignment is built
		/// without an element map id.
		/// </summary>
		public static ElementAssignment CreateNewElementAssignmentFromPollingInfo(ControllerType controllerType, ControllerPollingInfo info, int actionId, Pole axisContribution)
		{
			ElementAssignment result = default(ElementAssignment);
			if (controllerType == ControllerType.Joystick)
			{
				result = RewiredStructUtility.CreateNewJoystickElementAssignment(info.elementType, actionId, info.elementIdentifierId, info.axisPole);
			}
			if (controllerType == ControllerType.Keyboard)
			{
				result = RewiredStructUtility.CreateNewKeyboardElementAssignment(info.keyboardKey, ModifierKeyFlags.None, actionId, axisContribution);
			}
			if (controllerType == ControllerType.Mouse)
			{
				result = RewiredStructUtility.CreateNewMouseElementAssignment(actionId, info.elementIdentifierId, axisContribution);
			}
			return result;
		}

		public static ElementAssignment CreateNewJoystickElementAssignment(ControllerElementType elementType, int actionId, int elementIdentifierId, Pole axisPole)
		{
			ElementAssignment result = default(ElementAssignment);
			// Same button and axis split as CreateJoystickElementReassignment, minus the element
			// map id.
			if (elementType == ControllerElementType.Button)
			{
				result = ElementAssignment.ButtonAssignment(elementIdentifierId, actionId, axisPole);
			}
			if (elementType == ControllerElementType.Axis)
			{
				result = ElementAssignment.FullAxisAssignment(elementIdentifierId, actionId, false);
			}
			return result;
		}

		public static ElementAssignment CreateNewKeyboardElementAssignment(KeyCode keyCode, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisPole)
		{
			return ElementAssignment.KeyboardKeyAssignment(keyCode, modifierKeyFlags, actionId, axisPole);
		}

		public static ElementAssignment CreateNewMouseElementAssignment(int actionId, int elementIdentifierId, Pole axisPole)
		{
			return ElementAssignment.ButtonAssignment(elementIdentifierId, actionId, axisPole);
		}

		/// <summary>
		/// Dispatches on the controller's own type, so callers pass only the controller and the
		/// existing map; playerId defaults to 0, and any other controller type returns the default
		/// struct.
		/// </summary>
		public static ElementAssignmentConflictCheck CreateElementAssignmentConflictCheck(Controller controller, ActionElementMap actionElementMap, int playerId = 0)
		{
			ElementAssignmentConflictCheck result = default(ElementAssignmentConflictCheck);
			if (controller.type == ControllerType.Joystick)
			{
				result = RewiredStructUtility.CreateJoystickElementAssignmentConflictCheck(controller, actionElementMap, playerId);
			}
			if (controller.type == ControllerType.Keyboard)
			{
				result = RewiredStructUtility.CreateKeyboardElementAssignmentConflictCheck(controller, actionElementMap, playerId);
			}
			if (controller.type == ControllerType.Mouse)
			{
				result = RewiredStructUtility.CreateMouseElementAssignmentConflictCheck(controller, actionElementMap, playerId);
			}
			return result;
		}

		public static ElementAssignmentConflictCheck CreateJoystickElementAssignmentConflictCheck(Controller controller, ActionElementMap actionElementMap, int playerId = 0)
		{
			ElementAssignmentConflictCheck result = default(ElementAssignmentConflictCheck);
			// The conflict check mirrors the assignment builders: buttons carry the map's
			// axisContribution, axes pass false in its place.
			if (actionElementMap.elementType == ControllerElementType.Button)
			{
				result = new ElementAssignmentConflictCheck(playerId, controller.type, controller.id, actionElementMap.controllerMap.id, actionElementMap.elementIdentifierId, actionElementMap.actionId, actionElementMap.axisContribution);
			}
			if (actionElementMap.elementType == ControllerElementType.Axis)
			{
				result = new ElementAssignmentConflictCheck(playerId, controller.type, controller.id, actionElementMap.controllerMap.id, actionElementMap.elementIdentifierId, actionElementMap.actionId, false);
			}
			return result;
		}

		public static ElementAssignmentConflictCheck CreateKeyboardElementAssignmentConflictCheck(Controller controller, ActionElementMap actionElementMap, int playerId = 0)
		{
			// Keyboard conflicts are identified by key code and modifier flags rather than by
			// element identifier.
			return new ElementAssignmentConflictCheck(playerId, controller.type, controller.id, actionElementMap.controllerMap.id, actionElementMap.keyCode, actionElementMap.modifierKeyFlags, actionElementMap.actionId, actionElementMap.axisContribution);
		}

		public static ElementAssignmentConflictCheck CreateMouseElementAssignmentConflictCheck(Controller controller, ActionElementMap actionElementMap, int playerId = 0)
		{
			// Mouse conflicts use the element identifier with the map's axis contribution, the
			// same shape as joystick buttons.
			return new ElementAssignmentConflictCheck(playerId, controller.type, controller.id, actionElementMap.controllerMap.id, actionElementMap.elementIdentifierId, actionElementMap.actionId, actionElementMap.axisContribution);
		}

		/// <summary>
		/// Rebuilds an assignment from a saved record for an existing element map id; axis range is
		/// always Full, modifiers None and the trailing flag false, because the record stores none
		/// of these.
		/// </summary>
		public static ElementAssignment CreateExistingBindingElementAssignment(GameInput.ControllerActionElementSaveMap controllerActionElementSaveMap, ControllerType controllerType, int elementMapId)
		{
			return new ElementAssignment(controllerType, controllerActionElementSaveMap.elementType, controllerActionElementSaveMap.elementIdentifierId, AxisRange.Full, controllerActionElementSaveMap.keyCode, ModifierKeyFlags.None, controllerActionElementSaveMap.actionId, controllerActionElementSaveMap.axisContribution, false, elementMapId);
		}

		/// <summary>
		/// Same as CreateExistingBindingElementAssignment but with no element map id.
		/// </summary>
		public static ElementAssignment CreateNewBindingElementAssignment(GameInput.ControllerActionElementSaveMap controllerActionElementSaveMap, ControllerType controllerType)
		{
			return new ElementAssignment(controllerType, controllerActionElementSaveMap.elementType, controllerActionElementSaveMap.elementIdentifierId, AxisRange.Full, controllerActionElementSaveMap.keyCode, ModifierKeyFlags.None, controllerActionElementSaveMap.actionId, controllerActionElementSaveMap.axisContribution, false);
		}

		/// <summary>
		/// Copies only action id, axis contribution, element identifier, element type and key code;
		/// map id, modifiers and axis range are not saved.
		/// </summary>
		public static GameInput.ControllerActionElementSaveMap CreateControllerActionElementSaveMap(ActionElementMap actionElementMap)
		{
			return new GameInput.ControllerActionElementSaveMap
			{
				actionId = actionElementMap.actionId,
				axisContribution = actionElementMap.axisContribution,
				elementIdentifierId = actionElementMap.elementIdentifierId,
				elementType = actionElementMap.elementType,
				keyCode = actionElementMap.keyCode
			};
		}

		/// <summary>
		/// Keeps the input order; an empty input gives an empty list.
		/// </summary>
		public static List<GameInput.ControllerActionElementSaveMap> CreateControllerActionElementSaveMapList(IList<ActionElementMap> actionElementMaps)
		{
			List<GameInput.ControllerActionElementSaveMap> list = new List<GameInput.ControllerActionElementSaveMap>();
			foreach (ActionElementMap actionElementMap in actionElementMaps)
			{
				GameInput.ControllerActionElementSaveMap item = RewiredStructUtility.CreateControllerActionElementSaveMap(actionElementMap);
				list.Add(item);
			}
			return list;
		}
	}
}
