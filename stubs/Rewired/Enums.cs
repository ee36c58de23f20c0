// Stand-in for Rewired: its enums.
using System;

namespace Rewired
{
	public enum ControllerType
	{
		Keyboard = 0,
		Mouse = 1,
		Joystick = 2,
		Custom = 20
	}

	public enum ControllerElementType
	{
		Axis = 0,
		Button = 1
	}

	public enum Pole
	{
		Positive = 0,
		Negative = 1
	}

	public enum AxisRange
	{
		Full = 0,
		Positive = 1,
		Negative = 2
	}

	[Flags]
	public enum ModifierKeyFlags
	{
		/// <summary>
		/// Only None exists in this stub. Rewired's flags also name Control, Alt, Shift and
		/// Command.
		/// </summary>
		None = 0
	}

	public enum InputActionEventType
	{
		ButtonJustPressed = 0,
		NegativeButtonJustPressed = 1
	}

	public enum UpdateLoopType
	{
		Update = 0
	}
}

namespace Rewired.Config
{
	public enum LogLevelFlags
	{
		Off = 0,
		Info = 1,
		Warning = 2,
		Error = 4
	}
}
