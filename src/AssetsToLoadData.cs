/*
 * Holds per-scene switches read by the scene asset loaders, matched to a scene by the exact name
 * in forSceneWithName.
 */
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(fileName = "AssetsToLoadData", menuName = "Reptile/AssetLoading/AssetLoadingData/Assets load data", order = 1)]
    public class AssetsToLoadData : ScriptableObject
    {
        public SfxCollection[] sfxCollectionsToLoad;
        public bool loadCharacters;
        public bool loadGraffiti;
        public bool loadGameplayPrefabs;

        public string forSceneWithName = string.Empty;
    }
}
