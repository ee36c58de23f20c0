/*
 * Opens the outfit switch UI from a Timeline clip, passing this behaviour, the bound character's
 * CharacterVisual and the PublicToilet above the director.
 */
using System;

namespace Reptile
{
	[Serializable]
	public class OutfitSwitchBehaviour : BaseMenuTimelineBehaviour
	{
		public override void StartMenu()
		{
			CharacterVisual characterVisual = null;
			foreach (var playableBinding in this.director.playableAsset.outputs)
			{
				// The last OutfitSwitchTrack output wins; with none, a null visual is passed on.
				if (playableBinding.sourceObject is OutfitSwitchTrack)
				{
					characterVisual = ((UnityEngine.GameObject)this.director.GetGenericBinding(playableBinding.sourceObject)).GetComponent<CharacterVisual>();
				}
			}
			PublicToilet toilet = this.director.gameObject.GetComponentInParent<PublicToilet>();
			Core.Instance.UIManager.outfitSwitchUI.StartMenu(this, characterVisual, toilet);
		}
	}
}
