/*
 * Asset describing one piece of downloadable content: a name plus one identifier per platform
 * store (Steam, Switch, PlayStation, Xbox, GOG Galaxy). All are set in the inspector through
 * serialized fields and read back through the properties.
 */
using UnityEngine;

namespace Reptile
{
	[CreateAssetMenu(fileName = "DownloadContentItem", menuName = "Reptile/DLC/Downloadable content item")]
	[System.Serializable]
	public class DownloadableContentItem : ScriptableObject
	{
		public uint SteamAppID
		{
			get
			{
				return steamAppID;
			}
		}

		public int SwitchAocIndex
		{
			get
			{
				return switchAocIndex;
			}
		}

		public string XboxDLC
		{
			get
			{
				return xboxDLCID;
			}
		}

		public string PlaystationEntitlementKey
		{
			get
			{
				return playstationEntitlementKey;
			}
		}

		public string PlaystationContentLabel
		{
			get
			{
				return playstationContentLabel;
			}
		}

		public string DlcName
		{
			get
			{
				return dlcName;
			}
		}

		public ulong GogGalaxyProductID
		{
			get
			{
				return gogGalaxyProductID;
			}
		}

		[SerializeField]
		private string dlcName = string.Empty;

		[SerializeField]
		private uint steamAppID = 0;

		/// <summary>
		/// An unedited item keeps these defaults: -1 for switchAocIndex, 0 for the numeric IDs and
		/// empty strings for the text fields.
		/// </summary>
		[SerializeField]
		private int switchAocIndex = -1;

		[SerializeField]
		private string playstationEntitlementKey = string.Empty;

		[SerializeField]
		private string playstationContentLabel = string.Empty;

		[SerializeField]
		private string xboxDLCID = string.Empty;

		[SerializeField]
		private ulong gogGalaxyProductID = 0;
	}
}
