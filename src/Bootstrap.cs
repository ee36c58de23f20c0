/*
 * Boots the game from the first loaded scene. Awake initializes the Steam manager, destroys the
 * second platform manager object, configures the tween library and creates the asset loader. It
 * then starts a coroutine that loads scenes additively and hands control to the core singleton.
 * For each scene, the asset bundles are awaited before the scene itself is loaded. The core is
 * started only after the core scene has loaded. LaunchGameIntoStage follows a shorter path that
 * skips the intro scene and jumps straight to a stage.
 */
using System.Collections;
using System.IO;
using DG.Tweening;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Reptile
{
    /// <summary>
    /// Responsible for starting and booting up the game.
    /// </summary>
    public class Bootstrap : MonoBehaviour
    {
        [SerializeField] private GameObject         steamManagerGameObject;
        [SerializeField] private GameObject         gogGalaxyManagerGameObject;
        [SerializeField] private SceneLoader        sceneLoader;
        [SerializeField] private SceneLibrary       sceneLibrary;
        [SerializeField] private AssetBundleLibrary assetBundleLibrary;
        [SerializeField] private AssetsToLoadDataLibrary assetsToLoadDataLibrary;

        [Header("Values")]
        [SerializeField] private GameVersion gameVersion;
        
        private Assets assets;

        public void LaunchGameIntoStage(Stage stage)
        {
            StartCoroutine(SetupGameToStage(stage));
        }

        public void LaunchGame()
        {
            StartCoroutine(SetupGame());
        }
        
        /// <summary>
        /// Order matters here: the assets component must exist before LaunchGame, because the
        /// coroutine's first step calls into it.
        /// </summary>
        private void Awake()
        {
            InitializeSteam();
            InitializeGogGalaxy();
            InitializeDoTween();
            InitializeAssets();
            LaunchGame();
        }

        private void InitializeSteam()
        {
            steamManagerGameObject.GetComponent<SteamManager>().Initialize();
        }

        private void InitializeGogGalaxy()
        {
            Destroy(gogGalaxyManagerGameObject);
        }

        private void InitializeDoTween()
        {
            // This turns default recycling off, turns safe mode on and uses the default logging.
            // It preallocates room for 200 tweeners and 50 sequences.
            DOTween.Init(false, true, LogBehaviour.Default);
            DOTween.SetTweensCapacity(200, 50);
        }

        private void InitializeAssets()
        {
            assets = gameObject.AddComponent<Assets>();
            assets.Init(assetBundleLibrary, assetsToLoadDataLibrary);
        }

        private IEnumerator SetupGame()
        {
            // Scene names are taken from the library paths by stripping the folder and extension,
            // so a path ending in "Intro.unity" gives "Intro".
            var introSceneName = Path.GetFileNameWithoutExtension(sceneLibrary.introScenePath);
            var coreSceneName  = Path.GetFileNameWithoutExtension(sceneLibrary.coreScenePath);
            
            yield return LoadSceneAssets(introSceneName);
            // The intro scene becomes the active scene, and the core scene loaded after it is
            // additive, so it does not replace the intro.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(introSceneName));
            
            yield return LoadSceneAssets(coreSceneName);
            Core.Instance.StartCore(assets, gameVersion);
            Core.Instance.StartGame();
        }
        
        private IEnumerator SetupGameToStage(Stage stage)
        {
            var coreSceneName = Path.GetFileNameWithoutExtension(sceneLibrary.coreScenePath);
            
            yield return LoadSceneAssets(coreSceneName);
            // Without the intro, the core scene itself is made the active scene before the core
            // starts.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(coreSceneName));
            Core.Instance.StartCore(assets, gameVersion);
            Core.Instance.StartGameToStage(stage);
        }

        private IEnumerator LoadSceneAssets(string sceneName)
        {
            // The bundles finish loading before the scene load begins, so the scene is loaded only
            // once its bundles are in memory.
            yield return assets.LoadAssetBundlesForSceneASync(sceneName);
            
            yield return LoadScene(sceneName);
        }

        private IEnumerator LoadScene(string sceneName)
        {
            var sceneLoadOperation = sceneLoader.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            yield return sceneLoadOperation;
        }
    }
}
