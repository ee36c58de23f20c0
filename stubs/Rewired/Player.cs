// Stand-in for Rewired: Player, with its controllers, maps, polling and conflict checking; input reaches it only through its enabled maps.
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired.Data;

namespace Rewired
{
	public delegate void PlayerActiveControllerChangedDelegate(Player player, Controller controller);

	public sealed class Player
	{
		private sealed class ActionState
		{
			public float value;
			public float prevValue;
			public ControllerType? source;
		}

		private sealed class Listener
		{
			public Action<InputActionEventData> callback;
			public InputActionEventType eventType;
		}

		private readonly UserData data;
		private readonly Dictionary<int, ActionState> actions = new Dictionary<int, ActionState>();
		private readonly List<Listener> listeners = new List<Listener>();

		internal Player(int id, string name, UserData data)
		{
			this.id = id;
			this.name = name;
			this.data = data;
			foreach (InputAction action in data.actions)
			{
				actions[action.id] = new ActionState();
			}
			controllers = new ControllerHelper(this, data);
		}

		public int id { get; }
		public string name { get; }
		public ControllerHelper controllers { get; }

		public float GetAxis(int actionId)
		{
			return State(actionId).value;
		}

		public float GetAxisPrev(int actionId)
		{
			return State(actionId).prevValue;
		}

		public bool GetButton(int actionId)
		{
			return State(actionId).value > 0f;
		}

		public bool GetButtonPrev(int actionId)
		{
			return State(actionId).prevValue > 0f;
		}

		public bool GetButtonDown(int actionId)
		{
			ActionState state = State(actionId);
			return state.value > 0f && state.prevValue <= 0f;
		}

		public bool GetButtonDown(string actionName)
		{
			InputAction action = data.actions.Find(a => string.Equals(a.name, actionName, System.StringComparison.OrdinalIgnoreCase));
			return action != null && GetButtonDown(action.id);
		}

		public bool GetButtonUp(int actionId)
		{
			ActionState state = State(actionId);
			return state.value <= 0f && state.prevValue > 0f;
		}

		public bool GetAnyButtonDown()
		{
			ReInput.Update();
			return actions.Values.Any(s => s.value > 0f && s.prevValue <= 0f);
		}

		public bool GetAnyNegativeButtonDown()
		{
			ReInput.Update();
			return actions.Values.Any(s => s.value < 0f && s.prevValue >= 0f);
		}

		public bool GetAnyButtonPrev()
		{
			ReInput.Update();
			return actions.Values.Any(s => s.prevValue > 0f);
		}

		/// <summary>Whether the controller type is the one that last drove the action.</summary>
		public bool IsCurrentInputSource(int actionId, ControllerType controllerType)
		{
			return State(actionId).source == controllerType;
		}

		/// <summary>
		/// updateLoop is ignored in this stub, while Rewired calls the delegate in the chosen
		/// update loop; Advance raises only ButtonJustPressed and NegativeButtonJustPressed here,
		/// while Rewired raises every InputActionEventType.
		/// </summary>
		public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType)
		{
			listeners.Add(new Listener { callback = callback, eventType = eventType });
		}

