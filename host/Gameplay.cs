using System;
using System.Collections.Generic;
using Reptile;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// What the stage bundles hold: the gameplay prefabs (in_game_assets), the character models
    /// (characters) and the graffiti art list (graffiti).
    /// </summary>
    public static class Gameplay
    {
        /// <summary>The bones a character model's rig has, under its "root" bone.</summary>
        private static readonly string[] Bones = { "head", "hair", "jetpack", "footr", "footl", "leg2r", "leg2l", "handr", "handl", "extraRing", "chain1",
            "skateboard", "bmxFrame", "bmxHandlebars", "bmxWheelF", "bmxWheelR", "bmxGear", "bmxPedalL", "bmxPedalR" };

        public static void RegisterBundles(CoreScene.Data data)
        {
            string prefabs = GamePrefabLoader.GAME_PREFABS_ASSETBUNDLE_NAME;
            AssetBundle.Register(prefabs, "worldhandler", WorldHandlerPrefab());
            AssetBundle.Register(prefabs, "wantedmanager", Engine.CreatePrefab(() => Filled<WantedManager>("WantedManager").gameObject));
            AssetBundle.Register(prefabs, "gameplayui", GameplayUIPrefab());
            AssetBundle.Register(prefabs, "mapcontroller", MapControllerPrefab());

            foreach (Characters character in Enum.GetValues(typeof(Characters)))
            {
                if ((int)character >= 0)
                {
                    AssetBundle.Register(CharacterLoader.CHARACTER_BUNDLE_NAME, character.ToString(), CharacterModel(character.ToString()));
                }
            }

            GraffitiArtInfo graffiti = CoreScene.Named<GraffitiArtInfo>("graffitiartinfo");
            graffiti.graffitiArt = new List<GraffitiArt>();
            AssetBundle.Register(GraffitiLoader.GRAFFITI_ART_BUNDLE_NAME, "graffitiartinfo", graffiti);
        }

        private static T Filled<T>(string name) where T : Component
        {
            return Serialized.Fill(new GameObject(name).AddComponent<T>());
        }

        /// <summary>The world handler with its sequence handler, and the player and camera prefabs it spawns.</summary>
        private static GameObject WorldHandlerPrefab()
        {
            return Engine.CreatePrefab(() =>
            {
                GameObject go = new GameObject("WorldHandler");
                go.AddComponent<SequenceHandler>();
                WorldHandler worldHandler = go.AddComponent<WorldHandler>();
                // The player builds its parts itself when it wakes.
                worldHandler.playerPrefab = Engine.CreatePrefab(() =>
                {
                    Player player = Serialized.FillData(new GameObject("Player").AddComponent<Player>());
                    Blanks(player.moveStylePropsPrefabs);
                    Phone(player.transform);
                    return player.gameObject;
                });
                worldHandler.cameraPrefab = Engine.CreatePrefab(() =>
                {
                    GameObject camera = new GameObject("GameplayCamera");
                    camera.AddComponent<Camera>();
                    camera.AddComponent<AudioListener>();
                    Serialized.FillData(camera.AddComponent<GameplayCamera>());
                    return camera;
                });
                worldHandler.environmentalAudioSourcePrefab = Engine.CreatePrefab(() =>
                {
                    GameObject source = new GameObject("EnvironmentalAudioSource");
                    source.AddComponent<AudioSource>();
                    return source;
                });
                Serialized.FillData(worldHandler);
                Serialized.Fill(go.GetComponent<SequenceHandler>());
                return go;
            });
        }

        /// <summary>
        /// The taxi menu: one hidden stage button (Init copies it per stage, Activate shows them)
        /// and the cancel button. It wakes shown; its Init hides it.
        /// </summary>
        private static void Taxi(Transform parent)
        {
            TaxiUI taxi = Ui.Add<TaxiUI>("Taxi", parent);
            GameObject stages = Ui.Node("Stages", taxi.transform);
            GameObject first = Ui.Control(typeof(MenuTimelineButton), "StageButton", stages.transform, 0, "???").gameObject;
            first.SetActive(false);
            Serialized.Set(taxi, "firstButton", first, "cancelButton", Ui.Control(typeof(MenuTimelineButton), "CancelButton", taxi.transform, 8, "MENU_BACK"),
                "normalGameFontType", Ui.Fonts, "selectedGameFontType", Ui.Fonts);
            Serialized.Fill(taxi);
        }

        /// <summary>The minimap: its camera, anchor and a pin prefab for each kind of pin.</summary>
        private static GameObject MapControllerPrefab()
        {
            return Engine.CreatePrefab(() =>
            {
                Mapcontroller map = new GameObject("MapController").AddComponent<Mapcontroller>();
                foreach (string pin in new[] { "m_GraffitiPinPrefab", "m_StoryObjectivePin", "m_TaxiPin", "m_ToiletPin", "m_CypherPin" })
                {
                    Serialized.Set(map, pin, Engine.CreatePrefab(() =>
                    {
                        GameObject go = new GameObject(pin);
                        go.AddComponent<LineRenderer>();
                        Serialized.FillData(go.AddComponent<MapPin>());
                        return go;
                    }));
                }
                return Serialized.Fill(map).gameObject;
            });
        }

        /// <summary>
        /// The player's phone: its screen (with the overlay it looks up), the call app, and the home
        /// screen listing the photos app; each app named after its class as the phone finds them.
        /// </summary>
        private static void Phone(Transform player)
        {
            GameObject root = Ui.Canvas("PhoneCanvas");
            root.transform.SetParent(player, false);
            Reptile.Phone.Phone phone = Ui.Add<Reptile.Phone.Phone>("Phone", root.transform);
            RectTransform screen = Ui.Node("Screen", phone.transform).GetComponent<RectTransform>();
            Ui.Add<Image>("ScreenOverlay", screen);
            Serialized.Set(phone, "m_Screen", screen);
            Serialized.Fill(Ui.Add<Reptile.Phone.AppCall>(nameof(Reptile.Phone.AppCall), screen));
            Serialized.Fill(Ui.Add<Reptile.Phone.AppPhotos>(nameof(Reptile.Phone.AppPhotos), screen));
            Reptile.Phone.AppMusicPlayer music = Ui.Add<Reptile.Phone.AppMusicPlayer>(nameof(Reptile.Phone.AppMusicPlayer), screen);
            Reptile.Phone.MusicPlayerTrackList tracks = Ui.Add<Reptile.Phone.MusicPlayerTrackList>("TrackList", music.transform);
            Reptile.Phone.MusicPlayerTrackButton track = Serialized.Fill(Ui.Add<Reptile.Phone.MusicPlayerTrackButton>("TrackButton", tracks.transform));
            track.gameObject.SetActive(false);
            Serialized.Fill(Serialized.Set(tracks, "m_AppButtonPrefab", track, "m_MusicApp", music));
            Serialized.Fill(Serialized.Set(music, "m_TrackList", tracks));
            Reptile.Phone.AppHomeScreen home = Ui.Add<Reptile.Phone.AppHomeScreen>(nameof(Reptile.Phone.AppHomeScreen), screen);
            HomeScreenApp photos = Serialized.Set(CoreScene.Named<HomeScreenApp>("PhotosApp"), "m_AppName", nameof(Reptile.Phone.AppPhotos), "m_DisplayName", "Photos");
            Serialized.Set(home, "m_Apps", new[] { photos }, "m_AppIcons", new[] { Ui.Add<Image>("PhotosIcon", home.transform) });
            Serialized.Fill(home);
            Serialized.Fill(phone);
        }

        /// <summary>Every prefab the holder's fields name: a blank model.</summary>
        private static void Blanks(object holder)
        {
            foreach (System.Reflection.FieldInfo field in holder.GetType().GetFields())
            {
                if (field.FieldType == typeof(GameObject))
                {
                    string name = field.Name;
                    field.SetValue(holder, Engine.CreatePrefab(() =>
                    {
                        GameObject prop = new GameObject(name);
                        prop.AddComponent<MeshRenderer>().sharedMaterial = Art.Blank<Material>(name);
                        // The gear's equip effect.
                        prop.AddComponent<ParticleSystem>();
                        return prop;
                    }));
                }
            }
        }

        /// <summary>A model with the rig the character visual looks up and a skinned mesh.</summary>
        private static GameObject CharacterModel(string name)
        {
            return Engine.CreatePrefab(() =>
            {
                GameObject model = new GameObject(name);
                model.AddComponent<Animator>();
                Transform root = new GameObject("root").transform;
                root.SetParent(model.transform, false);
                foreach (string bone in Bones)
                {
                    new GameObject(bone).transform.SetParent(bone == "hair" ? root.Find("head") : root, false);
                }
                new GameObject("handlIK").transform.SetParent(model.transform, false);
                new GameObject("handrIK").transform.SetParent(model.transform, false);
                GameObject mesh = new GameObject("mesh");
                mesh.transform.SetParent(model.transform, false);
                SkinnedMeshRenderer renderer = mesh.AddComponent<SkinnedMeshRenderer>();
                renderer.sharedMesh = Art.Blank<Mesh>(name + "Mesh");
                renderer.sharedMaterial = Art.Blank<Material>(name + "Mat0");
                return model;
            });
        }

        /// <summary>The stage's UI: every menu and HUD part the UIManager looks up in it.</summary>
        private static GameObject GameplayUIPrefab()
        {
            return Engine.CreatePrefab(() =>
            {
                GameObject root = Ui.Canvas("GameplayUI");
                Ui.Filled<GameplayUI>("HUD", root.transform);
                Ui.Filled<EffectsUI>("Effects", root.transform);
                Ui.Filled<DialogueUI>("Dialogue", root.transform);
                // The menus a stage opens on demand start hidden; their Init sets them up while hidden.
                Taxi(root.transform);
                Ui.Filled<CharacterSelectUI>("CharacterSelect", root.transform).gameObject.SetActive(false);
                Ui.Filled<StyleSwitchMenu>("StyleSwitch", root.transform).gameObject.SetActive(false);
                Ui.Filled<OutfitSwitchMenu>("OutfitSwitch", root.transform).gameObject.SetActive(false);
                Ui.Filled<DanceAbilityUI>("DanceAbility", root.transform).gameObject.SetActive(false);

                GameNotificationUI notification = Ui.Add<GameNotificationUI>("Notification", root.transform);
                notification.messageText = Ui.Label("Message", notification.transform, null);
                Ui.Menu(notification, null, Menu.NONE);
                Serialized.Fill(notification);
                notification.gameObject.SetActive(false);

                PauseMenu pause = Ui.Add<PauseMenu>("PauseMenu", root.transform);
                TextMeshProMenuButton resume = Ui.MenuButton("ResumeButton", pause.transform, 0, "PAUSE_RESUME", pause, nameof(PauseMenu.ResumeCurrentGame));
                TextMeshProMenuButton options = Ui.MenuButton("OptionsButton", pause.transform, 1, "PAUSE_OPTIONS", pause, nameof(PauseMenu.ShowOptionsMenu));
                Ui.MenuButton("QuitButton", pause.transform, 2, "PAUSE_QUIT", pause, nameof(PauseMenu.QuitCurrentGame));
                Serialized.Set(pause, "optionsMenuButton", options.gameObject);
                Ui.Menu(pause, resume.gameObject, Menu.NONE);
                Serialized.Fill(pause);

                DieMenu die = Ui.Add<DieMenu>("DieMenu", root.transform);
                die.resumeBtn = Ui.MenuButton("RestartButton", die.transform, 0, "DIE_RESTART");
                die.quitBtn = Ui.MenuButton("QuitButton", die.transform, 1, "DIE_QUIT");
                Ui.Menu(die, die.resumeBtn.gameObject, Menu.NONE);
                Serialized.Fill(die);
                die.gameObject.SetActive(false);
                return root;
            });
        }
    }

    /// <summary>A stage scene: what StageManager and WorldHandler look up there, the spawn point first.</summary>
    public static class StageScenes
    {
        public static void Build(Stage stage)
        {
            GameObject spawn = new GameObject("PlayerSpawner");
            PlayerSpawner spawner = spawn.AddComponent<PlayerSpawner>();
            spawner.isDefaultSpawnPoint = true;
            spawner.isRespawner = true;
            Serialized.Fill(spawner);
            GameObject floor = new GameObject(stage + "Floor");
            floor.AddComponent<BoxCollider>();
            // The scene's lighting names its sun, which carries the ambient manager.
            GameObject sunLight = new GameObject("Sun");
            RenderSettings.sun = sunLight.AddComponent<Light>();
            Serialized.FillData(sunLight.AddComponent<AmbientManager>());
            // The gameplay camera follows the sun flare's camera.
            GameObject sun = new GameObject("SunFlare");
            sun.AddComponent<SunFlareGPU>();
            GameObject sunCamera = new GameObject("SunCamera");
            sunCamera.transform.SetParent(sun.transform, false);
            sunCamera.AddComponent<Camera>();
        }
    }
}
