/*
 * Builds the core scene and the data assets it shares with the bootstrap scene. Data.Create makes
 * the scene, sound, music, localization, platform, mixer and DLC assets once. Build then assigns
 * those assets to a new Core along with audio sources, prefabs, the input manager and
 * achievements. Public fields are set directly and the rest through Serialized.Set. Every asset
 * comes from Named, so each carries a readable name. Sound collections place a silent clip for
 * every clip id at the slot their probing lookup computes.
 */
using System;
using System.Collections.Generic;
using Reptile;
using UnityEngine;
using UnityEngine.Audio;

namespace Host
{
    /// <summary>
    /// The core scene: a Core with the data sheets, audio sources and prefabs its fields hold.
    /// </summary>
    public static class CoreScene
    {
        /// <summary>The languages the platform offers; the localizer keeps those whose file ships.</summary>
        public static readonly SystemLanguage[] Languages = { SystemLanguage.English, SystemLanguage.French, SystemLanguage.German, SystemLanguage.Japanese };

        /// <summary>
        /// This array, Languages and ApplyTexts are parallel: entry i of each describes the same
        /// language, so they must keep the same length and order.
        /// </summary>
        private static readonly string[] LanguageNames = { "English", "Français", "Deutsch", "日本語" };

        /// <summary>The Apply button's text in each language, shown while that language is picked.</summary>
        private static readonly string[] ApplyTexts = { "Apply", "Appliquer", "Anwenden", "適用" };

        /// <summary>Every clip id: each sound collection holds a blank clip for each.</summary>
        private static readonly AudioClipID[] AllClips = AllClipIds();

        public static void Build(Data data)
        {
            // Data must already come from Data.Create, since Build only hands its assets out.
            GameObject go = new GameObject("Core");
            Core core = go.AddComponent<Core>();
            core.sceneLibrary = data.SceneLibrary;
            core.sfxLibrary = data.SfxLibrary;
            core.localizerData = data.LocalizationData;
            core.platformData = data.PlatformData;
            core.chapterMusic = data.ChapterMusic;
            // The ambience asset is made fresh for each build, unlike the shared Data assets.
            core.stageAmbience = Serialized.Set(Named<StageAmbience>("StageAmbience"), "stageAmbiences", StageAmbiences());
            core.musicAudioSource = Source(go, "Music");
            core.musicBlendingAudioSource = Source(go, "MusicBlending");
            core.gameplaySfxAudioSource = Source(go, "GameplaySfx");
            core.uiSfxAudioSource = Source(go, "UISfx");
            core.voicesSfxAudioSource = Source(go, "VoicesSfx");
            // There are two ambient sources, and both are set to loop right after they are made.
            core.ambientAudioSources = new[] { Source(go, "Ambient0"), Source(go, "Ambient1") };
            // A stage's ambience loops for as long as it plays.
            Array.ForEach(core.ambientAudioSources, source => source.loop = true);
            core.errorQueuePrefab = Engine.CreatePrefab(() =>
            {
                GameObject queue = new GameObject("ErrorQueue");
                queue.AddComponent<ErrorQueue>();
                return queue;
            });
            // These fields are not assigned directly, so they are written through Serialized.Set
            // by name.
            Serialized.Set(core,
                "uiRootPrefab", Menus.UIRootPrefab(),
                "baseModulePrefab", BaseModulePrefab(data),
                "rewiredInputManagerPrefab", InputConfiguration.CreateInputManagerPrefab(),
                "musicLibrary", data.MusicLibrary,
                "masterAudioMixer", data.Mixer,
                "gameParameters", data.GameParameters,
                "inputControllerGuidData", ControllerGuids(),
                "achievementLibrary", Achievements(),
                "downloadableContentLibrary", data.DownloadableContentLibrary);
        }

