/*
 * Wires the game's scenes and bundles into the engine at start-up. Register first fills the scene
 * library and builds one shared Data set, then registers a builder for each scene path and stage
 * name. The boot and core builders both capture that same Data, so every asset they hand out is a
 * single shared instance. When the bootstrap scene is built, it gets a bundle library and a
 * per-scene load list derived from the same scene and stage tables. Those tables must therefore
 * stay in step with the registrations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Reptile;
using Steamworks;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Registers with the engine what each scene holds and what each asset bundle holds, and builds
    /// the boot scene: a Bootstrap with its Steam and GOG objects, scene loader and data assets.
    /// </summary>
    public static class Content
    {
        public const string BootstrapScene = "Assets/Scenes/bootstrap.unity";
        public const string IntroScene = "Assets/Scenes/intro.unity";
        public const string CoreSceneName = "Assets/Scenes/core.unity";
        public const string MainMenuScene = "Assets/Scenes/mainMenu.unity";
        public const string CreditsScene = "Assets/Scenes/credits.unity";

        /// <summary>Where a new game starts.</summary>
        public const Stage StartStage = Stage.Prelude;

        /// <summary>The stages the game travels between; each is a scene named after its Stage member.</summary>
        public static readonly Stage[] Stages = { Stage.Prelude, Stage.hideout, Stage.downhill, Stage.square, Stage.tower, Stage.Mall, Stage.pyramid, Stage.osaka };

        /// <summary>The bundles each stage loads before its scene.</summary>
        private static readonly string[] StageBundles = { CharacterLoader.CHARACTER_BUNDLE_NAME, GraffitiLoader.GRAFFITI_ART_BUNDLE_NAME, GamePrefabLoader.GAME_PREFABS_ASSETBUNDLE_NAME };

        public const string CoreAssetsBundle = "coreassets";

        public static void Register()
        {
            // The paths go into the library before Data.Create, which stores this same object for
            // the core scene.
            SceneLibrary sceneLibrary = CoreScene.Named<SceneLibrary>("SceneLibrary");
            sceneLibrary.bootstrapScenePath = BootstrapScene;
            sceneLibrary.introScenePath = IntroScene;
            sceneLibrary.coreScenePath = CoreSceneName;
            sceneLibrary.mainMenuScenePath = MainMenuScene;
            sceneLibrary.creditsScenePath = CreditsScene;
            CoreScene.Data data = CoreScene.Data.Create(sceneLibrary);
            // Fonts are made here, before any scene builder runs, so every scene's UI finds them
            // already set.
            Ui.Fonts = Ui.MakeFonts(CoreScene.Languages);

            // The builders run only when the engine loads each scene, so the lambdas carry the
            // shared Data forward.
            Engine.RegisterScene(BootstrapScene, () => BuildBootstrap(data));
            Engine.RegisterScene(IntroScene, Scenes.BuildIntro);
            Engine.RegisterScene(CoreSceneName, () => CoreScene.Build(data));
            Engine.RegisterScene(MainMenuScene, Scenes.BuildMainMenu);
            Engine.RegisterScene(CreditsScene, Scenes.BuildCredits);
            foreach (Stage stage in Stages)
            {
                // Each closure captures its own copy of the stage, and the stage's enum name is
                // the scene key. For example, Stage.Mall registers as "Mall".
                Stage built = stage;
                Engine.RegisterScene(stage.ToString(), () => StageScenes.Build(built));
            }

            // The mixer in Data is offered through the core bundle under the name the Mixer method
            // gives it.
            AssetBundle.Register(CoreAssetsBundle, "mastermixer", data.Mixer);
            Gameplay.RegisterBundles(data);
        }

        private static void BuildBootstrap(CoreScene.Data data)
        {
            GameObject steam = new GameObject("SteamManager");
            steam.AddComponent<SteamManager>();
            GameObject gog = new GameObject("GogGalaxyManager");
            gog.AddComponent<GogGalaxyManager>();
            // This object is only given its SceneLoader component inside the Serialized.Set call
            // below.
            GameObject loader = new GameObject("SceneLoader");

            GameVersion version = CoreScene.Named<GameVersion>("GameVersion");
            version.major = 1;
            version.minor = 0;
            version.repositoryRevision = 0;

            GameObject go = new GameObject("Bootstrap");
            Bootstrap bootstrap = go.AddComponent<Bootstrap>();
            // The Steam and GOG managers are passed as GameObjects, while the loader is passed as
            // its SceneLoader component.
            Serialized.Set(bootstrap,
                "steamManagerGameObject", steam,
                "gogGalaxyManagerGameObject", gog,
                "sceneLoader", loader.AddComponent<SceneLoader>(),
                "sceneLibrary", data.SceneLibrary,
                "assetBundleLibrary", BundleLibrary(),
                "assetsToLoadDataLibrary", AssetsToLoad(data),
                "gameVersion", version);
        }

        /// <summary>One bundle collection per scene, named after it.</summary>
        private static AssetBundleLibrary BundleLibrary()
        {
            // Only the core scene's collection names a bundle. The bootstrap, intro, menu and
            // credits scenes get empty collections.
            List<AssetBundleCollection> collections = new List<AssetBundleCollection>
            {
                Collection(BootstrapScene),
                Collection(IntroScene),
                Collection(CoreSceneName, CoreAssetsBundle),
                Collection(MainMenuScene),
                Collection(CreditsScene),
            };
            foreach (Stage stage in Stages)
            {
                // Each stage's collection lists the character, graffiti and prefab bundles, in the
                // order set by StageBundles.
                collections.Add(Collection(stage.ToString(), StageBundles));
            }
            AssetBundleLibrary library = CoreScene.Named<AssetBundleLibrary>("AssetBundleLibrary");
            library.collections = collections.ToArray();
            // Demo collections are left empty, so the full-game set is the only one filled.
            return Serialized.Set(library, "demoCollections", new AssetBundleCollection[0], "fullGameCollections", library.collections);
        }

        private static AssetBundleCollection Collection(string scene, params string[] bundles)
        {
            // The name drops the folder and extension; "Assets/Scenes/core.unity" becomes "core".
            // Stage names have neither, so they pass through unchanged.
            AssetBundleCollection collection = CoreScene.Named<AssetBundleCollection>(Path.GetFileNameWithoutExtension(scene));
            collection.assetBundleCollectionName = collection.name;
            collection.assetBundleNames = bundles;
            return collection;
        }

        /// <summary>What each scene's loaders load: stages load characters, graffiti, the gameplay prefabs and every sound collection.</summary>
        private static AssetsToLoadDataLibrary AssetsToLoad(CoreScene.Data data)
        {
            // Bootstrap and core get no entry. The MenuSfx lookups cannot fail, because
            // Data.Create fills every id except NONE and MAXID_RESERVED.
            List<AssetsToLoadData> list = new List<AssetsToLoadData>
            {
                ToLoad(IntroScene, false, new[] { data.SfxCollections[SfxCollectionID.MenuSfx] }),
                ToLoad(MainMenuScene, false, new[] { data.SfxCollections[SfxCollectionID.MenuSfx] }),
                ToLoad(CreditsScene, false, new SfxCollection[0]),
            };
            // Every stage shares this one array of all sound collections.
            SfxCollection[] all = new List<SfxCollection>(data.SfxCollections.Values).ToArray();
            foreach (Stage stage in Stages)
            {
                list.Add(ToLoad(stage.ToString(), true, all));
            }
            AssetsToLoadDataLibrary library = CoreScene.Named<AssetsToLoadDataLibrary>("AssetsToLoadDataLibrary");
            library.assetsLoadingForSceneLibrary = list.ToArray();
            return library;
        }

        private static AssetsToLoadData ToLoad(string scene, bool stage, SfxCollection[] sfx)
        {
            AssetsToLoadData toLoad = CoreScene.Named<AssetsToLoadData>(Path.GetFileNameWithoutExtension(scene));
            toLoad.forSceneWithName = toLoad.name;
            toLoad.sfxCollectionsToLoad = sfx;
            // A single flag turns on characters, graffiti and gameplay prefabs together, so menus
            // load none of them and stages load all three.
            toLoad.loadCharacters = stage;
            toLoad.loadGraffiti = stage;
            toLoad.loadGameplayPrefabs = stage;
            return toLoad;
        }
    }
}
