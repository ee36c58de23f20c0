// Stand-in for Rewired: actions, map categories, layouts, input event data, save data and the action id attribute.
using System;

namespace Rewired
{
	public sealed class InputAction
	{
		public InputAction(int id, string name)
		{
			this.id = id;
			this.name = name;
		}

		public int id { get; }
		public string name { get; }
	}

	public sealed class InputMapCategory
	{
		/// <summary>userAssignable: the player may rebind its maps, and they are what user-assignable save data holds.</summary>
		public InputMapCategory(int id, string name, bool userAssignable)
		{
			this.id = id;
			this.name = name;
			this.userAssignable = userAssignable;
		}

		public int id { get; }
		public string name { get; }
		public bool userAssignable { get; }
	}

	public sealed class InputLayout
	{
		public InputLayout(int id, string name)
		{
			this.id = id;
			this.name = name;
		}

		public int id { get; }
		public string name { get; }
	}

	/// <summary>What an input event delegate receives: the action and the player it happened to.</summary>
	public struct InputActionEventData
	{
		private readonly Player player;

		internal InputActionEventData(Player player, int actionId)
		{
			this.player = player;
			this.actionId = actionId;
		}

		public int actionId { get; }

		public int playerId
		{
			get { return player.id; }
		}

		public bool IsCurrentInputSource(ControllerType controllerType)
		{
			return player.IsCurrentInputSource(actionId, controllerType);
		}
	}

	/// <summary>One controller map as saved: the map (a copy made at saving) and the controller it belongs to.</summary>
	public sealed class ControllerMapSaveData
	{
		internal ControllerMapSaveData(Controller controller, ControllerMap map)
		{
			this.controller = controller;
			this.map = map;
		}

		public Controller controller { get; }
		public ControllerMap map { get; }

		public ControllerType controllerType
		{
			get { return map.controllerType; }
		}

		public int categoryId
		{
			get { return map.categoryId; }
		}

		public int layoutId
		{
			get { return map.layoutId; }
		}
	}

	/// <summary>A player's maps as saved, by controller type.</summary>
	public sealed class PlayerSaveData
	{
		internal PlayerSaveData(ControllerMapSaveData[] joystickMapSaveData, ControllerMapSaveData[] keyboardMapSaveData,
			ControllerMapSaveData[] mouseMapSaveData)
		{
			this.joystickMapSaveData = joystickMapSaveData;
			this.keyboardMapSaveData = keyboardMapSaveData;
			this.mouseMapSaveData = mouseMapSaveData;
		}

		/// <summary>Custom controllers are never connected, so there are none.</summary>
		public ControllerMapSaveData[] customControllerMapSaveData { get; } = new ControllerMapSaveData[0];
		public ControllerMapSaveData[] joystickMapSaveData { get; }
		public ControllerMapSaveData[] keyboardMapSaveData { get; }
		public ControllerMapSaveData[] mouseMapSaveData { get; }

		public int customControllerMapCount
		{
			get { return customControllerMapSaveData.Length; }
		}

		public int joystickMapCount
		{
			get { return joystickMapSaveData.Length; }
		}

		public int keyboardMapCount
		{
			get { return keyboardMapSaveData.Length; }
		}

		public int mouseMapCount
		{
			get { return mouseMapSaveData.Length; }
		}
	}

	/// <summary>Marks an int field as an action id; the type holds the ids as constants.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ActionIdPropertyAttribute : Attribute
	{
		public ActionIdPropertyAttribute(Type type)
		{
			this.type = type;
		}

		public Type type { get; }
	}
}
