// Stand-in for Rewired: ReInput, the entry point to players, controllers, mapping data and configuration.
using System;
using System.Collections.Generic;
using Rewired.Config;
using Rewired.Data;
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// Ready while an input manager is alive. Once a frame (when the manager updates or anything asks
	/// first) it reads the devices and works out every player's actions.
	/// </summary>
	public static class ReInput
	{
		private static InputManager manager;
		private static UserData data;
		private static readonly List<Player> playerList = new List<Player>();
		private static readonly List<Joystick> joystickList = new List<Joystick>();
		private static Keyboard keyboard;
		private static Mouse mouse;
		private static int nextJoystickId;
		private static int updatedFrame = -1;

		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

		public static bool isReady
		{
			get { return manager != null; }
		}

		public static PlayerHelper players { get; } = new PlayerHelper();
		public static ControllerHelper controllers { get; } = new ControllerHelper();
		public static MappingHelper mapping { get; } = new MappingHelper();
		public static ConfigHelper configuration { get; } = new ConfigHelper();

		/// <summary>Starts afresh from the manager's data: its players, the keyboard and mouse given to the first, no joysticks and no event listeners.</summary>
		internal static void Initialize(InputManager inputManager, UserData userData)
		{
			if (userData == null)
			{
				throw new InvalidOperationException("The Rewired input manager has no data.");
			}
			Clear();
			manager = inputManager;
			data = userData;
			keyboard = new Keyboard();
			mouse = new Mouse();
			for (int i = 0; i < data.playerNames.Count; i++)
			{
				playerList.Add(new Player(i, data.playerNames[i], data));
			}
			if (playerList.Count > 0)
			{
				playerList[0].controllers.Add(keyboard);
				playerList[0].controllers.Add(mouse);
			}
		}

		internal static void Shutdown(InputManager inputManager)
		{
			if (manager == inputManager)
			{
				Clear();
			}
		}

		/// <summary>Reads the devices and the players' actions, once per frame.</summary>
		internal static void Update()
		{
			if (!isReady || updatedFrame == Time.frameCount)
			{
				return;
			}
			updatedFrame = Time.frameCount;
			keyboard.Advance();
			mouse.Advance();
			joystickList.ForEach(j => j.Advance());
			playerList.ForEach(p => p.Advance());
		}

		private static void Clear()
		{
			manager = null;
			data = null;
			playerList.Clear();
			joystickList.Clear();
			keyboard = null;
			mouse = null;
			nextJoystickId = 0;
			updatedFrame = -1;
			ControllerConnectedEvent = null;
			ControllerDisconnectedEvent = null;
			ControllerPreDisconnectEvent = null;
		}

		public sealed class PlayerHelper
		{
			internal PlayerHelper()
			{
			}

			public IList<Player> Players
			{
				get { return playerList.AsReadOnly(); }
			}

			public IList<Player> AllPlayers
			{
				get { return playerList.AsReadOnly(); }
			}

			public int playerCount
			{
				get { return playerList.Count; }
			}

			public int allPlayerCount
			{
				get { return playerList.Count; }
			}

			public Player GetPlayer(int playerId)
			{
				return playerList.Find(p => p.id == playerId);
			}
		}

		public sealed class ControllerHelper
		{
			internal ControllerHelper()
			{
			}

			public Keyboard Keyboard
			{
				get { return keyboard; }
			}

			public Mouse Mouse
			{
				get { return mouse; }
			}

			public IList<Joystick> Joysticks
			{
				get { return joystickList.AsReadOnly(); }
			}

			public int joystickCount
			{
				get { return joystickList.Count; }
			}

			public bool IsControllerAssigned(ControllerType controllerType, Controller controller)
			{
				return controller != null && controller.type == controllerType && playerList.Exists(p => p.controllers.ContainsController(controller));
			}

			/// <summary>
			/// For the host and tests: a joystick is plugged in. It goes to the first player, with
			/// its default maps, and ControllerConnectedEvent is raised.
			/// </summary>
			public Joystick ConnectJoystick(string name, Guid hardwareTypeGuid, int vibrationMotorCount = 2)
			{
				Joystick joystick = new Joystick(nextJoystickId++, name, hardwareTypeGuid, vibrationMotorCount);
				joystickList.Add(joystick);
				if (playerList.Count > 0)
				{
					playerList[0].controllers.Add(joystick);
				}
				ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
				return joystick;
			}

			/// <summary>For the host and tests: a joystick is unplugged. PreDisconnect is raised while it is still assigned, Disconnected after.</summary>
			public void DisconnectJoystick(Joystick joystick)
			{
				if (!joystickList.Contains(joystick))
				{
					return;
				}
				ControllerStatusChangedEventArgs args = new ControllerStatusChangedEventArgs(joystick);
				ControllerPreDisconnectEvent?.Invoke(args);
				playerList.ForEach(p => p.controllers.Remove(joystick));
				joystickList.Remove(joystick);
				ControllerDisconnectedEvent?.Invoke(args);
			}
		}

		public sealed class MappingHelper
		{
			internal MappingHelper()
			{
			}

			public IList<InputMapCategory> MapCategories
			{
				get { return data.mapCategories.AsReadOnly(); }
			}

			public InputAction GetAction(int actionId)
			{
				return data.actions.Find(a => a.id == actionId);
			}

			public InputAction GetAction(string actionName)
			{
				return data.actions.Find(a => string.Equals(a.name, actionName, System.StringComparison.OrdinalIgnoreCase));
			}

			public InputMapCategory GetMapCategory(int categoryId)
			{
				return data.mapCategories.Find(c => c.id == categoryId);
			}

			public InputLayout GetJoystickLayout(int layoutId)
			{
				return data.joystickLayouts.Find(l => l.id == layoutId);
			}

			/// <summary>A new copy of the default joystick map of the category and layout, for hardware of that GUID; null if there is none.</summary>
			public JoystickMap GetJoystickMapInstance(Guid hardwareGuid, int categoryId, int layoutId)
			{
				ControllerMap template = data.defaultMaps.Find(m => m.controllerType == ControllerType.Joystick
					&& m.categoryId == categoryId && m.layoutId == layoutId);
				return (JoystickMap)template?.Copy(-1, -1, hardwareGuid);
			}
		}

		public sealed class ConfigHelper
		{
			internal ConfigHelper()
			{
			}

			public LogLevelFlags logLevel { get; set; }

			public bool nativeKeyboardSupport
			{
				get { return data.nativeKeyboardSupport; }
			}
		}
	}
}
