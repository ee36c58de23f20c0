// Stand-in for Rewired: element assignments, conflict checks and polling results.
using UnityEngine;

namespace Rewired
{
	/// <summary>What to bind in a map: an element (or keyboard key) to an action. elementMapId -1 asks for a new binding.</summary>
	public struct ElementAssignment
	{
		public ControllerElementType elementType;
		public int elementIdentifierId;
		public AxisRange axisRange;
		public KeyCode keyboardKey;
		public ModifierKeyFlags modifierKeyFlags;
		public int actionId;
		public Pole axisContribution;
		public bool invert;
		public int elementMapId;

		/// <summary>The controller type is the map's: the map reads the key for keyboards and the element id otherwise.</summary>
		public ElementAssignment(ControllerType controllerType, ControllerElementType elementType, int elementIdentifierId,
			AxisRange axisRange, KeyCode keyCode, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution,
			bool invert, int elementMapId = -1)
		{
			this.elementType = elementType;
			this.elementIdentifierId = elementIdentifierId;
			this.axisRange = axisRange;
			keyboardKey = keyCode;
			this.modifierKeyFlags = modifierKeyFlags;
			this.actionId = actionId;
			this.axisContribution = axisContribution;
			this.invert = invert;
			this.elementMapId = elementMapId;
		}

		public static ElementAssignment ButtonAssignment(int elementIdentifierId, int actionId, Pole axisContribution, int elementMapId = -1)
		{
			return new ElementAssignment(ControllerType.Joystick, ControllerElementType.Button, elementIdentifierId, AxisRange.Full,
				KeyCode.None, ModifierKeyFlags.None, actionId, axisContribution, false, elementMapId);
		}

		public static ElementAssignment FullAxisAssignment(int elementIdentifierId, int actionId, bool invert, int elementMapId = -1)
		{
			return new ElementAssignment(ControllerType.Joystick, ControllerElementType.Axis, elementIdentifierId, AxisRange.Full,
				KeyCode.None, ModifierKeyFlags.None, actionId, Pole.Positive, invert, elementMapId);
		}

		public static ElementAssignment KeyboardKeyAssignment(KeyCode keyCode, ModifierKeyFlags modifierKeyFlags, int actionId,
			Pole axisContribution, int elementMapId = -1)
		{
			return new ElementAssignment(ControllerType.Keyboard, ControllerElementType.Button, Keyboard.GetElementIdentifierIdForKey(keyCode),
				AxisRange.Full, keyCode, modifierKeyFlags, actionId, axisContribution, false, elementMapId);
		}
	}

	/// <summary>A binding about to be made, to check against the player's other bindings of that controller.</summary>
	public struct ElementAssignmentConflictCheck
	{
		public int playerId;
		public ControllerType controllerType;
		public int controllerId;
		public int controllerMapId;
		public ElementAssignment assignment;

		public ElementAssignmentConflictCheck(int playerId, ControllerType controllerType, int controllerId, int controllerMapId,
			int elementIdentifierId, int actionId, Pole axisContribution)
			: this(playerId, controllerType, controllerId, controllerMapId,
				ElementAssignment.ButtonAssignment(elementIdentifierId, actionId, axisContribution))
		{
		}

		public ElementAssignmentConflictCheck(int playerId, ControllerType controllerType, int controllerId, int controllerMapId,
			int elementIdentifierId, int actionId, bool invert)
			: this(playerId, controllerType, controllerId, controllerMapId,
				ElementAssignment.FullAxisAssignment(elementIdentifierId, actionId, invert))
		{
		}

		public ElementAssignmentConflictCheck(int playerId, ControllerType controllerType, int controllerId, int controllerMapId,
			KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution)
			: this(playerId, controllerType, controllerId, controllerMapId,
				ElementAssignment.KeyboardKeyAssignment(keyboardKey, modifierKeyFlags, actionId, axisContribution))
		{
		}

		private ElementAssignmentConflictCheck(int playerId, ControllerType controllerType, int controllerId, int controllerMapId,
			ElementAssignment assignment)
		{
			this.playerId = playerId;
			this.controllerType = controllerType;
			this.controllerId = controllerId;
			this.controllerMapId = controllerMapId;
			this.assignment = assignment;
		}
	}

	/// <summary>One binding that shares its element with a binding of another action (or pole).</summary>
	public struct ElementAssignmentConflictInfo
	{
		internal ElementAssignmentConflictInfo(ActionElementMap elementMap)
		{
			this.elementMap = elementMap;
		}

		/// <summary>
		/// Rewired's conflict info also gives the player, controller, map and flags such as
		/// isConflict; this stub gives only the element map and its action id.
		/// </summary>
		public ActionElementMap elementMap { get; }

		public int actionId
		{
			get { return elementMap.actionId; }
		}
	}

	/// <summary>What a poll found: the element that went down on a controller, if any.</summary>
	public struct ControllerPollingInfo
	{
		internal ControllerPollingInfo(bool success, int controllerId, ControllerType controllerType, int elementIdentifierId,
			string elementIdentifierName, ControllerElementType elementType, Pole axisPole, KeyCode keyboardKey)
		{
			this.success = success;
			this.controllerId = controllerId;
			this.controllerType = controllerType;
			this.elementIdentifierId = elementIdentifierId;
			this.elementIdentifierName = elementIdentifierName;
			this.elementType = elementType;
			this.axisPole = axisPole;
			this.keyboardKey = keyboardKey;
		}

		public bool success { get; }
		public int controllerId { get; }
		public ControllerType controllerType { get; }
		public int elementIdentifierId { get; }
		public string elementIdentifierName { get; }
		public ControllerElementType elementType { get; }
		public Pole axisPole { get; }
		public KeyCode keyboardKey { get; }
	}
}
