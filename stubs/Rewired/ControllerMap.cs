// Stand-in for Rewired: controller maps (one controller's bindings in one category and layout) and their element maps.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Rewired
{
	/// <summary>One binding: an element of the map's controller (a key for keyboards) drives an action.</summary>
	public sealed class ActionElementMap
	{
		private static int nextId;

		internal ActionElementMap(ControllerMap controllerMap)
		{
			id = nextId++;
			this.controllerMap = controllerMap;
		}

		public int id { get; }
		public ControllerMap controllerMap { get; }
		public int actionId { get; private set; }
		public ControllerElementType elementType { get; private set; }
		public int elementIdentifierId { get; private set; }
		public AxisRange axisRange { get; private set; }
		public Pole axisContribution { get; private set; }
		public bool invert { get; private set; }
		public KeyCode keyCode { get; private set; }
		public ModifierKeyFlags modifierKeyFlags { get; private set; }

		public string elementIdentifierName
		{
			get { return ControllerMap.ElementName(controllerMap.controllerType, elementIdentifierId); }
		}

		internal void Set(ElementAssignment assignment, int elementIdentifierId, KeyCode key)
		{
			actionId = assignment.actionId;
			elementType = assignment.elementType;
			this.elementIdentifierId = elementIdentifierId;
			axisRange = assignment.axisRange;
			axisContribution = assignment.axisContribution;
			invert = assignment.invert;
			keyCode = key;
			modifierKeyFlags = assignment.modifierKeyFlags;
		}

		/// <summary>This binding's share of its action from the element's value this frame.</summary>
		internal float Contribution(float elementValue)
		{
			float sign = axisContribution == Pole.Negative ? -1f : 1f;
			if (elementType == ControllerElementType.Button)
			{
				return Math.Abs(elementValue) >= 0.5f ? sign : 0f;
			}
			float value = invert ? -elementValue : elementValue;
			switch (axisRange)
			{
				case AxisRange.Positive:
					return Math.Max(value, 0f) * sign;
				case AxisRange.Negative:
					return Math.Max(-value, 0f) * sign;
				default:
					return value * sign;
			}
		}

		/// <summary>Bound to the same element of the controller as the other, so one press would drive both.</summary>
		internal bool SharesElementWith(ActionElementMap other)
		{
			if (elementIdentifierId != other.elementIdentifierId || modifierKeyFlags != other.modifierKeyFlags)
			{
				return false;
			}
			return axisRange == AxisRange.Full || other.axisRange == AxisRange.Full || axisRange == other.axisRange;
		}

		/// <summary>Shares its element with a binding of another action, or of the other pole of the same action.</summary>
		internal bool ConflictsWith(ActionElementMap other)
		{
			return other != this && SharesElementWith(other)
				&& (other.actionId != actionId || other.axisContribution != axisContribution);
		}
	}

	/// <summary>
	/// The bindings of one controller in one map category and layout. Input reaches a player only
	/// through its enabled maps.
	/// </summary>
	public class ControllerMap
	{
		private static int nextId;
		private readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

		protected ControllerMap(ControllerType controllerType, int categoryId, int layoutId)
		{
			id = nextId++;
			this.controllerType = controllerType;
			this.categoryId = categoryId;
			this.layoutId = layoutId;
			enabled = true;
		}

		public int id { get; }
		public ControllerType controllerType { get; }
		public int categoryId { get; }
		public int layoutId { get; }
		public int controllerId { get; internal set; }
		public int playerId { get; internal set; } = -1;
		public Guid hardwareGuid { get; internal set; }
		public bool enabled { get; set; }

		public IList<ActionElementMap> AllMaps
		{
			get { return new ReadOnlyCollection<ActionElementMap>(elementMaps); }
		}

		public ActionElementMap[] GetElementMaps()
		{
			return elementMaps.ToArray();
		}

		public bool ContainsAction(int actionId)
		{
			return GetFirstElementMapWithAction(actionId) != null;
		}

		public bool ContainsAction(string actionName)
		{
			return GetFirstElementMapWithAction(actionName) != null;
		}

		public ActionElementMap GetFirstElementMapWithAction(int actionId)
		{
			return elementMaps.Find(m => m.actionId == actionId);
		}

		public ActionElementMap GetFirstElementMapWithAction(string actionName)
		{
			InputAction action = ReInput.mapping.GetAction(actionName);
			return action == null ? null : GetFirstElementMapWithAction(action.id);
		}

		/// <summary>The first binding of the action to a button; none if skipDisabledMaps and this map is disabled.</summary>
		public ActionElementMap GetFirstButtonMapWithAction(int actionId, bool skipDisabledMaps)
		{
			if (skipDisabledMaps && !enabled)
			{
				return null;
			}
			return elementMaps.Find(m => m.actionId == actionId && m.elementType == ControllerElementType.Button);
		}

		public bool CreateElementMap(ElementAssignment assignment)
		{
			return CreateElementMap(assignment, out ActionElementMap _);
		}

		/// <summary>Adds a binding; false when the controller has no such element.</summary>
		public bool CreateElementMap(ElementAssignment assignment, out ActionElementMap result)
		{
			result = null;
			if (!Resolve(assignment, out int elementIdentifierId, out KeyCode key))
			{
				return false;
			}
			result = new ActionElementMap(this);
			result.Set(assignment, elementIdentifierId, key);
			elementMaps.Add(result);
			return true;
		}

		public bool ReplaceElementMap(ElementAssignment assignment)
		{
			return ReplaceElementMap(assignment, out ActionElementMap _);
		}

		/// <summary>Changes the binding whose id is assignment.elementMapId in place; false if there is none or the element is unknown.</summary>
		public bool ReplaceElementMap(ElementAssignment assignment, out ActionElementMap result)
		{
			result = elementMaps.Find(m => m.id == assignment.elementMapId);
			if (result == null || !Resolve(assignment, out int elementIdentifierId, out KeyCode key))
			{
				result = null;
				return false;
			}
			result.Set(assignment, elementIdentifierId, key);
			return true;
		}

		public bool ReplaceOrCreateElementMap(ElementAssignment assignment)
		{
			return ReplaceOrCreateElementMap(assignment, out ActionElementMap _);
		}

		/// <summary>Replaces the binding assignment.elementMapId names if this map holds it, else adds a new one.</summary>
		public bool ReplaceOrCreateElementMap(ElementAssignment assignment, out ActionElementMap result)
		{
			if (elementMaps.Exists(m => m.id == assignment.elementMapId))
			{
				return ReplaceElementMap(assignment, out result);
			}
			return CreateElementMap(assignment, out result);
		}

		public bool DeleteElementMap(int elementMapId)
		{
			return elementMaps.RemoveAll(m => m.id == elementMapId) > 0;
		}

		public void ClearElementMaps()
		{
			elementMaps.Clear();
		}

		internal static ControllerMap Create(ControllerType controllerType, int categoryId, int layoutId)
		{
			switch (controllerType)
			{
				case ControllerType.Keyboard:
					return new KeyboardMap(categoryId, layoutId);
				case ControllerType.Mouse:
					return new MouseMap(categoryId, layoutId);
				default:
					return new JoystickMap(categoryId, layoutId);
			}
		}

		/// <summary>A new map with the same bindings, for a controller of a player.</summary>
		internal ControllerMap Copy(int playerId, int controllerId, Guid hardwareGuid)
		{
			ControllerMap copy = Create(controllerType, categoryId, layoutId);
			copy.playerId = playerId;
			copy.controllerId = controllerId;
			copy.hardwareGuid = hardwareGuid;
			copy.enabled = enabled;
			foreach (ActionElementMap m in elementMaps)
			{
				ActionElementMap c = new ActionElementMap(copy);
				c.Set(new ElementAssignment(controllerType, m.elementType, m.elementIdentifierId, m.axisRange, m.keyCode,
					m.modifierKeyFlags, m.actionId, m.axisContribution, m.invert), m.elementIdentifierId, m.keyCode);
				copy.elementMaps.Add(c);
			}
			return copy;
		}

		internal static string ElementName(ControllerType controllerType, int elementIdentifierId)
		{
			return Template(controllerType).GetElementName(elementIdentifierId);
		}

		/// <summary>A keyboard binding names its key (or else the key's element id); other controllers the element id.</summary>
		private bool Resolve(ElementAssignment assignment, out int elementIdentifierId, out KeyCode key)
		{
			key = KeyCode.None;
			elementIdentifierId = assignment.elementIdentifierId;
			if (controllerType == ControllerType.Keyboard)
			{
				key = assignment.keyboardKey != KeyCode.None
					? assignment.keyboardKey
					: Keyboard.GetKeyForElementIdentifierId(assignment.elementIdentifierId);
				elementIdentifierId = Keyboard.GetElementIdentifierIdForKey(key);
			}
			return Template(controllerType).HasElement(elementIdentifierId);
		}

		private static readonly Controller[] templates =
		{
			new Keyboard(), new Mouse(), new Joystick(-1, "Gamepad", Guid.Empty, 0)
		};

		/// <summary>A device of the type, for its element names and ids.</summary>
		private static Controller Template(ControllerType controllerType)
		{
			return Array.Find(templates, c => c.type == controllerType);
		}
	}

	public sealed class KeyboardMap : ControllerMap
	{
		public KeyboardMap(int categoryId, int layoutId) : base(ControllerType.Keyboard, categoryId, layoutId)
		{
		}
	}

	public sealed class MouseMap : ControllerMap
	{
		public MouseMap(int categoryId, int layoutId) : base(ControllerType.Mouse, categoryId, layoutId)
		{
		}
	}

	public sealed class JoystickMap : ControllerMap
	{
		public JoystickMap(int categoryId, int layoutId) : base(ControllerType.Joystick, categoryId, layoutId)
		{
		}
	}
}
