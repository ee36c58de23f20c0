using System;
using UnityEngine;

namespace Reptile
{
    /// <summary>
    /// This contains several AssetBundleCollections and represents all available asset bundle collections which can be used for scenes.
    /// These asset bundle collections are containing several assetbundle names for scenes, so
    /// that it is known which asset bundles need to be loaded to use a certain scene.
    /// </summary>
    [CreateAssetMenu(fileName = "AssetBundleLibrary", menuName = "Reptile/AssetLoading/AssetBundles/Asset Bundle Library", order = 0)]
    public class AssetBundleLibrary : ScriptableObject
    {
        /// <summary>
        /// Only this array is searched by GetCollectionByName; demoCollections and
        /// fullGameCollections are never read here.
        /// </summary>
        public AssetBundleCollection[] collections;
        [SerializeField] private AssetBundleCollection[] demoCollections;
        [SerializeField] private AssetBundleCollection[] fullGameCollections;

        /// <summary>
        /// Returns the first collection whose name matches. It never returns null: a missing name
        /// throws. A null entry in collections stops the search with an exception.
        /// </summary>
        public AssetBundleCollection GetCollectionByName(string collectionName)
        {
            for(int i = 0; i < this.collections.Length; i++)
            {
                if (this.collections[i].assetBundleCollectionName.Equals(collectionName))
                {
                    return this.collections[i];
                }   
            }

            throw new Exception("AssetBundleLibrary.GetCollectionByName(): Could not find assetbundle collection with name: " + collectionName + ", add it to the asset bundle library asset");
        }
    }
}
