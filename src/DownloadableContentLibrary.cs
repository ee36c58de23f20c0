/*
 * Asset holding the list of downloadable content items, read by index.
 */
using UnityEngine;

namespace Reptile
{
	[CreateAssetMenu(fileName = "DownloadableContentLibrary", menuName = "Reptile/DLC/Downloadable content library")]
	[System.Serializable]
	public class DownloadableContentLibrary : ScriptableObject
	{
		public int DownloadableContentCount
		{
			get
			{
				return this.downloadableContentItems.Length;
			}
		}

		public DownloadableContentItem GetDownloadableContentItem(int index)
		{
			// An out-of-range index returns null instead of throwing; valid indexes run from 0 to
			// DownloadableContentCount minus 1.
			if (index < 0 || index >= this.downloadableContentItems.Length)
			{
				return null;
			}

			return this.downloadableContentItems[index];
		}

		[SerializeField]
		private DownloadableContentItem[] downloadableContentItems;
	}
}
