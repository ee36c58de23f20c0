/*
 * Unlockable asset that pairs a titled skin texture with a move style.
 */
using UnityEngine;

namespace Reptile
{
	[CreateAssetMenu(menuName = "Reptile/VFX/New MoveStyleSkin")]
	public class MoveStyleSkin : AUnlockable
	{
		public string Title = string.Empty;

		public MoveStyle moveStyle;

		internal int skinIndex;

		public Texture skinTexture;
	}
}
