/*
 * Records which character and outfit a renderer shows. SetMaterialAndOutfit swaps the skinned
 * mesh's shared material and stores the index, which Outfit then returns.
 */
using UnityEngine;

namespace Reptile
{
	public class OutfitSwappableCharacter : MonoBehaviour
	{
		public Characters Character => character;
		public int Outfit => outfit;
		
		[SerializeField] private Characters character;
		[SerializeField] private SkinnedMeshRenderer mainRenderer;

		private int outfit;
		
		public void SetMaterialAndOutfit(Material mat, int outfitIndex)
		{
			mainRenderer.sharedMaterial = mat;
			outfit = outfitIndex;
		}
		
		void Awake()
		{

		}

		void Start()
		{
			
		}

		void Update()
		{
						
		}

	}
}
