/*
 * Picks the localized on or off settings label for a boolean through the given localizer, with no
 * format arguments.
 */
using System;
using UnityEngine;

namespace Reptile
{
	public static class UILocalizationUtility
	{
		public static string GetGameplayOnOffOption(IGameTextLocalizer localizer, bool value)
		{
			if (!value)
			{
				return localizer.GetUserInterfaceText("SETTINGS_OFF", Array.Empty<string>());
			}
			return localizer.GetUserInterfaceText("SETTINGS_ON", Array.Empty<string>());
		}
	}
}
