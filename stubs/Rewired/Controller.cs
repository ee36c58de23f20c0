// Stand-in for Rewired: the controllers (keyboard, mouse, joysticks) and their elements; plain devices whose values the host or a test sets.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// A device. Its elements hold what the host or a test hands them: <see cref="Press"/> lasts the
	/// next frame only, <see cref="SetValue"/> until changed. Rewired reads them once a frame.
	/// </summary>
	public abstract class Controller
	{
		private sealed class Element
		{
			public int id;
			public string name;
			public ControllerElementType type;
			public float value;
			public float prevValue;
			public float heldValue;
			public float pressValue;
		}

		private const float AxisPollThreshold = 0.7f;

		private readonly List<Element> elements = new List<Element>();

		protected Controller(int id, ControllerType type, string name, string hardwareName, Guid hardwareTypeGuid)
		{
			this.id = id;
			this.type = type;
			this.name = name;
			this.hardwareName = hardwareName;
			this.hardwareTypeGuid = hardwareTypeGuid;
		}

		public int id { get; }
		public ControllerType type { get; }
		public string name { get; }
		public string hardwareName { get; }
		public Guid hardwareTypeGuid { get; }
		public bool enabled { get; set; } = true;

		/// <summary>Presses a button (or pushes an axis to value) for the next frame only.</summary>
		public void Press(int elementIdentifierId, float value = 1f)
		{
			GetElement(elementIdentifierId).pressValue = value;
		}

		/// <summary>Holds an element at value from the next frame on; 0 releases it.</summary>
		public void SetValue(int elementIdentifierId, float value)
		{
			GetElement(elementIdentifierId).heldValue = value;
		}

		protected void AddElement(int elementIdentifierId, string elementName, ControllerElementType elementType)
		{
			elements.Add(new Element { id = elementIdentifierId, name = elementName, type = elementType });
		}

		internal bool HasElement(int elementIdentifierId)
		{
			return Find(elementIdentifierId) != null;
		}

		internal string GetElementName(int elementIdentifierId)
		{
			Element element = Find(elementIdentifierId);
			return element == null ? string.Empty : element.name;
		}

		internal float GetValue(int elementIdentifierId)
		{
			Element element = Find(elementIdentifierId);
			return element == null ? 0f : element.value;
		}

		/// <summary>True when any element is off rest this frame.</summary>
		internal virtual bool IsActive
		{
			get { return elements.Any(e => e.value != 0f); }
		}

		/// <summary>The frame's values: a press wins over a held value and is then spent.</summary>
		internal virtual void Advance()
		{
			foreach (Element element in elements)
			{
				element.prevValue = element.value;
				element.value = element.pressValue != 0f ? element.pressValue : element.heldValue;
				element.pressValue = 0f;
			}
		}

		protected void SetFrameValue(int elementIdentifierId, float value)
		{
			GetElement(elementIdentifierId).value = value;
		}

		/// <summary>The first button that went down this frame, or else (unless buttonsOnly) the first axis pushed past the threshold.</summary>
		internal ControllerPollingInfo PollFirstDown(bool buttonsOnly)
		{
			foreach (Element element in elements)
			{
				if (element.type == ControllerElementType.Button && element.value != 0f && element.prevValue == 0f)
				{
					return PollingInfo(element, Pole.Positive);
				}
			}
			if (!buttonsOnly)
			{
				foreach (Element element in elements)
				{
					if (element.type == ControllerElementType.Axis && Math.Abs(element.value) >= AxisPollThreshold
						&& Math.Abs(element.prevValue) < AxisPollThreshold)
					{
						return PollingInfo(element, element.value > 0f ? Pole.Positive : Pole.Negative);
					}
				}
			}
			return new ControllerPollingInfo();
		}

		protected virtual KeyCode KeyOf(int elementIdentifierId)
		{
			return KeyCode.None;
		}

		private ControllerPollingInfo PollingInfo(Element element, Pole pole)
		{
			return new ControllerPollingInfo(true, id, type, element.id, element.name, element.type, pole, KeyOf(element.id));
		}

		private Element Find(int elementIdentifierId)
		{
			return elements.Find(e => e.id == elementIdentifierId);
		}

		private Element GetElement(int elementIdentifierId)
		{
			Element element = Find(elementIdentifierId);
			if (element == null)
			{
				throw new ArgumentException(name + " has no element " + elementIdentifierId);
			}
			return element;
		}
	}

	/// <summary>The keyboard: one button per key, its element id the key's place among the keyboard's keys.</summary>
	public sealed class Keyboard : Controller
	{
		private static readonly KeyCode[] keys = ((KeyCode[])Enum.GetValues(typeof(KeyCode)))
			.Where(k => k > KeyCode.None && k < KeyCode.Mouse0).Distinct().OrderBy(k => k).ToArray();

		internal Keyboard() : base(0, ControllerType.Keyboard, "Keyboard", "Keyboard", Guid.Empty)
		{
			for (int i = 0; i < keys.Length; i++)
			{
				AddElement(i, keys[i].ToString(), ControllerElementType.Button);
			}
		}

		/// <summary>Presses a key for the next frame only.</summary>
		public void Press(KeyCode key)
		{
			Press(GetElementIdentifierIdForKey(key));
		}

		/// <summary>Holds a key down, or releases it, from the next frame on.</summary>
		public void SetKey(KeyCode key, bool down)
		{
			SetValue(GetElementIdentifierIdForKey(key), down ? 1f : 0f);
		}

		internal static int GetElementIdentifierIdForKey(KeyCode key)
		{
			return Array.IndexOf(keys, key);
		}

		internal static KeyCode GetKeyForElementIdentifierId(int elementIdentifierId)
		{
			return elementIdentifierId >= 0 && elementIdentifierId < keys.Length ? keys[elementIdentifierId] : KeyCode.None;
		}

		protected override KeyCode KeyOf(int elementIdentifierId)
		{
			return GetKeyForElementIdentifierId(elementIdentifierId);
		}
	}

	/// <summary>The mouse: axes 0 and 1 follow its movement, 2 is the wheel, buttons from 3.</summary>
	public sealed class Mouse : Controller
	{
		private Vector2 nextPosition;

		internal Mouse() : base(0, ControllerType.Mouse, "Mouse", "Mouse", Guid.Empty)
		{
			AddElement(0, "Mouse Horizontal", ControllerElementType.Axis);
			AddElement(1, "Mouse Vertical", ControllerElementType.Axis);
			AddElement(2, "Mouse Wheel", ControllerElementType.Axis);
			AddElement(3, "Left Mouse Button", ControllerElementType.Button);
			AddElement(4, "Right Mouse Button", ControllerElementType.Button);
			AddElement(5, "Mouse Button 3", ControllerElementType.Button);
			AddElement(6, "Mouse Button 4", ControllerElementType.Button);
			AddElement(7, "Mouse Button 5", ControllerElementType.Button);
		}

		public Vector2 screenPosition { get; private set; }
		public Vector2 screenPositionDelta { get; private set; }

		/// <summary>Moves the pointer to a screen position from the next frame on.</summary>
		public void MoveTo(Vector2 position)
		{
			nextPosition = position;
		}

		internal override bool IsActive
		{
			get { return base.IsActive || screenPositionDelta != Vector2.zero; }
		}

		internal override void Advance()
		{
			base.Advance();
			screenPositionDelta = nextPosition - screenPosition;
			screenPosition = nextPosition;
			SetFrameValue(0, screenPositionDelta.x);
			SetFrameValue(1, screenPositionDelta.y);
		}
	}

	/// <summary>A gamepad with the usual layout: sticks and triggers are axes, the rest buttons. Vibration is kept as set.</summary>
	public sealed class Joystick : Controller
	{
		private static readonly string[] elementNames =
		{
			"Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y",
			"Action Bottom Row 1", "Action Bottom Row 2", "Action Top Row 1", "Action Top Row 2",
			"Left Shoulder 1", "Right Shoulder 1", "Left Shoulder 2", "Right Shoulder 2",
			"Center 1", "Center 2", "Center 3", "Left Stick Button", "Right Stick Button",
			"D-Pad Up", "D-Pad Right", "D-Pad Down", "D-Pad Left"
		};

		private static readonly int[] axes = { 0, 1, 2, 3, 10, 11 };

		private readonly float[] motorLevels;
		private readonly float[] motorStopTimes;

		internal Joystick(int id, string name, Guid hardwareTypeGuid, int vibrationMotorCount)
			: base(id, ControllerType.Joystick, name, name, hardwareTypeGuid)
		{
			for (int i = 0; i < elementNames.Length; i++)
			{
				AddElement(i, elementNames[i], Array.IndexOf(axes, i) >= 0 ? ControllerElementType.Axis : ControllerElementType.Button);
			}
			motorLevels = new float[vibrationMotorCount];
			motorStopTimes = new float[vibrationMotorCount];
		}

		public bool supportsVibration
		{
			get { return motorLevels.Length > 0; }
		}

		public int vibrationMotorCount
		{
			get { return motorLevels.Length; }
		}

		/// <summary>Sets a motor's level; with a duration above 0 it stops by itself after that many seconds.</summary>
		public void SetVibration(int motorIndex, float motorLevel, float duration)
		{
			motorLevels[motorIndex] = Mathf.Clamp01(motorLevel);
			motorStopTimes[motorIndex] = duration > 0f ? Time.unscaledTime + duration : float.PositiveInfinity;
		}

		public void StopVibration()
		{
			Array.Clear(motorLevels, 0, motorLevels.Length);
		}

		/// <summary>The motor's level now, 0 once its duration has passed.</summary>
		public float GetVibration(int motorIndex)
		{
			return Time.unscaledTime < motorStopTimes[motorIndex] ? motorLevels[motorIndex] : 0f;
		}
	}

	public sealed class ControllerStatusChangedEventArgs : EventArgs
	{
		internal ControllerStatusChangedEventArgs(Controller controller)
		{
			this.controller = controller;
		}

		public Controller controller { get; }

		public int controllerId
		{
			get { return controller.id; }
		}

		public ControllerType controllerType
		{
			get { return controller.type; }
		}

		public string name
		{
			get { return controller.name; }
		}
	}
}
