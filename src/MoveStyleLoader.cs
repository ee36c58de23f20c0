/*
 * Loads move-style skin textures from the "characters" bundle into a table of 5 rows by
 * MAX_MOVESTYLE_SKINS columns, keyed by move style value and skin index. The texture for skin n of
 * a move style is named after the MoveStyle value plus "Tex" plus n. Loading and unloading follow
 * the loadCharacters flag, except the editor pass, which always loads synchronously.
 * CharacterConstructor reads textures through GetSkinTexture and uses the static
 * GetMoveStyleMaterials to find the prop materials that receive them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    public class MoveStyleLoader : ASceneAssetLoader
    {
        public const string MOVESTYLE_BUNDLE_NAME = "characters";
        public const string MOVESTYLE_AFFIX = "Tex";

        /// <summary>
        /// Rows are MoveStyle values cast to int; columns are skin indices.
        /// </summary>
        private Texture[,] loadedMoveStyleTextures;

        public MoveStyleLoader(Assets assets) : base(assets)
        {
            loadedMoveStyleTextures = new Texture[5, CharacterConstructor.MAX_MOVESTYLE_SKINS];
        }

        public Texture GetSkinTexture(MoveStyle moveStyle, int skinIndex)
        {
            // Returns null for a slot that did not load; an index outside 0 to 4, or outside the
            // skin range, throws IndexOutOfRangeException.
            return loadedMoveStyleTextures[(int)moveStyle, skinIndex];
        }

        /// <summary>
        /// Static because it only reads the player's current character visual; each handled move
        /// style maps to the renderer of one prop.
        /// </summary>
        public static Material[] GetMoveStyleMaterials(Player player, MoveStyle moveStyle)
        {
            Material[] returnMaterials = null;
            PlayerMoveStyleProps props = player.characterVisual.moveStyleProps;
            switch (moveStyle)
            {
                // Any move style not named below yields null.
                default: break;
                case MoveStyle.SKATEBOARD: returnMaterials = props.skateboard.GetComponent<Renderer>().sharedMaterials; break;
                // For BMX, the front wheel's renderer supplies the materials.
                case MoveStyle.BMX: returnMaterials = props.bmxWheelF.GetComponent<Renderer>().sharedMaterials; break;
                case MoveStyle.INLINE: returnMaterials = props.skateL.GetComponent<Renderer>().sharedMaterials; break;
            }
            return returnMaterials;
        }

        private void LoadMoveStyleAssets()
        {
            for (int moveStyleIndex = 0; moveStyleIndex < 5; ++moveStyleIndex)
            {
                for (int skinIndex = 0; skinIndex < CharacterConstructor.MAX_MOVESTYLE_SKINS; ++skinIndex)
                {
                    // For skin 3 the name is the move style's name followed by "Tex3".
                    Texture texture = assets.LoadAssetFromBundle<Texture>(MOVESTYLE_BUNDLE_NAME, ((MoveStyle)moveStyleIndex).ToString() + MOVESTYLE_AFFIX + skinIndex.ToString());
                    loadedMoveStyleTextures[moveStyleIndex, skinIndex] = texture;
                }
            }
        }

        private IEnumerator LoadMoveStyleAssetsAsync()
        {
            for(int moveStyleIndex = 0; moveStyleIndex < 5; ++moveStyleIndex)
            {
                for (int skinIndex = 0; skinIndex < CharacterConstructor.MAX_MOVESTYLE_SKINS; skinIndex++)
                {
                    AssetBundleRequest loadRequest = assets.LoadAssetFromBundleASync<Texture>(MOVESTYLE_BUNDLE_NAME, ((MoveStyle)moveStyleIndex).ToString() + MOVESTYLE_AFFIX + skinIndex.ToString());

                    // Waits for this texture before requesting the next, so requests run one at a
                    // time.
                    yield return loadRequest;
                    loadedMoveStyleTextures[moveStyleIndex, skinIndex] = loadRequest.asset as Texture;
                }
                // Yields one extra frame after each move style's set of skins.
                yield return null;
            }
        }

        private void UnloadMoveStyleAssets()
        {
            for (int moveStyleIndex = 0; moveStyleIndex < 5; ++moveStyleIndex)
            {
                for (int skinIndex = 0; skinIndex < CharacterConstructor.MAX_MOVESTYLE_SKINS; ++skinIndex)
                {
                    loadedMoveStyleTextures[moveStyleIndex, skinIndex] = null;
                }
            }
        }

        public override void LoadAssets(AssetsToLoadData assetsToLoadData)
        {
            if (assetsToLoadData.loadCharacters)
                LoadMoveStyleAssets();
        }

        public override IEnumerator LoadAssetsASync(AssetsToLoadData assetsToLoadData)
        {
            if(assetsToLoadData.loadCharacters)
                yield return LoadMoveStyleAssetsAsync();
        }

        public override void LoadAssetsEditor(AssetsToLoadData assetsToLoadData)
        {
            // Ignores the flags and always loads every texture synchronously.
            LoadMoveStyleAssets();
        }

        public override void UnloadAssets(AssetsToLoadData assetsToLoadData)
        {
            if(assetsToLoadData.loadCharacters)
                UnloadMoveStyleAssets();
        }
    }
}