        /// <summary>Each stage's ambience clip (from the ambience collection), indexed by stage.</summary>
        private static AudioClipID[] StageAmbiences()
        {
            // The array is sized to Stage.MAX so that it can be indexed by any stage value. Stages
            // not listed keep the array's default value.
            AudioClipID[] ambiences = new AudioClipID[(int)Stage.MAX];
            ambiences[(int)Stage.Prelude] = AudioClipID.Prelude_Ambience_Outside;
            ambiences[(int)Stage.hideout] = AudioClipID.Waterfall_Ambience;
            ambiences[(int)Stage.downhill] = AudioClipID.Downhilll_Ambience;
            ambiences[(int)Stage.square] = AudioClipID.Wind_Ambience;
            ambiences[(int)Stage.tower] = AudioClipID.Tower_Port_Ambience;
            ambiences[(int)Stage.Mall] = AudioClipID.Mall_Ambience;
            ambiences[(int)Stage.pyramid] = AudioClipID.Pyramid_Ambience;
            ambiences[(int)Stage.osaka] = AudioClipID.Osaka_Ambience;
            return ambiences;
        }

        private static AudioSource Source(GameObject core, string name)
        {
            GameObject go = new GameObject(name);
            // Passing false keeps the child's local transform at identity under Core.
            go.transform.SetParent(core.transform, false);
            return go.AddComponent<AudioSource>();
        }

        private static GameObject BaseModulePrefab(Data data)
        {
            return Engine.CreatePrefab(() =>
            {
                GameObject go = new GameObject("BaseModule");
                // Every base module made from this prefab points at the one character DLC item in
                // Data.
                Serialized.Set(go.AddComponent<BaseModule>(), "characterDownloadableContent", data.CharacterDlc);
                return go;
            });
        }


        private static InputControllerGuidData ControllerGuids()
        {
            InputControllerGuidData guids = Named<InputControllerGuidData>("InputControllerGuidData");
            // These strings are keys: ButtonSprites reads every public field of this type as a
            // controller key, and Platform repeats the xbox360Guid string as its default.
            guids.dualShock4Guid = "cd9718bf-a87a-44bc-8716-60a0def28a9f";
            guids.dualSenseGuid = "5286706d-19b4-4a45-b635-207ce78d8394";
            guids.xbox360Guid = "d74a350e-fe8b-4e9e-bbcd-efff16d34115";
            guids.xboxOneGuid = "19002688-7406-4f4a-8340-8d25335406c8";
            guids.steamControllerGuid = "bc043dba-df07-4135-929c-5b4398d29579";
            guids.switchProControllerGuid = "7bf3154b-9db8-4d52-950f-cd0eed8a5819";
            return guids;
        }

        /// <summary>The best combo a stage's Tricked achievement asks for.</summary>
        public const int StageScore = 500;

        /// <summary>One achievement per type, each with its Steam name, and each stage's Tricked and Bombed achievements.</summary>
        private static AchievementLibrary Achievements()
        {
            List<Achievement> achievements = new List<Achievement>();
            foreach (AchievementType type in Enum.GetValues(typeof(AchievementType)))
            {
                // Negative enum values are skipped. The list index then equals the enum value only
                // while non-negative values start at 0 with no gaps, and the stage lookup below
                // relies on that.
                if ((int)type < 0)
                {
                    continue;
                }
                // The Steam name is built from the type's name; for a type named Foo it is
                // "ACH_FOO".
                Achievement achievement = Named<Achievement>(type.ToString());
                Serialized.Set(achievement, "achievementName", type.ToString(), "steamAPIName", "ACH_" + type.ToString().ToUpperInvariant());
                achievements.Add(achievement);
            }
            // Each stage with achievements, in the order of its Tricked and Bombed pair: its Tricked one is won by a combo past StageScore.
            Stage[] stages = { Stage.downhill, Stage.hideout, Stage.Mall, Stage.osaka, Stage.pyramid, Stage.square, Stage.tower };
            StageAchievements[] stageAchievements = new StageAchievements[stages.Length];
            for (int i = 0; i < stages.Length; i++)
            {
                // Pairs sit two apart from VersumHillTricked. For example, i = 2 (Mall) takes
                // VersumHillTricked + 4 as its score achievement and + 5 as its graffiti one.
                int tricked = (int)AchievementType.VersumHillTricked + 2 * i;
                stageAchievements[i] = Serialized.Set(Named<StageAchievements>(stages[i] + "Achievements"), "stage", stages[i], "stageScore", StageScore,
                    "scoreAchievement", achievements[tricked], "graffitiAchievement", achievements[tricked + 1]);
            }
            return Serialized.Set(Named<AchievementLibrary>("AchievementLibrary"), "achievements", achievements.ToArray(), "stageAchievements", stageAchievements);
        }

