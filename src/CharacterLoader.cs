/*
 * Loads every character's model and outfit materials from the "characters" bundle into fixed
 * arrays, either in one synchronous pass or as a chain of coroutines that waits on one bundle
 * request at a time. Asset names follow the name of the Characters value: the model uses the name
 * itself, and outfit n's material uses the name plus "Mat" plus n. Each pass runs only when the
 * loadCharacters flag is set. Unloading just clears the array slots, and the getters throw on
 * empty slots, so CharacterConstructor must only read characters that loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	public class CharacterLoader : ASceneAssetLoader
	{		
		public const string CHARACTER_BUNDLE_NAME = "characters";
		private const string CHARACTER_MATERIAL_AFFIX = "Mat";

		/// <summary>
		/// Indexed by [character, outfit], with 26 rows and MAX_OUTFITS columns.
		/// </summary>
		private Material[,] loadedCharacterMaterials;
		private GameObject[] loadedCharacterFbxAssets;

		public CharacterLoader(Assets assets) : base(assets)
		{
			loadedCharacterMaterials = new Material[26,CharacterConstructor.MAX_OUTFITS];
			loadedCharacterFbxAssets = new GameObject[26];
		}

		/// <summary>
		/// Exposes the array itself, so callers see later loads and unloads.
		/// </summary>
		public Material[,] LoadedCharacterMaterials
		{
			get { return loadedCharacterMaterials; }
		}

		public override void LoadAssets(AssetsToLoadData assetsToLoadData)
		{
			if(assetsToLoadData.loadCharacters)
				LoadCharacterAssets();
		}

		public override IEnumerator LoadAssetsASync(AssetsToLoadData assetsToLoadData)
		{
            if (assetsToLoadData.loadCharacters)
                yield return LoadCharacterAssetsASync();
		}

		public override void LoadAssetsEditor(AssetsToLoadData assetsToLoadData)
		{
			if(assetsToLoadData.loadCharacters)
				LoadCharactersAssetsForEditor();
		}

		public override void UnloadAssets(AssetsToLoadData assetsToLoadData)
		{
			if(assetsToLoadData.loadCharacters)
				UnloadCharactersAssets();
		}

		private void LoadCharacterAssets()
		{
			// Walks slots 0 to 25 by casting each index to Characters.
			for (int i = 0; i < 26; ++i)
			{
				LoadCharacterAssetsFor((Characters)i);
			}
		}

		private void LoadCharacterAssetsFor(Characters characterToLoad)
		{
			LoadFBXForCharacter(characterToLoad);

			// Loads outfits 0 to MAX_OUTFITS - 1; for outfit 2 the asset name is the character
			// name followed by "Mat2".
			for(int outfitIndex = 0; outfitIndex < CharacterConstructor.MAX_OUTFITS; ++outfitIndex)
			{
				LoadMaterialForCharacter(characterToLoad, outfitIndex);	
			}
		}

		private void LoadFBXForCharacter(Characters characterToLoad)
		{
			var characterFbxAsset = assets.LoadAssetFromBundle<GameObject>(CHARACTER_BUNDLE_NAME, characterToLoad.ToString());
			AddCharacterFBX(characterToLoad, characterFbxAsset);
		}

		private void LoadMaterialForCharacter(Characters characterToLoad, int outfitIndex)
		{
			var materialAsset = assets.LoadAssetFromBundle<Material>(CHARACTER_BUNDLE_NAME, characterToLoad.ToString() + CHARACTER_MATERIAL_AFFIX + outfitIndex.ToString());
			AddCharacterMaterial(characterToLoad, outfitIndex, materialAsset);
		}

		private IEnumerator LoadCharacterAssetsASync()
		{
			for(int i = 0; i < 26; ++i)
			{
				// Each character finishes its model and all of its outfits before the next
				// character begins.
				yield return LoadCharacterAssetsForASync((Characters)i);
			}
		}

		private IEnumerator LoadCharacterAssetsForASync (Characters characterToLoad)
		{
			yield return LoadFBXForCharacterASync(characterToLoad);
			for (int i = 0; i < CharacterConstructor.MAX_OUTFITS; i++)
			{
				yield return LoadMaterialsForCharacterASync(characterToLoad, i);
			}
		}

		private IEnumerator LoadFBXForCharacterASync(Characters characterToLoad)
		{
			AssetBundleRequest characterFbxAssetRequest = assets.LoadAssetFromBundleASync<GameObject> (CHARACTER_BUNDLE_NAME, characterToLoad.ToString());
			// Yielding the request suspends this coroutine until the bundle load completes.
			yield return characterFbxAssetRequest;
			// The cast gives null if the request produced no GameObject, which leaves the slot
			// empty and makes GetCharacterFbx throw later.
			AddCharacterFBX(characterToLoad, characterFbxAssetRequest.asset as GameObject);
		}

		private IEnumerator LoadMaterialsForCharacterASync (Characters characterToLoad, int outfitIndex)
		{
			AssetBundleRequest characterMaterialRequest = assets.LoadAssetFromBundleASync<Material> (CHARACTER_BUNDLE_NAME, characterToLoad.ToString () + CHARACTER_MATERIAL_AFFIX + outfitIndex.ToString());
            yield return characterMaterialRequest;
            // A missing or non-Material result stores null, so GetCharacterMaterial throws
            // NoOutfitException for that outfit.
            AddCharacterMaterial(characterToLoad, outfitIndex, characterMaterialRequest.asset as Material);
		}

        private void AddCharacterFBX(Characters character, GameObject fbxAsset)
        {
            loadedCharacterFbxAssets[(int)character] = fbxAsset;
        }

		private void AddCharacterMaterial(Characters character, int outfitIndex, Material materialAsset)
		{
			loadedCharacterMaterials[(int)character, outfitIndex] = materialAsset;
		}

        private void LoadCharactersAssetsForEditor()
        {
            for (int i = 0; i < 26; ++i)
            {
                LoadCharacterAssetsForEditor((Characters)i);
            }
        }

		private void LoadCharacterAssetsForEditor(Characters characterToLoad)
		{
		}

		private void UnloadCharactersAssets()
		{
			for (int i = 0; i < 26; ++i)
			{
				UnloadCharacterAssetsFor((Characters)i);
			}
		}

        private void UnloadCharacterAssetsFor(Characters characterToUnload)
        {
            // Only references are dropped; nothing here releases the bundle or the assets
            // themselves.
            RemoveCharacterFBX(characterToUnload);

            for (int outfitIndex = 0; outfitIndex < CharacterConstructor.MAX_OUTFITS; ++outfitIndex)
            {
                RemoveCharacterMaterial(characterToUnload, outfitIndex);
            }
        }

        private void RemoveCharacterFBX(Characters character)
        {
            loadedCharacterFbxAssets[(int)character] = null;
        }

        private void RemoveCharacterMaterial(Characters character, int outfitIndex)
        {
            loadedCharacterMaterials[(int)character, outfitIndex] = null;
        }

		public Material GetCharacterMaterial(Characters character, int outfitIndex)
		{
			// An empty slot means the outfit was never loaded or has since been unloaded.
			if(loadedCharacterMaterials[(int)character, outfitIndex] == null)
				throw new NoOutfitException(character, outfitIndex);

			return loadedCharacterMaterials[(int)character, outfitIndex];
		}

        public GameObject GetCharacterFbx(Characters character)
        {
            // The model follows the same rule: an empty slot throws NoModelException instead of
            // returning null.
            if(loadedCharacterFbxAssets[(int)character] == null)
                throw new NoModelException(character);

            return loadedCharacterFbxAssets[(int)character];
        }
    }
}
