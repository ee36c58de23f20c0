/*
 * Opens the style switch UI for the clip's menuType and supplies preview materials from the
 * renderer under the GameObject bound to the director's StyleSwitchTrack.
 */
using System;
using UnityEngine;

namespace Reptile
{
	[Serializable]
	public class StyleSwitchBehaviour : BaseMenuTimelineBehaviour
	{
		public override void StartMenu()
		{
			Core.Instance.UIManager.styleSwitchUI.StartMenu(this, this.menuType);
		}
		public Material[] GetPreviewMaterials()
		{
			GameObject gameObject = null;
			foreach (var playableBinding in this.director.playableAsset.outputs)
			{
				if (playableBinding.sourceObject is StyleSwitchTrack)
				{
					gameObject = (GameObject)this.director.GetGenericBinding(playableBinding.sourceObject);
				}
			}
			// Stays null when no StyleSwitchTrack output is bound; with several, the last one
			// wins.
			Material[] result = null;
			if (gameObject != null)
			{
				result = gameObject.GetComponentInChildren<Renderer>().sharedMaterials;
			}
			return result;
		}
		public MoveStyle menuType = MoveStyle.SKATEBOARD;
	}
}