		public void RemoveInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType)
		{
			listeners.RemoveAll(l => l.callback == callback && l.eventType == eventType);
		}

		/// <summary>Copies of the player's maps by controller type; only those in user-assignable categories if asked.</summary>
		public PlayerSaveData GetSaveData(bool userAssignableMapsOnly)
		{
			return new PlayerSaveData(SaveData(ControllerType.Joystick, userAssignableMapsOnly),
				SaveData(ControllerType.Keyboard, userAssignableMapsOnly), SaveData(ControllerType.Mouse, userAssignableMapsOnly));
		}

		/// <summary>
		/// For the host: presses, for the next frame, the element a map of the player binds to the
		/// action (an enabled map first; keyboard, then mouse, then joysticks). False if nothing binds it.
		/// </summary>
		public bool PressAction(string actionName)
		{
			InputAction action = data.actions.Find(a => string.Equals(a.name, actionName, System.StringComparison.OrdinalIgnoreCase));
			if (action == null)
			{
				return false;
			}
			IEnumerable<ActionElementMap> bindings = controllers.maps.Maps()
				.OrderBy(m => m.enabled ? 0 : 1)
				.SelectMany(m => m.AllMaps)
				.Where(m => m.actionId == action.id)
				.OrderBy(m => m.axisContribution);
			foreach (ActionElementMap binding in bindings)
			{
				Controller controller = controllers.Find(binding.controllerMap.controllerType, binding.controllerMap.controllerId);
				float value = binding.Contribution(1f) > 0f ? 1f : -1f;
				if (controller != null && binding.Contribution(value) > 0f)
				{
					controller.Press(binding.elementIdentifierId, value);
					return true;
				}
			}
			return false;
		}

		/// <summary>The frame's action values from the enabled maps, then the last active controller, then the input events.</summary>
		internal void Advance()
		{
			foreach (ActionState state in actions.Values)
			{
				state.prevValue = state.value;
				state.value = 0f;
			}
			foreach (ControllerMap map in controllers.maps.Maps().Where(m => m.enabled))
			{
				Controller controller = controllers.Find(map.controllerType, map.controllerId);
				if (controller == null || !controller.enabled)
				{
					continue;
				}
				foreach (ActionElementMap binding in map.AllMaps)
				{
					if (!actions.TryGetValue(binding.actionId, out ActionState state))
					{
						continue;
					}
					float value = binding.Contribution(controller.GetValue(binding.elementIdentifierId));
					if (Math.Abs(value) > Math.Abs(state.value))
					{
						state.value = value;
						state.source = controller.type;
					}
				}
			}
			controllers.UpdateLastActive();
			foreach (InputAction action in data.actions)
			{
				ActionState state = actions[action.id];
				if (state.value > 0f && state.prevValue <= 0f)
				{
					Raise(action.id, InputActionEventType.ButtonJustPressed);
				}
				if (state.value < 0f && state.prevValue >= 0f)
				{
					Raise(action.id, InputActionEventType.NegativeButtonJustPressed);
				}
			}
		}

		private void Raise(int actionId, InputActionEventType eventType)
		{
			foreach (Listener listener in listeners.Where(l => l.eventType == eventType).ToArray())
			{
				listener.callback(new InputActionEventData(this, actionId));
			}
		}

		private ActionState State(int actionId)
		{
			ReInput.Update();
			return actions.TryGetValue(actionId, out ActionState state) ? state : new ActionState();
		}

		private ControllerMapSaveData[] SaveData(ControllerType controllerType, bool userAssignableMapsOnly)
		{
			return controllers.maps.Maps()
				.Where(m => m.controllerType == controllerType)
				.Where(m => !userAssignableMapsOnly || data.mapCategories.Exists(c => c.id == m.categoryId && c.userAssignable))
				.Select(m => new ControllerMapSaveData(controllers.Find(m.controllerType, m.controllerId),
					m.Copy(id, m.controllerId, m.hardwareGuid)))
				.ToArray();
		}

		/// <summary>The player's controllers and what hangs on them: maps, polling, conflict checking, the last active one.</summary>
		public sealed class ControllerHelper
		{
			private readonly Player player;
			private readonly List<Joystick> joysticks = new List<Joystick>();
			private readonly Dictionary<ControllerType, Controller> lastActiveByType = new Dictionary<ControllerType, Controller>();
			private readonly HashSet<Controller> activeLastFrame = new HashSet<Controller>();
			private Controller lastActive;
			private PlayerActiveControllerChangedDelegate lastActiveChanged;

			internal ControllerHelper(Player player, UserData data)
			{
				this.player = player;
				maps = new MapHelper(player, data);
				polling = new PollingHelper(this);
				conflictChecking = new ConflictCheckingHelper(this);
			}

			public MapHelper maps { get; }
			public PollingHelper polling { get; }
			public ConflictCheckingHelper conflictChecking { get; }
			public Keyboard Keyboard { get; private set; }
			public Mouse Mouse { get; private set; }

			public bool hasKeyboard
			{
				get { return Keyboard != null; }
			}

			public bool hasMouse
			{
				get { return Mouse != null; }
			}

			public IList<Joystick> Joysticks
			{
				get { return joysticks.AsReadOnly(); }
			}

			public int joystickCount
			{
				get { return joysticks.Count; }
			}

			public Controller GetLastActiveController()
			{
				ReInput.Update();
				return lastActive;
			}

			public Controller GetLastActiveController(ControllerType controllerType)
			{
				ReInput.Update();
				return lastActiveByType.TryGetValue(controllerType, out Controller controller) ? controller : null;
			}

			public void AddLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback)
			{
				lastActiveChanged += callback;
			}

			public void RemoveLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback)
			{
				lastActiveChanged -= callback;
			}

			public bool ContainsController(Controller controller)
			{
				return All().Contains(controller);
			}

			internal IEnumerable<Controller> All()
			{
				List<Controller> all = new List<Controller>();
				if (Keyboard != null)
				{
					all.Add(Keyboard);
				}
				if (Mouse != null)
				{
					all.Add(Mouse);
				}
				all.AddRange(joysticks);
				return all;
			}

			internal Controller Find(ControllerType controllerType, int controllerId)
			{
				return All().FirstOrDefault(c => c.type == controllerType && c.id == controllerId);
			}

			/// <summary>Assigns the controller to the player, with a copy of each default map for its type.</summary>
			internal void Add(Controller controller)
			{
				if (controller is Keyboard keyboard)
				{
					Keyboard = keyboard;
				}
				else if (controller is Mouse mouse)
				{
					Mouse = mouse;
				}
				else
				{
					joysticks.Add((Joystick)controller);
				}
				maps.AddDefaultMaps(controller);
			}

			internal void Remove(Controller controller)
			{
				joysticks.Remove(controller as Joystick);
				maps.RemoveMaps(controller);
				activeLastFrame.Remove(controller);
				if (lastActive == controller)
				{
					lastActive = null;
				}
				if (lastActiveByType.TryGetValue(controller.type, out Controller last) && last == controller)
				{
					lastActiveByType.Remove(controller.type);
				}
			}

			/// <summary>A controller that came into use this frame becomes the last active one (the first such one in keyboard, mouse, joystick order).</summary>
			internal void UpdateLastActive()
			{
				Controller candidate = null;
				foreach (Controller controller in All())
				{
					bool active = controller.enabled && controller.IsActive;
					if (active)
					{
						lastActiveByType[controller.type] = controller;
						if (candidate == null && !activeLastFrame.Contains(controller))
						{
							candidate = controller;
						}
						activeLastFrame.Add(controller);
					}
					else
					{
						activeLastFrame.Remove(controller);
					}
				}
				if (candidate != null && candidate != lastActive)
				{
					lastActive = candidate;
					lastActiveChanged?.Invoke(player, candidate);
				}
			}

			/// <summary>Raw polls of the player's controllers, whatever their maps.</summary>
			public sealed class PollingHelper
			{
				private readonly ControllerHelper controllers;

				internal PollingHelper(ControllerHelper controllers)
				{
					this.controllers = controllers;
				}

				public ControllerPollingInfo PollControllerForFirstButtonDown(ControllerType controllerType, int controllerId)
				{
					return Poll(controllerType, controllerId, true);
				}

				public ControllerPollingInfo PollControllerForFirstElementDown(ControllerType controllerType, int controllerId)
				{
					return Poll(controllerType, controllerId, false);
				}

				private ControllerPollingInfo Poll(ControllerType controllerType, int controllerId, bool buttonsOnly)
				{
					ReInput.Update();
					Controller controller = controllers.Find(controllerType, controllerId);
					return controller == null ? new ControllerPollingInfo() : controller.PollFirstDown(buttonsOnly);
				}
			}

			/// <summary>Finds bindings of a controller that share an element with a binding of another action (or pole) in the same category.</summary>
			public sealed class ConflictCheckingHelper
			{
				private readonly ControllerHelper controllers;

				internal ConflictCheckingHelper(ControllerHelper controllers)
				{
					this.controllers = controllers;
				}

				public bool DoesElementAssignmentConflict(ElementAssignmentConflictCheck conflictCheck, bool skipDisabledMaps)
				{
					ControllerMap owner = controllers.maps.Maps().FirstOrDefault(m => m.id == conflictCheck.controllerMapId);
					ControllerMap probeMap = ControllerMap.Create(conflictCheck.controllerType, owner == null ? 0 : owner.categoryId, 0);
					if (!probeMap.CreateElementMap(conflictCheck.assignment, out ActionElementMap probe))
					{
						return false;
					}
					return Bindings(conflictCheck.controllerType, conflictCheck.controllerId, owner)
						.Any(b => (!skipDisabledMaps || b.controllerMap.enabled) && probe.ConflictsWith(b));
				}

				public IEnumerable<ElementAssignmentConflictInfo> ElementAssignmentConflicts(ControllerType controllerType, int controllerId,
					ControllerMap controllerMap)
				{
					if (controllerMap == null)
					{
						return Enumerable.Empty<ElementAssignmentConflictInfo>();
					}
					List<ActionElementMap> bindings = Bindings(controllerType, controllerId, controllerMap).ToList();
					return controllerMap.AllMaps
						.Where(m => bindings.Exists(b => m.ConflictsWith(b)))
						.Select(m => new ElementAssignmentConflictInfo(m))
						.ToList();
				}

				/// <summary>The controller's bindings in the category of the map (every category without one).</summary>
				private IEnumerable<ActionElementMap> Bindings(ControllerType controllerType, int controllerId, ControllerMap inCategoryOf)
				{
					return controllers.maps.GetMaps(controllerType, controllerId)
						.Where(m => inCategoryOf == null || m.categoryId == inCategoryOf.categoryId)
						.SelectMany(m => m.AllMaps);
				}
			}

			/// <summary>The player's maps: at most one per controller and category.</summary>
			public sealed class MapHelper
			{
				private readonly Player player;
				private readonly UserData data;
				private readonly List<ControllerMap> mapList = new List<ControllerMap>();

				internal MapHelper(Player player, UserData data)
				{
					this.player = player;
					this.data = data;
					layoutManager = new ControllerMapLayoutManager(player, data.layoutRuleSets);
				}

				public ControllerMapLayoutManager layoutManager { get; }

				public IEnumerable<ControllerMap> GetAllMaps()
				{
					return mapList.ToArray();
				}

				public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType)
				{
					return mapList.FindAll(m => m.controllerType == controllerType);
				}

				public IList<ControllerMap> GetMaps(ControllerType controllerType, int controllerId)
				{
					return mapList.FindAll(m => m.controllerType == controllerType && m.controllerId == controllerId);
				}

				public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
				{
					return mapList.Find(m => m.controllerType == controllerType && m.controllerId == controllerId
						&& m.categoryId == categoryId && m.layoutId == layoutId);
				}

				public ControllerMap GetFirstMapInCategory(Controller controller, int categoryId)
				{
					return GetFirstMapInCategory(controller.type, controller.id, categoryId);
				}

				public ControllerMap GetFirstMapInCategory(ControllerType controllerType, int controllerId, int categoryId)
				{
					return mapList.Find(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId);
				}

				public ActionElementMap GetFirstElementMapWithAction(Controller controller, string actionName, bool skipDisabledMaps)
				{
					InputAction action = data.actions.Find(a => string.Equals(a.name, actionName, System.StringComparison.OrdinalIgnoreCase));
					return action == null ? null : GetFirstElementMapWithAction(controller, action.id, skipDisabledMaps);
				}

				public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
				{
					return GetMaps(controller.type, controller.id)
						.Where(m => !skipDisabledMaps || m.enabled)
						.Select(m => m.GetFirstElementMapWithAction(actionId))
						.FirstOrDefault(m => m != null);
				}

				/// <summary>Fills results (cleared first) with the action's bindings on all the player's controllers; returns their count.</summary>
				public int GetElementMapsWithAction(int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
				{
					return Collect(mapList, actionId, skipDisabledMaps, results);
				}

				public int GetElementMapsWithAction(ControllerType controllerType, int controllerId, int actionId, bool skipDisabledMaps,
					List<ActionElementMap> results)
				{
					return Collect(GetMaps(controllerType, controllerId), actionId, skipDisabledMaps, results);
				}

				/// <summary>Puts the default map of the category and layout in place of the controller's map of that category, which keeps its enabled state.</summary>
				public void LoadMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
				{
					ControllerMap template = data.defaultMaps.Find(m => m.controllerType == controllerType
						&& m.categoryId == categoryId && m.layoutId == layoutId);
					Controller controller = player.controllers.Find(controllerType, controllerId);
					if (template == null || controller == null)
					{
						return;
					}
					ControllerMap map = template.Copy(player.id, controllerId, controller.hardwareTypeGuid);
					int index = mapList.FindIndex(m => m.controllerType == controllerType && m.controllerId == controllerId
						&& m.categoryId == categoryId);
					if (index < 0)
					{
						mapList.Add(map);
						return;
					}
					map.enabled = mapList[index].enabled;
					mapList[index] = map;
				}

				public void SetAllMapsEnabled(bool state)
				{
					mapList.ForEach(m => m.enabled = state);
				}

				public void SetMapsEnabled(bool state, int categoryId)
				{
					mapList.FindAll(m => m.categoryId == categoryId).ForEach(m => m.enabled = state);
				}

				internal IEnumerable<ControllerMap> Maps()
				{
					return mapList;
				}

				internal void AddDefaultMaps(Controller controller)
				{
					foreach (ControllerMap template in data.defaultMaps.FindAll(m => m.controllerType == controller.type && m.layoutId == 0))
					{
						mapList.Add(template.Copy(player.id, controller.id, controller.hardwareTypeGuid));
					}
				}

				internal void RemoveMaps(Controller controller)
				{
					mapList.RemoveAll(m => m.controllerType == controller.type && m.controllerId == controller.id);
				}

				private static int Collect(IEnumerable<ControllerMap> maps, int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
				{
					results.Clear();
					results.AddRange(maps.Where(m => !skipDisabledMaps || m.enabled).SelectMany(m => m.AllMaps).Where(m => m.actionId == actionId));
					return results.Count;
				}
			}
		}
	}
}
