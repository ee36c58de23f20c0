/*
 * An asset holding a localization key that notification UIs resolve into text.
 */
using UnityEngine;

namespace Reptile
{
	[CreateAssetMenuAttribute(menuName = "Reptile/Notification/New Notification")]
	public class NotificationTextAsset : ScriptableObject
	{
		public string localizationKey;
	}
}
