// Stand-in for Rewired: the input manager's data (actions, map categories, layouts, default maps, players) and the input manager.
using System.Collections.Generic;
using Rewired.Data;
using UnityEngine;

namespace Rewired.Data
{
	/// <summary>What the input manager is set up with; the host builds it.</summary>
	public class UserData : ScriptableObject
	{
		public List<InputAction> actions = new List<InputAction>();
		public List<InputMapCategory> mapCategories = new List<InputMapCategory>();
		public List<InputLayout> joystickLayouts = new List<InputLayout>();

		/// <summary>The default maps, at most one per controller type, category and layout; each starts enabled as it is here.</summary>
		public List<ControllerMap> defaultMaps = new List<ControllerMap>();

		/// <summary>The layout manager's rule sets each player starts with.</summary>
		public List<ControllerMapLayoutManager.RuleSet> layoutRuleSets = new List<ControllerMapLayoutManager.RuleSet>();

		/// <summary>The players, by id; the first gets the keyboard, the mouse and every joystick connected.</summary>
		public List<string> playerNames = new List<string>();

		public bool nativeKeyboardSupport = true;
	}
}

namespace Rewired
{
	/// <summary>Starts Rewired from its data when it wakes, and reads the devices once a frame.</summary>
	public class InputManager : MonoBehaviour
	{
		public UserData userData;

		private void Awake()
		{
			ReInput.Initialize(this, userData);
		}

		private void Update()
		{
			ReInput.Update();
		}

		private void OnDestroy()
		{
			ReInput.Shutdown(this);
		}
	}

	/// <summary>Switches a player's maps to other layouts by tagged rule sets.</summary>
	public sealed class ControllerMapLayoutManager
	{
		public sealed class Rule
		{
			public ControllerType controllerType;
			public int categoryId;
			public int layoutId;
		}

		public sealed class RuleSet
		{
			public string tag;
			public bool enabled;
			public List<Rule> rules = new List<Rule>();

			internal RuleSet Copy()
			{
				return new RuleSet { tag = tag, enabled = enabled, rules = rules };
			}
		}

		private readonly Player player;

		internal ControllerMapLayoutManager(Player player, List<RuleSet> ruleSets)
		{
			this.player = player;
			this.ruleSets = ruleSets.ConvertAll(r => r.Copy());
		}

		public List<RuleSet> ruleSets { get; }

		/// <summary>Loads, for every controller of the player, the layouts the enabled rule sets name.</summary>
		public void Apply()
		{
			foreach (RuleSet ruleSet in ruleSets.FindAll(r => r.enabled))
			{
				foreach (Rule rule in ruleSet.rules)
				{
					foreach (Controller controller in player.controllers.All())
					{
						if (controller.type == rule.controllerType)
						{
							player.controllers.maps.LoadMap(controller.type, controller.id, rule.categoryId, rule.layoutId);
						}
					}
				}
			}
		}
	}
}
