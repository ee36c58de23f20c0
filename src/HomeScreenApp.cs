/*
 * Asset describing one phone home-screen app: an internal name, a shown name, an icon and a type,
 * each exposed through a read-only property.
 */
using UnityEngine;

namespace Reptile
{
	[CreateAssetMenu(menuName = "Reptile/Phone/HomeScreen/New HomeScreen App")]
	public class HomeScreenApp : ScriptableObject
	{
		public string AppName
		{
			get
			{
				return this.m_AppName;
			}
		}

		public string DisplayName
		{
			get
			{
				return this.m_DisplayName;
			}
		}

		public Sprite DisplayIcon
		{
			get
			{
				return this.m_AppIcon;
			}
		}

		public HomeScreenApp.HomeScreenAppType AppType
		{
			get
			{
				return this.appType;
			}
		}

		[SerializeField]
		private string m_AppName = string.Empty;

		[SerializeField]
		private string m_DisplayName = string.Empty;

		[SerializeField]
		private Sprite m_AppIcon;

		[SerializeField]
		private HomeScreenApp.HomeScreenAppType appType = HomeScreenApp.HomeScreenAppType.NONE;

		public enum HomeScreenAppType
		{
			/// <summary>
			/// NONE is -1, so the real types number from 0 upward. NONE is also the default type
			/// for a new asset.
			/// </summary>
			NONE = -1,
			EMAIL,
			MUSIC,
			GRAFFITI,
			CAMERA,
			PHOTO_ALBUM,
			FORTUNE,
			BOMB_EATER
		}
	}
}
