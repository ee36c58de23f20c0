using UnityEngine;

namespace Reptile
{
    /// <summary>
    /// This contains the names of assetbundles, which logically belong to scene.
    /// The assetbundle names are used for loading the assetbundle files.
    /// </summary>
    [CreateAssetMenu(fileName = "AssetBundleCollection", menuName = "Reptile/AssetLoading/AssetBundles/Asset Bundle Collection", order = 1)]
    public class AssetBundleCollection : ScriptableObject
    {
        /// <summary>
        /// Must equal the string passed to AssetBundleLibrary.GetCollectionByName exactly; the
        /// match is case-sensitive.
        /// </summary>
        [Tooltip("The name of the assetbundle collection, which is similar to the name of the scene this collection should be associated with")]
        public string assetBundleCollectionName = string.Empty;
        /// <summary>
        /// Defaults to an empty array, so a new asset loads no bundles.
        /// </summary>
        [Tooltip("The assetbundle names for this collection, which are going to be loaded when the scene is loaded.")]
        public string[] assetBundleNames = new string[0];
    }
}
