/*
 * Maps a scene name to its AssetsToLoadData by linear search.
 */
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(fileName = "AssetsToLoadDataLibrary", menuName = "Reptile/AssetLoading/AssetLoadingData/Assets load data library", order = 0)]
    public class AssetsToLoadDataLibrary : ScriptableObject
    {
        public AssetsToLoadData[] assetsLoadingForSceneLibrary;

        public AssetsToLoadData GetAssetsToLoadDataForScene(string sceneName)
        {
            for (int i = 0; i < assetsLoadingForSceneLibrary.Length; i++)
            {
                // Skips null entries and returns the first entry whose forSceneWithName equals the
                // name exactly (case-sensitive); later duplicates are never reached, and the
                // method returns null when nothing matches.
                if (assetsLoadingForSceneLibrary[i] != null && assetsLoadingForSceneLibrary[i].forSceneWithName.Equals(sceneName))
                {
                    return assetsLoadingForSceneLibrary[i];
                }
            }

            return null;
        }
    }
}
