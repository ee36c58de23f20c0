/*
 * Wraps Rewired player lookup and logs joysticks, players, controller maps and bindings to the
 * Unity console. The print methods nest: PrintAllRewiredPlayersInfo walks each player's joysticks
 * and calls PrintAllRewiredPlayerControllerMaps. That method in turn calls
 * PrintAllRewiredPlayerControllerActionElementMaps for each map. Player lookup returns null,
 * rather than throwing, when Rewired is not ready or the id is too large.
 */
using System;
using System.Linq;
using Rewired;
using UnityEngine;

namespace Reptile
{
	public static class RewiredUtility
	{
		public static Rewired.Player GetRewiredPlayerByPlayerId(int playerId)
		{
			if (!ReInput.isReady)
			{
				RewiredUtility.HandleRewiredNotReady();
				return null;
			}
			// Only the upper bound is checked here; a negative id goes straight to GetPlayer.
			if (playerId >= ReInput.players.allPlayerCount)
			{
				return null;
			}
			return ReInput.players.GetPlayer(playerId);
		}

		public static int GetDefaultCategoryForControllerType(ControllerType controllerType)
		{
			// Every listed type, and any other type, maps to category 0.
			switch (controllerType)
			{
			case ControllerType.Keyboard:
			case ControllerType.Mouse:
			case ControllerType.Joystick:
				return 0;
			}
			return 0;
		}

		private static void HandleRewiredNotReady()
		{
		}

		public static void PrintAllRewiredDebugInformation()
		{
		}

		public static void PrintAllRewiredConnectedControllers()
		{
			Debug.Log("Rewired found " + ReInput.controllers.joystickCount.ToString() + " joysticks attached.");
			for (int i = 0; i < ReInput.controllers.joystickCount; i++)
			{
				Joystick joystick = ReInput.controllers.Joysticks[i];
				// A joystick is reported as recognized when its hardware type GUID is not empty.
				Debug.Log(string.Concat(new string[]
				{
					"[",
					i.ToString(),
					"] Joystick: ",
					joystick.name,
					"\nHardware Name: ",
					joystick.hardwareName,
					"\nIs Recognized: ",
					(joystick.hardwareTypeGuid != Guid.Empty) ? "Yes" : "No",
					"\nIs Assigned: ",
					ReInput.controllers.IsControllerAssigned(joystick.type, joystick) ? "Yes" : "No"
				}));
			}
		}

		public static void PrintAllRewiredPlayersInfo()
		{
			for (int i = 0; i < ReInput.players.Players.Count; i++)
			{
				Rewired.Player player = ReInput.players.Players[i];
				Debug.Log("PlayerId = " + player.id.ToString() + " is assigned " + player.controllers.joystickCount.ToString() + " joysticks.");
				for (int j = 0; j < player.controllers.Joysticks.Count; j++)
				{
					Joystick joystick = player.controllers.Joysticks[j];
					Debug.Log(string.Concat(new string[]
					{
						"Joystick: ",
						joystick.name,
						"\nIs Recognized: ",
						(joystick.hardwareTypeGuid != Guid.Empty) ? "Yes" : "No"
					}));
					// Only joysticks are passed on, which matters because the map printer looks up
					// layouts as joystick layouts.
					RewiredUtility.PrintAllRewiredPlayerControllerMaps(player, joystick);
				}
			}
		}

		public static void PrintAllRewiredPlayerControllerMaps(Rewired.Player player, Controller controller)
		{
			Debug.Log("Controller type: " + controller.type.ToString());
			Debug.Log("Controller type: " + controller.id.ToString());
			for (int i = 0; i < player.controllers.maps.GetMaps(controller.type, controller.id).Count; i++)
			{
				Rewired.ControllerMap controllerMap = player.controllers.maps.GetMaps(controller.type, controller.id)[i];
				// The layout name is fetched with GetJoystickLayout, so this expects joystick
				// maps.
				Debug.Log(string.Concat(new string[]
				{
					"Controller Map:\nCategory = ",
					ReInput.mapping.GetMapCategory(controllerMap.categoryId).name,
					"\nLayout = ",
					ReInput.mapping.GetJoystickLayout(controllerMap.layoutId).name,
					"\nenabled = ",
					controllerMap.enabled.ToString()
				}));
				RewiredUtility.PrintAllRewiredPlayerControllerActionElementMaps(controllerMap);
			}
		}

		public static void PrintAllRewiredPlayerControllerActionElementMaps(Rewired.ControllerMap controllerMap)
		{
			foreach (ActionElementMap actionElementMap in controllerMap.GetElementMaps())
			{
				InputAction action = ReInput.mapping.GetAction(actionElementMap.actionId);
				// Element maps whose action id has no matching action are skipped without logging.
				if (action != null)
				{
					Debug.Log(string.Concat(new string[]
					{
						"Action \"",
						action.name,
						"\" is bound to \"",
						actionElementMap.elementIdentifierName,
						"\""
					}));
				}
			}
		}
	}
}
