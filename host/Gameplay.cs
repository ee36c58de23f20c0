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
        /// <summary>The bones a character model's rig has, under its "root" bone (hair under head, the boost pack's effect bone under jetpack).</summary>
        private static readonly string[] Bones = { "head", "hair", "jetpack", "boost", "footr", "footl", "leg2r", "leg2l", "handr", "handl", "propr", "propl", "extraRing", "chain1",
            "skateboard", "bmxFrame", "bmxHandlebars", "bmxWheelF", "bmxWheelR", "bmxGear", "bmxPedalL", "bmxPedalR" };

        public static void RegisterBundles(CoreScene.Data data)
        {
            string prefabs = GamePrefabLoader.GAME_PREFABS_ASSETBUNDLE_NAME;
            GraffitiArtInfo graffiti = CoreScene.Named<GraffitiArtInfo>("graffitiartinfo");
            graffiti.graffitiArt = GraffitiArtList();
            // The phone's graffiti app lists the pieces the player paints in the graffiti game.
            Reptile.Phone.GraffitiAppEntry[] playersGraffiti = graffiti.graffitiArt.FindAll(art => art.combos != GraffitiArt.Combos.NONE).ConvertAll(art => art.unlockable).ToArray();
            AssetBundle.Register(prefabs, "worldhandler", WorldHandlerPrefab(playersGraffiti));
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

            AssetBundle.Register(GraffitiLoader.GRAFFITI_ART_BUNDLE_NAME, "graffitiartinfo", graffiti);
        }

        /// <summary>
        /// The graffiti pieces: one for each title the game names (GraffitiArt.Titles, by its
        /// material's name: crew, size and number), with a blank image and its graffiti entry. The
        /// players' pieces of size M and up take their size's stroke orders in turn by their number;
        /// the first of each size is unlocked from the start.
        /// </summary>
        private static List<GraffitiArt> GraffitiArtList()
        {
            List<GraffitiArt> pieces = new List<GraffitiArt>();
            foreach (System.Reflection.FieldInfo field in typeof(GraffitiArt.Titles).GetFields())
            {
                System.Text.RegularExpressions.Match name = System.Text.RegularExpressions.Regex.Match(field.Name, @"^(\w+)Graf_(S|M|L|XL)(\d*)$");
                GraffitiSize size = Enum.Parse<GraffitiSize>(name.Groups[2].Value);
                int number = name.Groups[1].Value == "players" && size != GraffitiSize.S ? int.Parse(name.Groups[3].Value) : -1;
                Reptile.Phone.GraffitiAppEntry entry = CoreScene.Named<Reptile.Phone.GraffitiAppEntry>(field.Name);
                entry.Uid = field.Name;
                entry.IsDefault = number == 0;
                entry.Title = (string)field.GetRawConstantValue();
                entry.Artist = string.Empty;
                entry.Size = size;
                entry.GraffitiTexture = Art.Blank<Texture2D>(field.Name);
                entry.Combos = number < 0 ? GraffitiArt.Combos.NONE
                    : Array.FindAll(Enum.GetValues<GraffitiArt.Combos>(), c => ((int)c).ToString().Length == (int)size + 3)[number];
                pieces.Add(new GraffitiArt { graffitiMaterial = Art.Blank<Material>(field.Name), title = entry.Title, artistName = entry.Artist, graffitiSize = size,
                    unlockable = entry, combos = entry.Combos });
            }
            return pieces;
        }

        private static T Filled<T>(string name) where T : Component
        {
            return Serialized.Fill(new GameObject(name).AddComponent<T>());
        }

        /// <summary>The world handler with its sequence handler, and the player and camera prefabs it spawns.</summary>
        private static GameObject WorldHandlerPrefab(Reptile.Phone.GraffitiAppEntry[] playersGraffiti)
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
                    // The body the engine sends the player's trigger contacts through; the motor moves it.
                    player.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                    // The player's body as gates, enemies and bullets find it: a capsule on the player collider layer.
                    GameObject body = new GameObject("PlayerCollider");
                    body.layer = (int)Layers.PLAYERCOL;
                    body.transform.SetParent(player.transform, false);
                    CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
                    capsule.radius = 0.35f;
                    capsule.height = 1.8f;
                    capsule.center = new Vector3(0f, 0.9f, 0f);
                    Blanks(player.moveStylePropsPrefabs);
                    Blanks(player.visualEffectsPrefabs);
                    // The boost pack's effect plays its idle clip at the boost's speed.
                    player.visualEffectsPrefabs.boostpackEffect.AddComponent<Animation>().AddClip(new AnimationClip(), "boostIdle");
                    PhonePrefab.Build(player.transform, playersGraffiti);
                    GraffitiGamePrefab.Build(player);
                    return player.gameObject;
                });
                worldHandler.cameraPrefab = Engine.CreatePrefab(() =>
                {
                    GameObject camera = new GameObject("GameplayCamera");
                    camera.AddComponent<Camera>();
                    camera.AddComponent<AudioListener>();
                    GameplayCamera gameplayCamera = Serialized.FillData(camera.AddComponent<GameplayCamera>());
                    // The drag arm the prefab sets: distances behind the player and the height band around it.
                    Serialized.Set(gameplayCamera, "dragDistanceDefault", 4f, "dragDistanceMax", 5.5f, "maxBelowPlayer", 1f, "maxAbovePlayer", 3f);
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

        /// <summary>The dance wheel: six dance buttons in equal arcs clockwise from the top, dance i in arc i.</summary>
        private static void DanceWheel(Transform parent)
        {
            DanceAbilityUI wheel = Ui.Add<DanceAbilityUI>("DanceAbility", parent);
            DanceAbilityUIButton[] icons = Serialized.Get<DanceAbilityUIButton[]>(wheel, "optionIcons");
            for (int i = 0; i < icons.Length; i++)
            {
                GameObject icon = Ui.Node("Dance" + i, wheel.transform);
                icon.AddComponent<Image>();
                icons[i] = Serialized.Set(icon.AddComponent<DanceAbilityUIButton>(), "circleArcMin", ((i - 0.5f) / icons.Length + 1f) % 1f,
                    "circleArcMax", (i + 0.5f) / icons.Length, "danceSaveId", i, "danceNameLocalizationKey", ((Dances)i).ToString());
            }
            Serialized.Fill(wheel);
            wheel.gameObject.SetActive(false);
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
                // The map camera starts off (the pause menu and the phone's home screen turn it on while they show the map), so the map's first update waits for the pins.
                Serialized.Fill(map).Camera.enabled = false;
                return map.gameObject;
            });
        }

        /// <summary>Every prefab the holder's fields name: a blank model with its particles.</summary>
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
                    new GameObject(bone).transform.SetParent(bone == "hair" ? root.Find("head") : bone == "boost" ? root.Find("jetpack") : root, false);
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
                GameplayUI hud = Ui.Filled<GameplayUI>("HUD", root.transform);
                // The context label's talk icon: three blobs that swell in turn.
                TalkIcon talk = hud.contextTalkIcon.gameObject.AddComponent<TalkIcon>();
                Serialized.Set(talk, "m_Blobs", Array.ConvertAll(new[] { "Blob0", "Blob1", "Blob2" }, blob => Ui.Add<Image>(blob, talk.transform).rectTransform));
                EffectsUI effects = Ui.Add<EffectsUI>("Effects", root.transform);
                // The letterbox bars: images whose height and colour the effects tween.
                Serialized.Set(effects, "topBar", Ui.Add<Image>("TopBar", effects.transform).rectTransform, "bottomBar", Ui.Add<Image>("BottomBar", effects.transform).rectTransform);
                Serialized.Fill(effects);
                Ui.Filled<DialogueUI>("Dialogue", root.transform);
                // The menus a stage opens on demand start hidden; their Init sets them up while hidden.
                Taxi(root.transform);
                Wardrobe.Build(root.transform);
                DanceWheel(root.transform);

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
                // The die menu hides itself as its buttons' clicks come, so they press at once, with no delayed press effect.
                ((TextMeshProMenuButton)die.resumeBtn).useDelayedButtonClick = ((TextMeshProMenuButton)die.quitBtn).useDelayedButtonClick = false;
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
            // The floor: a wide box on the ground layer (0), its top at y = 0.
            BoxCollider floor = new GameObject(stage + "Floor").AddComponent<BoxCollider>();
            floor.size = new Vector3(1000f, 1f, 1000f);
            floor.center = new Vector3(0f, -0.5f, 0f);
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
