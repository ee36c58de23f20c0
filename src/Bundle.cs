/*
 * Tracks one bundle file: its path, a name taken from the file name, the loaded AssetBundle, and
 * an unloaded/loading/loaded state that Assets moves through.
 */
using System.IO;

namespace Reptile
{
    public class Bundle
    {
        private enum State
        {
            UNLOADED, LOADING, LOADED
        };

        public bool IsLoading => currentState == State.LOADING;
        public bool IsLoaded => currentState == State.LOADED;
        public string Name => name;
        public string FilePath => filePath;
        public UnityEngine.AssetBundle AssetBundle => assetBundle;

        string filePath = string.Empty;
        string name = string.Empty;

        private UnityEngine.AssetBundle assetBundle;
        private State currentState;

        public Bundle(string assetBundleFilePath)
        {
            filePath = assetBundleFilePath;
            // For example, a file player.bundle gives the name player, which is the lookup key in
            // Assets.
            name = Path.GetFileNameWithoutExtension(assetBundleFilePath);

            currentState = State.UNLOADED;
        }

        public void InitializeLoad()
        {
            currentState = State.LOADING;
        }

        public void ResetLoadState()
        {
            currentState = State.UNLOADED;
        }

        public void SetAssetBundle(UnityEngine.AssetBundle assetBundle)
        {
            this.assetBundle = assetBundle;
            currentState = State.LOADED;
        }
        
        public void Unload()
        {
            currentState = State.UNLOADED;
            // Unload(true) also destroys objects loaded from the bundle; this throws
            // NullReferenceException if no AssetBundle was set.
            assetBundle.Unload(true);
            assetBundle = null;
        }
    }
}
