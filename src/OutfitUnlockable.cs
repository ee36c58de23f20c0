/*
 * Asset data naming an outfit, the character it belongs to, and that outfit's index.
 */
using UnityEngine;

namespace Reptile;

[CreateAssetMenu(menuName = "Reptile/VFX/Player outfit unlockable")]
public class OutfitUnlockable : AUnlockable
{
	public string outfitName;

	public Characters character;

	public int outfitIndex;
}