        public static T Named<T>(string name) where T : ScriptableObject
        {
            // Every data asset in this file is created through here.
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        /// <summary>The data assets the boot and core scenes share, made once per start.</summary>
        public sealed class Data
        {
            public SceneLibrary SceneLibrary;
            public SfxLibrary SfxLibrary;
            public LocalizationData LocalizationData;
            public PlatformData PlatformData;
            public ChapterMusic ChapterMusic;
            public MusicLibrary MusicLibrary;
            public AudioMixer Mixer;
            public GameParameters GameParameters;
            public DownloadableContentLibrary DownloadableContentLibrary;
            public DownloadableContentItem CharacterDlc;
            /// <summary>
            /// This is filled by Create, keyed by collection id, and read by Content to choose each
            /// scene's sounds.
            /// </summary>
            public Dictionary<SfxCollectionID, SfxCollection> SfxCollections = new Dictionary<SfxCollectionID, SfxCollection>();

            public static Data Create(SceneLibrary sceneLibrary)
            {
                // The scene library comes from the caller, which has already set its paths.
                Data data = new Data { SceneLibrary = sceneLibrary };
                data.LocalizationData = Localization();
                data.PlatformData = Platform();
                data.Mixer = Mixer();
                data.GameParameters = Named<GameParameters>("GameParameters");
                // The stage is stored by its enum name, so Prelude is stored as "Prelude".
                data.GameParameters.startFromStage = Content.StartStage.ToString();
                data.CharacterDlc = Named<DownloadableContentItem>("CharacterDlc");
                // The app id is written as uint because that is the type the field holds.
                Serialized.Set(data.CharacterDlc, "dlcName", "Characters", "steamAppID", 2203440u);
                data.DownloadableContentLibrary = Serialized.Set(Named<DownloadableContentLibrary>("DownloadableContentLibrary"),
                    "downloadableContentItems", new[] { data.CharacterDlc });
                data.SfxLibrary = Named<SfxLibrary>("SfxLibrary");
                foreach (SfxCollectionID id in Enum.GetValues(typeof(SfxCollectionID)))
                {
                    // NONE and MAXID_RESERVED are not real collections, so they get neither an
                    // entry nor a dictionary key.
                    if (id != SfxCollectionID.NONE && id != SfxCollectionID.MAXID_RESERVED)
                    {
                        // Each collection holds a clip for every clip id, so any id can be played
                        // from any collection.
                        SfxCollection collection = Collection(id.ToString(), AllClips);
                        data.SfxCollections[id] = collection;
                        data.SfxLibrary.sfxCollectionDictionary.Add(id.ToString(), collection);
                    }
                }
                Music(data);
                return data;
            }
        }

        public static LocalizationData Localization()
        {
            // The sheet names, subdirectory and extension set here are what the localizer combines
            // to locate its files.
            LocalizationData data = Named<LocalizationData>("LocalizationData");
            data.localizationSubdirectory = "Localization";
            data.localizationFileExtension = ".fods";
            data.localizationTextName = "Text";
            data.localizationButtonSizeName = "ButtonSize";
            data.localizationDialoguesName = "Dialogue";
            data.localizationCreditsName = "Credits";
            data.localizationCharacterNamesName = "CharacterNames";
            data.localizationStageNamesName = "StageNames";
            data.localizationObjectiveTextName = "Objectives";
            data.localizationEmailTextName = "Email";
            data.localizationNotificationTextName = "Notifications";
            data.localizationSkinTextName = "Skins";
            // Markup in the sheets: {bold}, [button], (normal), <highlight>; * marks an inserted value.
            DelimiterRegexFormatterData formatter = Named<DelimiterRegexFormatterData>("FormatterData");
            formatter.replacementMarker = "*";
            formatter.boldTextMarkupMarkers = "{}";
            formatter.buttonTextMarkupMarkers = "[]";
            formatter.normalTextMarkupMarkers = "()";
            formatter.highlightTextMarkupMarkers = "<>";
            // Once {0} and {1} take a pair's opening and closing characters, this matches one
            // marked span with no marker inside. For the pair "{}" it reads [{][^{}]*[}], which
            // matches "{bold}".
            formatter.delimiterRegexPattern = "[{0}][^{0}{1}]*[{1}]";
            data.formatterData = formatter;
            return data;
        }

        private static PlatformData Platform()
        {
            PlatformLanguages languages = Named<PlatformLanguages>("PlatformLanguages");
            // All three arrays are taken from the parallel tables at the top of the class.
            languages.availableLanguages = Languages;
            languages.availableLanguagesNames = LanguageNames;
            languages.availableLanguagesApplyText = ApplyTexts;
            PlatformData platform = Named<PlatformData>("PlatformDataSteam");
            platform.languageData = languages;
            // This is the same string ControllerGuids gives xbox360Guid, so the default pad also
            // has a glyph set keyed by it.
            platform.defaultControllerGuid = "d74a350e-fe8b-4e9e-bbcd-efff16d34115";
            platform.defaultControllerType = Rewired.ControllerType.Joystick;
            platform.buttonSpriteData = ButtonSprites();
            return platform;
        }

        /// <summary>Glyphs in the keyboard's set: its keys, then the mouse's eight elements from the glyph code's mouse index on.</summary>
        private const int KeyboardGlyphs = TextMeshProButtonSpriteHandler.MOUSE_SPRITE_START_INDEX + 8;

        /// <summary>Glyphs in a pad's set: one per element of a pad.</summary>
        private const int PadGlyphs = 21;

        /// <summary>
        /// The button glyphs (blank images), one sprite per element index: the keyboard's set, the
        /// default pad's and a set for each pad family, keyed by the family's controller GUID.
        /// </summary>
        private static ButtonSpriteData ButtonSprites()
        {
            ButtonSpriteData sprites = Named<ButtonSpriteData>("ButtonSpriteData");
            sprites.keyboardSpriteAsset = Glyphs("Keyboard", KeyboardGlyphs);
            sprites.defaultButtonSpriteAsset = Glyphs("DefaultPad", PadGlyphs);
            // The dictionary is read from the new asset and filled in place; nothing writes it
            // back.
            ButtonSpriteDictionary families = Serialized.Get<ButtonSpriteDictionary>(sprites, "buttonSpriteAssets");
            InputControllerGuidData guids = ControllerGuids();
            // GetFields returns every public field, so each must be a string or the cast below
            // throws. A new controller field automatically gets its own glyph set.
            foreach (System.Reflection.FieldInfo family in typeof(InputControllerGuidData).GetFields())
            {
                // The set is keyed by the GUID value and named after the field, for example
                // "dualShock4GuidGlyphs".
                families.Add((string)family.GetValue(guids), Glyphs(family.Name, PadGlyphs));
            }
            return sprites;
        }

        private static TMPro.TMP_SpriteAsset Glyphs(string name, int count)
        {
            // TMP_SpriteAsset is a TMP_Asset, so Blank creates it through CreateInstance and gives
            // it a distance-field material.
            TMPro.TMP_SpriteAsset glyphs = Art.Blank<TMPro.TMP_SpriteAsset>(name + "Glyphs");
            for (int i = 0; i < count; i++)
            {
                // Entries are named by index, so a set named "Keyboard" holds Keyboard_0 up to
                // Keyboard_(count - 1).
                glyphs.spriteCharacterTable.Add(new TMPro.TMP_SpriteCharacter { name = name + "_" + i });
            }
            return glyphs;
        }

        private static AudioMixer Mixer()
        {
            // Group paths use slashes. Each channel goes under Master, for example "Master/Music".
            AudioMixer mixer = new AudioMixer { name = "mastermixer" };
            mixer.AddGroup("Master");
            foreach (AudioChannelID channel in new[] { AudioChannelID.Music, AudioChannelID.Sfx, AudioChannelID.Voices, AudioChannelID.Ambience })
            {
                mixer.AddGroup("Master/" + channel);
            }
            // These two are added after the loop has created Master/Sfx, so parents always come
            // before their children.
            mixer.AddGroup("Master/Sfx/UI");
            mixer.AddGroup("Master/Sfx/Gameplay");
            return mixer;
        }

        /// <summary>A sound collection with a blank clip for each id, placed where its lookup probes for it.</summary>
        public static SfxCollection Collection(string name, AudioClipID[] ids)
        {
            SfxCollection collection = Named<SfxCollection>(name);
            collection.collectionName = name;
            // There is exactly one slot per id. With distinct ids the probing below always finds a
            // free slot, which is why AllClipIds removes duplicates.
            SfxCollection.RandomAudioClipContainer[] containers = new SfxCollection.RandomAudioClipContainer[ids.Length];
            foreach (AudioClipID id in ids)
            {
                // The start slot is the id times 5387 modulo the slot count. For example, with 10
                // slots, id 3 gives 16161 % 10 = 1.
                int index = (int)id * 5387 % containers.Length;
                // Open addressing: a taken slot moves the id one slot on, wrapping from the last
                // slot to 0.
                while (containers[index] != null)
                {
                    index = (index + 1) % containers.Length;
                }
                containers[index] = new SfxCollection.RandomAudioClipContainer
                {
                    clipID = id,
                    clips = new[] { AudioClip.Create(name + "/" + id, 22050, 2, 44100, false) }
                };
            }
            // The filled array replaces the collection's containers whole.
            collection.audioClipContainers = containers;
            return collection;
        }

        /// <summary>The menu music, the chapter music and the hideout mixtape, each a blank clip.</summary>
        private static void Music(Data data)
        {
            data.MusicLibrary = Named<MusicLibrary>("MusicLibrary");
            data.ChapterMusic = Named<ChapterMusic>("ChapterMusic");
            // The track dictionary is read and filled in place. The chapter dictionary below falls
            // back to a new one when the read gives null.
            MusicTrackDictionary tracks = Serialized.Get<MusicTrackDictionary>(data.MusicLibrary, "musicTrackDictionary");
            Dictionary<Story.Chapter, MusicTrack> chapters = Serialized.Get<SerializableDictionary<Story.Chapter, MusicTrack>>(data.ChapterMusic, "chapterMusicDictionary")
                ?? new SerializableDictionary<Story.Chapter, MusicTrack>();
            foreach (MusicTrackID id in Enum.GetValues(typeof(MusicTrackID)))
            {
                // Tracks are keyed by the track id's enum name.
                tracks.Add(id.ToString(), Track(id.ToString()));
            }
            foreach (Story.Chapter chapter in Enum.GetValues(typeof(Story.Chapter)))
            {
                if (chapter != Story.Chapter.NONE)
                {
                    chapters.Add(chapter, Track("Chapter_" + chapter));
                }
            }
            // The chapter dictionary is written back so that a freshly made dictionary is the one
            // the asset keeps.
            Serialized.Set(data.ChapterMusic, "chapterMusicDictionary", chapters);
        }

        private static MusicTrack Track(string name)
        {
            MusicTrack track = Named<MusicTrack>(name);
            track.Uid = name;
            track.Title = name;
            track.Artist = "";
            // 44100 × 120 samples at 44100 Hz make a silent two-minute stereo clip.
            track.AudioClip = AudioClip.Create(name, 44100 * 120, 2, 44100, false);
            return track;
        }

        private static AudioClipID[] AllClipIds()
        {
            List<AudioClipID> ids = new List<AudioClipID>();
            foreach (AudioClipID id in Enum.GetValues(typeof(AudioClipID)))
            {
                // Enum.GetValues lists each name, so aliased names repeat a value. The Contains
                // check keeps one entry per value, which Collection's slot count depends on.
                if (id != AudioClipID.NONE && !ids.Contains(id))
                {
                    ids.Add(id);
                }
            }
            return ids.ToArray();
        }
    }
}
