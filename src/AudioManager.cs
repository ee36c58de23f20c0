/*
 * Central audio service. It sends sound effects and voices to the right mixer groups, fades the
 * music channel for temporary lowering and forced-volume phases, handles mute toggles, and
 * crossfades stage ambience between two audio sources from physics overlaps around the active
 * listener. The constructor builds the mixer group array and caches the per-channel volume caps
 * before it applies settings or builds the music player, because both read them. Music lowering is
 * shared state: a request counter, the level to restore (musicVolumeBeforeLowering) and a mid-fade
 * flag are read and written by the coroutine fades, the instant variants, stage changes and the
 * forced-volume methods. AmbienceUpdate is meant to run repeatedly, and it needs a listener set
 * through SetActiveAudioListener first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;

namespace Reptile
{
    /// <summary>
    /// Holds per-channel mixer groups, the fixed effect sources, and the list of gameplay looping
    /// sources that pause and resume together. Volumes are passed to the audio subsystem as a
    /// percentage plus a cached channel cap.
    /// </summary>
    public class AudioManager : IDisposable
    {
        /// <summary>
        /// The steps run in a fixed order. GetAudioChannels fills mixerGroups and the cached caps,
        /// SetAudioSettings then passes those caps to the subsystem, and InitializeMusicPlayer
        /// indexes mixerGroups. The two music sources are not stored in audioSources; only the
        /// music player and the mixer group assignment reach them.
        /// </summary>
        internal AudioManager(SfxLibrary sfxLibrary, MusicLibrary musicLibrary, AudioSettings audioSettings,
            AudioSource musicAudioSource, AudioSource blendingMusicAudioSource,
            AudioSource gameplaySfxAudioSource, AudioSource uiSfxAudioSource, AudioSource voicesSfxAudioSource,
            StageAmbience stageAmbience, AudioSource[] ambienceAudioSources, IAudioSubSystem audioSubSystem)
        {
            this.sfxLibrary = sfxLibrary;
            this.audioSubSystem = audioSubSystem;
            this.stageAmbience = stageAmbience;
            this.ambienceAudioSources = ambienceAudioSources;

            // The array has seven slots indexed by AudioSourceID, but only three are filled here.
            // Any other slot stays null, so GetAudioSource or PlaySfx with another ID gets or uses
            // a null source.
            audioSources = new AudioSource[7];
            audioSources[(int) AudioSourceID.GameplaySfx] = gameplaySfxAudioSource;
            audioSources[(int) AudioSourceID.UISfx] = uiSfxAudioSource;
            audioSources[(int) AudioSourceID.Voices] = voicesSfxAudioSource;

            // This is a fixed buffer for Physics.OverlapSphereNonAlloc in AmbienceUpdate. At most
            // this many overlaps are reported per call, and any extra colliders are ignored.
            ambienceColliders = new Collider[AmbienceZoneColliderCount];

            // Passed by ref so the static initializer can allocate and fill this instance's table.
            InitializeVoicesLookupTable(ref characterToVoiceCollection);

            GetAudioChannels();
            SetAudioSettings(audioSettings);

            InitializeSfxLibrary();
            InitializeMusicPlayer(musicAudioSource, blendingMusicAudioSource, musicLibrary);

            activeGameplayLoopingAudioSources = new List<AudioSource>();

            initialized = true;
        }

        /// <summary>
        /// Cancels any running lowering or restoring fade. If a fade was mid-way, the music snaps
        /// back to musicVolumeBeforeLowering. temporaryVolumeRequests is left untouched, so
        /// IsVolumeLowered can still report true afterwards. Both coroutine handles are cleared at
        /// the end even when no runner was recorded to stop them.
        /// </summary>
        internal void ResetTemporaryVolumes()
        {
            if (endLowerVolumeCoroutine != null)
            {
                if (endLowerVolumeRunner != null)
                {
                    endLowerVolumeRunner.StopCoroutine(endLowerVolumeCoroutine);
                    endLowerVolumeRunner = null;
                }
                if (currentlyChangingVolume)
                {
                    audioSubSystem.SetChannelVolumeScale(AudioChannelID.Music, musicVolumeBeforeLowering,
                        musicAudioMaxVolume01Clamped);
                    currentlyChangingVolume = false;
                }
            }
            if (startLowerVolumeCoroutine != null)
            {
                if (startLowerVolumeRunner != null)
                {
                    startLowerVolumeRunner.StopCoroutine(startLowerVolumeCoroutine);
                    startLowerVolumeRunner = null;
                }
                if (currentlyChangingVolume)
                {
                    audioSubSystem.SetChannelVolumeScale(AudioChannelID.Music, musicVolumeBeforeLowering,
                        musicAudioMaxVolume01Clamped);
                    currentlyChangingVolume = false;
                }
            }

            endLowerVolumeCoroutine = null;
            startLowerVolumeCoroutine = null;
        }

        private void InitializeSfxLibrary()
        {
            sfxLibrary.Init();
        }

        private void InitializeMusicPlayer(AudioSource musicAudioSource, AudioSource blendingMusicAudioSource,
            MusicLibrary musicLibrary)
        {
            // The library is initialized before the player wrapper is built around it.
            musicLibrary.Init();

            // is ok to be empty, setting to random audio mode by default
            var buffer = new MusicPlayerBuffer();

            // construct music player and our wrapper around it and subscribe to events
            var queue = new MusicTrackQueue(new DefaultIndexQueue(), buffer);
            // The player drives only the main music source. The blending source is only routed to
            // the Music mixer group below; StartCustomTrack reads it through Core.Instance.
            musicPlayer = new MusicPlayer(musicAudioSource, queue);
            musicLibraryPlayer = new MusicLibraryPlayer(musicLibrary, musicPlayer);

            // set mixer groups
            musicAudioSource.outputAudioMixerGroup = mixerGroups[(int) AudioChannelID.Music];
            // Both music sources share the Music channel, so music volume fades and mutes affect
            // both.
            blendingMusicAudioSource.outputAudioMixerGroup = mixerGroups[(int)AudioChannelID.Music];
        }

        /// <summary>
        /// Returns null for AudioSourceID slots the constructor did not fill.
        /// </summary>
        internal AudioSource GetAudioSource(AudioSourceID audioSourceID)
        {
            return audioSources[(int)audioSourceID];
        }

        /// <summary>
        /// Both ambience sources get the stage's clip. Source 0 plays it at full volume and source
        /// 1 plays it at zero, which matches what FadeAmbience expects. A stage of NONE, or a stage
        /// without ambience, silences both. Afterwards, a music fade that is in progress is undone
        /// and the lowering counter is cleared.
        /// </summary>
        internal void SetStageAudio(Stage newStage)
        {
            // Rewinding to 0 matters because SetAmbienceOnAudioSource reads the current time. A
            // stopped source rewound to 0 restarts 1 ms before the clip's end: with a 10 s clip it
            // starts at 9.999 s.
            ambienceAudioSources[0].time = 0f;
            ambienceAudioSources[1].time = 0f;

            if (newStage == Stage.NONE)
            {
                currentAmbienceClip = AudioClipID.NONE;
                ambienceAudioSources[0].volume = 0f;
                ambienceAudioSources[1].volume = 0f;
            }
            else
            {
                currentAmbienceClip = stageAmbience.GetStageAmbience(newStage);
                    
                if(currentAmbienceClip == AudioClipID.NONE)
                {
                    ambienceAudioSources[0].volume = 0f;
                    ambienceAudioSources[1].volume = 0f;
                }
                else
                {
                    AudioClip audioClip =
                        sfxLibrary.GetAudioClipFromCollection(SfxCollectionID.AmbienceSfx, currentAmbienceClip);

                    SetAmbienceOnAudioSource(ambienceAudioSources[0], audioClip, mixerGroups[(int)AudioChannelID.Ambience], 1f);
                    SetAmbienceOnAudioSource(ambienceAudioSources[1], audioClip, mixerGroups[(int)AudioChannelID.Ambience], 0f);
                }
            }

            // The counter is zeroed only when a fade was running. If the music is simply sitting
            // lowered, it stays lowered and the counter keeps its value.
            if (currentlyChangingVolume)
            {
                audioSubSystem.SetChannelVolumeScale(AudioChannelID.Music, musicVolumeBeforeLowering, musicAudioMaxVolume01Clamped);
                currentlyChangingVolume = false;

                // Reset temporary volume requests
                temporaryVolumeRequests = 0;
            }
        }

        internal IMusicPlayer MusicPlayer
        {
            get { return musicPlayer; }
        }

        internal IMusicLibraryPlayer MusicLibraryPlayer
        {
            get { return musicLibraryPlayer; }
        }

        /// <summary>
        /// Already true while the lowering fade is still running, because it only tests the
        /// counter.
        /// </summary>
        internal bool IsVolumeLowered
        {
            get
            {
                return temporaryVolumeRequests > 0;
            }
        }

        /// <summary>
        /// This and the next two getters read the settings object stored by SetAudioSettings. After
        /// Dispose that object is null.
        /// </summary>
        private float MasterVolume
        {
            get { return audioSettings.masterVolume; }
        }

        private float SfxVolume
        {
            get { return audioSettings.sfxVolume; }
        }

        private float MusicVolume
        {
            get { return audioSettings.musicVolume; }
        }

        /// <summary>
        /// Drops all references and marks the manager uninitialized. Coroutine handles are only
        /// forgotten, not stopped, and forcedVolumeCoroutine is left as it is. Any play or volume
        /// call after this hits a null library, subsystem or array, so callers can check
        /// initialized first.
        /// </summary>
        public void Dispose()
        {
            initialized = false;
            startLowerVolumeCoroutine = null;
            startLowerVolumeRunner = null;
            endLowerVolumeCoroutine = null;
            endLowerVolumeRunner = null;

            // remove listeners to events
            musicPlayer.Dispose();
            musicPlayer = null;

            // remove listeners to events
            musicLibraryPlayer.Dispose();
            musicLibraryPlayer = null;

            audioSubSystem = null;
            audioSettings = null;
            sfxLibrary = null;

            activeGameplayLoopingAudioSources.Clear();
            audioSources = null;

            DisposeAudioChannels();
        }

        private void DisposeAudioChannels()
        {
            mixerGroups = null;
        }

        /// <summary>
        /// Fills mixerGroups in AudioChannelID order so the rest of the class can index it by
        /// channel number. It also caches the current Master, Sfx and Music scales read through the
        /// one-argument GetChannelVolumeScale. Every later SetChannelVolumeScale and two-argument
        /// GetChannelVolumeScale for those channels passes these values as the cap.
        /// </summary>
        private void GetAudioChannels()
        {
            mixerGroups = new AudioMixerGroup[(int) AudioChannelID.Size];
            mixerGroups[(int) AudioChannelID.Master] = audioSubSystem.GetAudioChannel(AudioChannelID.Master);
            mixerGroups[(int) AudioChannelID.Music] = audioSubSystem.GetAudioChannel(AudioChannelID.Music);
            mixerGroups[(int) AudioChannelID.Sfx] = audioSubSystem.GetAudioChannel(AudioChannelID.Sfx);
            mixerGroups[(int) AudioChannelID.UI] = audioSubSystem.GetAudioChannel(AudioChannelID.UI);
            mixerGroups[(int) AudioChannelID.Gameplay] = audioSubSystem.GetAudioChannel(AudioChannelID.Gameplay);
            mixerGroups[(int) AudioChannelID.Voices] = audioSubSystem.GetAudioChannel(AudioChannelID.Voices);
            mixerGroups[(int)AudioChannelID.Ambience] = audioSubSystem.GetAudioChannel(AudioChannelID.Ambience);


            // Read once at construction; later changes to the subsystem's channel scale are not
            // picked up.
            masterAudioMaxVolume01Clamped = audioSubSystem.GetChannelVolumeScale(AudioChannelID.Master);
            sfxAudioMaxVolume01Clamped = audioSubSystem.GetChannelVolumeScale(AudioChannelID.Sfx);
            musicAudioMaxVolume01Clamped = audioSubSystem.GetChannelVolumeScale(AudioChannelID.Music);
        }

        /// <summary>
        /// Asks the subsystem each time instead of reading the cached mixerGroups array.
        /// </summary>
        internal AudioMixerGroup GetAudioChannel(AudioChannelID channelID)
        {
            return audioSubSystem.GetAudioChannel(channelID);
        }

        /// <summary>
        /// Stores the settings first because the three getters read from it. SetMusicVolume also
        /// resets the level that temporary lowering returns to.
        /// </summary>
        internal void SetAudioSettings(AudioSettings audioSettings)
        {
            this.audioSettings = audioSettings;
            SetMasterVolume(MasterVolume);
            SetSfxVolume(SfxVolume);
            SetMusicVolume(MusicVolume);
        }

        /// <summary>
        /// Applies the percentage together with the master cap cached at construction.
        /// </summary>
        internal void SetMasterVolume(float audioChannelVolumePercentage)
        {
            audioSubSystem.SetChannelVolumeScale(AudioChannelID.Master, audioChannelVolumePercentage,
                masterAudioMaxVolume01Clamped);
        }

        internal void SetSfxVolume(float audioChannelVolumePercentage)
        {
            audioSubSystem.SetChannelVolumeScale(AudioChannelID.Sfx, audioChannelVolumePercentage,
                sfxAudioMaxVolume01Clamped);
        }

        /// <summary>
        /// Records the percentage first, so a later restore after temporary lowering, or a direct
        /// recover, returns here instead of to an older level.
        /// </summary>
        internal void SetMusicVolume(float audioChannelVolumePercentage)
        {
            musicVolumeBeforeLowering = audioChannelVolumePercentage;
            audioSubSystem.SetChannelVolumeScale(AudioChannelID.Music, audioChannelVolumePercentage,
                musicAudioMaxVolume01Clamped);
        }

        /// <summary>
        /// Reference-counted lowering. Only the request that takes the counter to 1 starts a fade.
        /// For example, two callers start and the count reaches 2 with a single fade; one stop
        /// leaves 1 and nothing happens; the second stop reaches 0 and begins the restore.
        /// behaviourToRunOn hosts the coroutine and is kept so the fade can be stopped later from
        /// here.
        /// </summary>
        internal void StartTemporarilyLowerVolume(MonoBehaviour behaviourToRunOn)
        {
            ++temporaryVolumeRequests;

            // Does not start a second lowering fade while one is still running.
            if (temporaryVolumeRequests == 1 && startLowerVolumeCoroutine == null)
            {
                // if a stop lower volume is happening, stop it and direct it to end quickly at musicVolumeBeforeLowering volume, as we want to go back on this call
                if (endLowerVolumeCoroutine != null && endLowerVolumeRunner != null)
                {
                    endLowerVolumeRunner.StopCoroutine(endLowerVolumeCoroutine);
                    endLowerVolumeCoroutine = null;
                    endLowerVolumeRunner = null;
                }

                startLowerVolumeRunner = behaviourToRunOn;
                startLowerVolumeCoroutine =
                    startLowerVolumeRunner.StartCoroutine(TemporarilyLowerVolumeBegin(startLowerVolumeRunner));
            }
        }

        /// <summary>
        /// Must be paired with StartTemporarilyLowerVolume. The counter is never clamped, so an
        /// unmatched call leaves it below zero, and the next Start then reaches 0 instead of 1 and
        /// starts no fade.
        /// </summary>
        internal void StopTemporarilyLowerVolume(MonoBehaviour behaviourToRunOn)
        {
            --temporaryVolumeRequests;

            if (temporaryVolumeRequests == 0 && endLowerVolumeCoroutine == null)
            {
                // if a start lower volume is happening, stop it and direct it to end quickly at the temporary volume, as we want to go back on this call
                if (startLowerVolumeCoroutine != null && startLowerVolumeRunner != null)
                {
                    startLowerVolumeRunner.StopCoroutine(startLowerVolumeCoroutine);
                    startLowerVolumeCoroutine = null;
                    startLowerVolumeRunner = null;
                }

                endLowerVolumeRunner = behaviourToRunOn;
                endLowerVolumeCoroutine =
                    endLowerVolumeRunner.StartCoroutine(TemporarilyLowerVolumeEnd(endLowerVolumeRunner));
            }
        }

        /// <summary>
        /// When called fresh, captures the current music level as the restore target. If an
        /// interrupted fade left currentlyChangingVolume set, it keeps the older target so a
        /// half-faded level is not mistaken for normal. The fade then moves linearly from that
        /// target to 20% of it over CONST_AudioLerpTime. For example, with a target of 0.8 it goes
        /// to 0.16 over 0.6 s. It starts from the target, not from the current level.
        /// </summary>
        private IEnumerator TemporarilyLowerVolumeBegin(MonoBehaviour behaviour)
        {
            if (!currentlyChangingVolume)
            {
                musicVolumeBeforeLowering = audioSubSystem.GetChannelVolumeScale(AudioChannelID.Music, musicAudioMaxVolume01Clamped);
            }


            currentlyChangingVolume = true;
            float temporaryVolume = musicVolumeBeforeLowering * temporaryVolumePercentage;

            float timePassed = 0f;
            float totalTimeForLerp = CONST_AudioLerpTime;

            do
            {
                // Example: at timePassed 0.3 of 0.6, t is 0.5, so the volume is 0.8 + (0.16 - 0.8)
                // * 0.5 = 0.48. The first frame always applies t = 0.
                float newVolume = Mathf.Lerp(musicVolumeBeforeLowering, temporaryVolume, timePassed / totalTimeForLerp);
                audioSubSystem.SetChannelVolumeScale(AudioChannelID.Music, newVolume, musicAudioMaxVolume01Clamped);
                yield return null;
                timePassed += Core.dt;
            } while (timePassed < totalTimeForLerp);

            // The loop stops before t reaches 1, so the exact lowered level is set here.
            audioSubSystem.SetChannelVolumeScale(AudioChannelID.Music, temporaryVolume, musicAudioMaxVolume01Clamped);
            currentlyChangingVolume = false;

            startLowerVolumeCoroutine = null;
            startLowerVolumeRunner = null;
        }

        /// <summary>
        /// Fades from whatever level the music has now, which may be only part-way lowered, back to
        /// musicVolumeBeforeLowering. If the counter becomes nonzero during the fade, it stops and
        /// leaves the music where it is. On that early exit currentlyChangingVolume stays true and
        /// the end coroutine fields are not cleared.
        /// </summary>
        private IEnumerator TemporarilyLowerVolumeEnd(MonoBehaviour behaviour)
        {
            currentlyChangingVolume = true;
            // Example: if the current level is 0.16 and the target is 0.8, then half-way through
            // (0.3 s) the volume is 0.48.
            float temporaryVolume = audioSubSystem.GetChannelVolumeScale(AudioChannelID.Music, musicAudioMaxVolume01Clamped);

            float timePassed = 0f;
            float totalTimeForLerp = CONST_AudioLerpTime;

            do
            {
                float newVolume = Mathf.Lerp(temporaryVolume, musicVolumeBeforeLowering, timePassed / totalTimeForLerp);
                audioSubSystem.SetChannelVolumeScale(AudioChannelID.Music, newVolume, musicAudioMaxVolume01Clamped);
                yield return null;
                timePassed += Core.dt;

                // if during this time a request for lowering the music again came, stop lerping back and stay lowered
                // also takes into account stage change
                if (temporaryVolumeRequests != 0)
                {
                    // Start normally stops this coroutine before the counter changes. This exit is
                    // reached when the counter is raised another way, for example by
                    // DirectTemporaryLowerVolume.
                    yield break;
                }
            } while (timePassed < totalTimeForLerp && temporaryVolumeRequests == 0);

            audioSubSystem.SetChannelVolumeScale(AudioChannelID.Music, musicVolumeBeforeLowering, musicAudioMaxVolume01Clamped);
            currentlyChangingVolume = false;

            endLowerVolumeCoroutine = null;
            endLowerVolumeRunner = null;
        }

        /// <summary>
        /// Instant form of the lowering. It shares the counter with Start and Stop, and only the
        /// first request changes the volume, snapping to 20% of the restore level. It does not stop
        /// coroutines that are already running.
        /// </summary>
        internal void DirectTemporaryLowerVolume()
        {
            temporaryVolumeRequests++;
            if (temporaryVolumeRequests == 1)
            {
                // If a fade is in progress, the current level is part-way, so the earlier restore
                // target is kept.
                if (!currentlyChangingVolume)
                {
                    musicVolumeBeforeLowering =
                        audioSubSystem.GetChannelVolumeScale(AudioChannelID.Music, musicAudioMaxVolume01Clamped);
                }

                float temporaryVolume = musicVolumeBeforeLowering * temporaryVolumePercentage;
                audioSubSystem.SetChannelVolumeScale(AudioChannelID.Music, temporaryVolume, musicAudioMaxVolume01Clamped);
                currentlyChangingVolume = false;
            }
        }

        /// <summary>
        /// Instant counterpart of the restore. When the counter reaches zero the music snaps back
        /// to musicVolumeBeforeLowering. The counter is not clamped, so it can drop below zero.
        /// </summary>
        internal void DirectTemporaryRecoverVolume()
        {
            temporaryVolumeRequests--;
            if (temporaryVolumeRequests == 0)
            {
                audioSubSystem.SetChannelVolumeScale(AudioChannelID.Music, musicVolumeBeforeLowering, musicAudioMaxVolume01Clamped);
                currentlyChangingVolume = false;
            }
        }

        /// <summary>
        /// Takes the current music level as the new normal for forced-volume mode. While lowering
        /// requests are outstanding, it also becomes the restore target, and the return point for
        /// EndForcedVolume becomes 20% of it. Example: with a current level of 0.5 and requests
        /// active, musicVolumeBeforeLowering becomes 0.5, and volumeBeforeForcedVolume and
        /// loweredVolumeDuringForcedVolume both become 0.1.
        /// </summary>
        internal void RefreshTemporaryVolumeValues()
        {
            normalVolumeDuringForcedVolume =
                audioSubSystem.GetChannelVolumeScale(AudioChannelID.Music, musicAudioMaxVolume01Clamped);
            volumeBeforeForcedVolume = normalVolumeDuringForcedVolume;
            loweredVolumeDuringForcedVolume = normalVolumeDuringForcedVolume * temporaryVolumePercentage;

            if (temporaryVolumeRequests != 0)
            {
                volumeBeforeForcedVolume = normalVolumeDuringForcedVolume * temporaryVolumePercentage;
                musicVolumeBeforeLowering = normalVolumeDuringForcedVolume;
            }
        }

        /// <summary>
        /// Linear fade from the current music level to targetVolume. It is timed with
        /// UnityEngine.Time.deltaTime, unlike the lowering fades, which use Core.dt. If targetTime
        /// is 0 or less the loop is skipped and the target is set at once. Example: from 0.5 to 0.1
        /// over 0.6 s, it reaches 0.3 at 0.3 s.
        /// </summary>
        protected IEnumerator LerpForcedVolume(float targetVolume, float targetTime)
        {
            float startVolume = audioSubSystem.GetChannelVolumeScale(AudioChannelID.Music, musicAudioMaxVolume01Clamped);
            for (float time = 0f; time < targetTime; time += UnityEngine.Time.deltaTime)
            {
                float newVolume = startVolume + (targetVolume - startVolume) * (time / targetTime);
                audioSubSystem.SetChannelVolumeScale(AudioChannelID.Music, newVolume, musicAudioMaxVolume01Clamped);
                yield return null;
            }

            audioSubSystem.SetChannelVolumeScale(AudioChannelID.Music, targetVolume, musicAudioMaxVolume01Clamped);

            // Clearing the handle here is what lets BeginForcedVolume read a fresh level the next
            // time.
            forcedVolumeCoroutine = null;
        }

        /// <summary>
        /// Only one forced fade runs at a time, hosted on Core.Instance. A new request cancels the
        /// old fade and starts again from wherever the volume is now.
        /// </summary>
        protected void StartLerpForcedVolume(float targetVolume, float targetTime)
        {
            if (forcedVolumeCoroutine != null)
            {
                Core.Instance.StopCoroutine(forcedVolumeCoroutine);
            }

            forcedVolumeCoroutine =
                Core.Instance.StartCoroutine(LerpForcedVolume(targetVolume, targetTime));
        }

        /// <summary>
        /// normalVolumeDuringForcedVolume equal to 0 means forced mode is inactive, so a second
        /// Begin does nothing. If a forced fade is still running, for example EndForcedVolume's
        /// return, the stored return level is reused instead of reading a mid-fade value. Example
        /// with no lowering requests: a level of 0.5 gives normal 0.5 and lowered 0.1, then the
        /// music fades to 0.1.
        /// </summary>
        internal void BeginForcedVolume()
        {
            if (normalVolumeDuringForcedVolume == 0f)
            {
                // If coroutine exists, do nothing as we don't want to mess the value when interrupting
                if (forcedVolumeCoroutine == null)
                {
                    volumeBeforeForcedVolume =
                        audioSubSystem.GetChannelVolumeScale(AudioChannelID.Music, musicAudioMaxVolume01Clamped);
                }
                normalVolumeDuringForcedVolume = volumeBeforeForcedVolume;
                loweredVolumeDuringForcedVolume = volumeBeforeForcedVolume * temporaryVolumePercentage;

                // The music is already at the lowered level here, so that level becomes the forced
                // lowered target and the pre-lowering level becomes the forced normal.
                if (temporaryVolumeRequests != 0)
                {
                    loweredVolumeDuringForcedVolume = volumeBeforeForcedVolume;
                    normalVolumeDuringForcedVolume = musicVolumeBeforeLowering;
                }

                SetForcedVolumeToLower();
            }
        }

        /// <summary>
        /// Does nothing unless BeginForcedVolume has set a nonzero normal level.
        /// </summary>
        internal void SetForcedVolumeToNormal()
        {
            if (normalVolumeDuringForcedVolume != 0f)
            {
                StartLerpForcedVolume(normalVolumeDuringForcedVolume, CONST_AudioLerpTime);
            }
        }

        /// <summary>
        /// Does nothing outside forced mode; inside it, the music fades to the stored lowered
        /// level.
        /// </summary>
        internal void SetForcedVolumeToLower()
        {
            if (normalVolumeDuringForcedVolume != 0f)
            {
                StartLerpForcedVolume(loweredVolumeDuringForcedVolume, CONST_AudioLerpTime);
            }
        }

        /// <summary>
        /// Fades back to the level saved at Begin and clears the marker, so later SetForcedVolume
        /// calls do nothing until BeginForcedVolume runs again.
        /// </summary>
        internal void EndForcedVolume()
        {
            if (normalVolumeDuringForcedVolume != 0f)
            {
                StartLerpForcedVolume(volumeBeforeForcedVolume, CONST_AudioLerpTime);
                normalVolumeDuringForcedVolume = 0f;
            }
        }

        internal void PlaySfxGameplayLooping(SfxClip sfxClip, AudioSource audioSource, float randomPitchVariance = 0f,
            float delayedSeconds = 0f)
        {
            PlaySfxGameplayLooping(sfxClip.collectionId, sfxClip.audioClipId, audioSource, randomPitchVariance, delayedSeconds);
        }

        /// <summary>
        /// Plays the exact clip ID (not a random variant) on the Gameplay channel and records the
        /// source so pause and resume include it. The source is recorded even when no clip is
        /// found, and each call adds it again, so a source played twice appears twice in the list.
        /// </summary>
        internal void PlaySfxGameplayLooping(SfxCollectionID collectionId, AudioClipID audioClipId,
            AudioSource audioSource, float randomPitchVariance = 0f, float delayedSeconds = 0f)
        {
            AudioClip audioClip = sfxLibrary.GetAudioClipFromCollection(collectionId, audioClipId);
            PlayLoopingSfx(mixerGroups[(int) AudioChannelID.Gameplay], audioClip, audioSource, randomPitchVariance,
                delayedSeconds);

            AddNewActiveLoopingAudioSource(audioSource);
        }

        internal void PlaySfxGameplayLooping(MoveStyle moveStyle, AudioClipID audioClipId, AudioSource audioSource,
            float randomPitchVariance = 0f, float delayedSeconds = 0f)
        {
            // The collection is chosen by adding the move style's numeric value to 8. For example,
            // a move style with value 2 selects collection value 10.
            AudioClip audioClip = sfxLibrary.GetAudioClipFromCollection((SfxCollectionID) (8 + (int) moveStyle), audioClipId);
            PlayLoopingSfx(mixerGroups[(int) AudioChannelID.Gameplay], audioClip, audioSource, randomPitchVariance,
                delayedSeconds);

            AddNewActiveLoopingAudioSource(audioSource);
        }

        // ui loop is not in the pause group
        internal void PlaySfxUILooping(SfxCollectionID collectionId, AudioClipID audioClipId, AudioSource audioSource,
            float randomPitchVariance = 0f, float delayedSeconds = 0f)
        {
            // Uses the UI mixer group and is not added to the active looping list.
            AudioClip audioClip = sfxLibrary.GetAudioClipFromCollection(collectionId, audioClipId);
            PlayLoopingSfx(mixerGroups[(int) AudioChannelID.UI], audioClip, audioSource, randomPitchVariance,
                delayedSeconds);
        }

        /// <summary>
        /// Does nothing if the clip is missing. Only a positive variance is randomised, drawn from
        /// [-v, v], and the pitch is 1 minus that draw. With v = 0.05 the pitch falls between 0.95
        /// and 1.05. A negative value is not randomised and is used as given, so -0.1 gives a pitch
        /// of 1.1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void PlayLoopingSfx(AudioMixerGroup audioMixerGroup, AudioClip audioClip, AudioSource audioSource,
            float randomPitchVariance, float delayedSeconds)
        {
            if (audioClip == null)
            {
                return;
            }

            if (randomPitchVariance > 0f)
            {
                randomPitchVariance = UnityEngine.Random.Range(-randomPitchVariance, randomPitchVariance);
            }

            audioSource.clip = audioClip;
            audioSource.loop = true;
            audioSource.outputAudioMixerGroup = audioMixerGroup;
            audioSource.pitch = 1f - randomPitchVariance;

            // Any nonzero delay, including a negative one, goes through PlayDelayed.
            if (delayedSeconds != 0f)
            {
                audioSource.PlayDelayed(delayedSeconds);
            }
            else
            {
                audioSource.Play();
            }
        }

        /// <summary>
        /// Picks a random variant of the clip ID from the collection and plays it as a one-shot on
        /// the caller's source.
        /// </summary>
        internal void PlaySfxGameplay(SfxCollectionID collectionId, AudioClipID audioClipId, AudioSource audioSource,
            float randomPitchVariance = 0f)
        {
            AudioClip audioClip = sfxLibrary.GetRandomAudioClipFromCollection(collectionId, audioClipId);
            PlayOneShotSfx(mixerGroups[(int) AudioChannelID.Gameplay], audioClip, audioSource, randomPitchVariance);
        }
        
        /// <summary>
        /// Uses the given pitch as it is, with no randomisation.
        /// </summary>
        internal void PlaySfxGameplayPitched(SfxCollectionID collectionId, AudioClipID audioClipId, AudioSource audioSource,
            float pitch = 1f)
        {
            AudioClip audioClip = sfxLibrary.GetRandomAudioClipFromCollection(collectionId, audioClipId);
            PlayOneShotSfxPitched(mixerGroups[(int)AudioChannelID.Gameplay], audioClip, audioSource, pitch);
        }

        internal void PlaySfxGameplay(MoveStyle moveStyle, AudioClipID audioClipId, AudioSource audioSource,
            float randomPitchVariance = 0f)
        {
            AudioClip audioClip =
                sfxLibrary.GetRandomAudioClipFromCollection((SfxCollectionID) (8 + (int) moveStyle), audioClipId);
            PlayOneShotSfx(mixerGroups[(int) AudioChannelID.Gameplay], audioClip, audioSource, randomPitchVariance);
        }
        // Gameplay source-------------------------------
        internal void PlaySfxGameplay(SfxCollectionID collectionId, AudioClipID audioClipId,
            float randomPitchVariance = 0f)
        {
            // Uses the shared gameplay source filled in by the constructor.
            PlaySfxGameplay(collectionId, audioClipId, audioSources[(int) AudioSourceID.GameplaySfx],
                randomPitchVariance);
        }

        /// <summary>
        /// Picks a specific variant by index instead of a random one.
        /// </summary>
        internal void PlaySfxGameplayByindex(SfxCollectionID collectionId, AudioClipID audioClipId,
            AudioSource audioSource, int index, float randomPitchVariance = 0f)
        {
            AudioClip audioClip =
                sfxLibrary.GetAudioClipByIndexFromCollection(collectionId, audioClipId, index);
            PlayOneShotSfx(mixerGroups[(int)AudioChannelID.Gameplay], audioClip, audioSource, randomPitchVariance);
        }

        internal void PlaySfxGameplayByindex(MoveStyle moveStyle, AudioClipID audioClipId, AudioSource audioSource,
            int index, float randomPitchVariance = 0f)
        {
            AudioClip audioClip =
                sfxLibrary.GetAudioClipByIndexFromCollection((SfxCollectionID) (8 + (int) moveStyle), audioClipId,
                    index);
            PlayOneShotSfx(mixerGroups[(int) AudioChannelID.Gameplay], audioClip, audioSource, randomPitchVariance);
        }

        internal void PlaySfxGameplayByindex(SfxCollectionID collectionId, AudioClipID audioClipId, int index,
            float randomPitchVariance = 0f)
        {
            PlaySfxGameplayByindex(collectionId, audioClipId, audioSources[(int) AudioSourceID.GameplaySfx], index,
                randomPitchVariance);
        }

        /// <summary>
        /// Static, so it resolves clips through Core.Instance.AudioManager rather than through any
        /// particular instance. Random selection wins over an index, and a negative index falls
        /// back to the plain lookup. Example: randomAudioClip false with index 2 gives variant 2;
        /// randomAudioClip false with index -1 gives the plain clip.
        /// </summary>
        internal static AudioClip GetAudioClip(SfxClip sfxClip, bool randomAudioClip, int indexOfAudioClip)
        {
            AudioClip audioClipToPlay;

            if (randomAudioClip)
            {
                audioClipToPlay = Core.Instance.AudioManager.GetRandomAudioClipFromID(sfxClip);
            }
            else if (indexOfAudioClip >= 0)
            {
                audioClipToPlay = Core.Instance.AudioManager.GetAudioClipByIndexFromID(sfxClip, indexOfAudioClip);
            }
            else
            {
                audioClipToPlay = Core.Instance.AudioManager.GetAudioClipFromID(sfxClip);
            }

            return audioClipToPlay;
        }

        /// <summary>
        /// The same AudioSourceID number indexes both audioSources and mixerGroups, so the mixer
        /// group is the one whose AudioChannelID has the same numeric value as the source ID.
        /// </summary>
        internal void PlaySfx(SfxClip sfxClip, bool randomAudioClip, int indexOfAudioClip, AudioSourceID source)
        {
            AudioClip audioClipToPlay = GetAudioClip(sfxClip, randomAudioClip, indexOfAudioClip);

            PlayOneShotSfx(mixerGroups[(int) source], audioClipToPlay, audioSources[(int) source], 0f);
        }

        /// <summary>
        /// channel is typed AudioSourceID, but its numeric value is used only as an index into
        /// mixerGroups.
        /// </summary>
        internal void PlaySfx(SfxClip sfxClip, bool randomAudioClip, int indexOfAudioClip, AudioSource audioSource,
            AudioSourceID channel)
        {
            AudioClip audioClipToPlay = GetAudioClip(sfxClip, randomAudioClip, indexOfAudioClip);

            PlayOneShotSfx(mixerGroups[(int) channel], audioClipToPlay, audioSource, 0f);
        }

        // UI Source-------------------------------------
        internal void PlaySfxUI(SfxCollectionID collectionId, AudioClipID audioClipId, float randomPitchVariance = 0f)
        {
            // Random variant on the shared UI source and UI channel.
            AudioClip audioClip = sfxLibrary.GetRandomAudioClipFromCollection(collectionId, audioClipId);
            PlayOneShotSfx(mixerGroups[(int) AudioChannelID.UI], audioClip, audioSources[(int) AudioSourceID.UISfx],
                randomPitchVariance);
        }

        internal void PlaySfxUIByindex(SfxCollectionID collectionId, AudioClipID audioClipId, int index,
            float randomPitchVariance = 0f)
        {
            AudioClip audioClip =
                sfxLibrary.GetAudioClipByIndexFromCollection(collectionId, audioClipId, index);
            PlayOneShotSfx(mixerGroups[(int)AudioChannelID.UI], audioClip, audioSources[(int)AudioSourceID.UISfx], randomPitchVariance);
        }

        /*
         * SfxClip overloads for adding sounds via ScriptableObject and reusing them
         */
        #region SfxCollectionIdAudioCollectionId overloads

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void PlaySfxGameplay(SfxClip clip, AudioSource audioSource, float randomPitchVariance = 0f)
        {
            PlaySfxGameplay(clip.collectionId, clip.audioClipId, audioSource, randomPitchVariance);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void PlaySfxGameplay(SfxClip clip, float randomPitchVariance = 0f)
        {
            PlaySfxGameplay(clip.collectionId, clip.audioClipId, randomPitchVariance);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void PlaySfxGameplayByindex(SfxClip clip, AudioSource audioSource, int index,
            float randomPitchVariance = 0f)
        {
            PlaySfxGameplayByindex(clip.collectionId, clip.audioClipId, audioSource, index, randomPitchVariance);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void PlaySfxGameplayByindex(SfxClip clip, int index, float randomPitchVariance = 0f)
        {
            PlaySfxGameplayByindex(clip.collectionId, clip.audioClipId, index, randomPitchVariance);
        }

        #endregion

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void PlaySfxUI(SfxClip clip, float randomPitchVariance = 0f)
        {
            PlaySfxUI(clip.collectionId, clip.audioClipId, randomPitchVariance);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void PlaySfxUIByindex(SfxClip clip, int index, float randomPitchVariance = 0f)
        {
            PlaySfxUIByindex(clip.collectionId, clip.audioClipId, index, randomPitchVariance);
        }


        /// <summary>
        /// Does nothing if the clip is missing. Unlike the looping path, any nonzero variance is
        /// randomised, including a negative one. The mixer group and pitch are set on the source
        /// before PlayOneShot.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void PlayOneShotSfx(AudioMixerGroup audioMixerGroup, AudioClip audioClip, AudioSource audioSource,
            float randomPitchVariance)
        {
            if (audioClip == null)
            {
                return;
            }

            if (randomPitchVariance != 0f)
            {
                randomPitchVariance = UnityEngine.Random.Range(-randomPitchVariance, randomPitchVariance);
            }

            audioSource.outputAudioMixerGroup = audioMixerGroup;
            audioSource.pitch = 1f - randomPitchVariance;
            audioSource.PlayOneShot(audioClip);
        }
        
        /// <summary>
        /// Same as PlayOneShotSfx, but with an exact pitch.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void PlayOneShotSfxPitched(AudioMixerGroup audioMixerGroup, AudioClip audioClip, AudioSource audioSource,
            float pitch)
        {
            if (audioClip == null)
            {
                return;
            }
            
            audioSource.outputAudioMixerGroup = audioMixerGroup;
            audioSource.pitch = pitch;
            audioSource.PlayOneShot(audioClip);
        }

        /*
         * VOICES
         */
        internal SfxCollectionID GetCharacterVoiceSfxCollection(Characters character)
        {
            // Characters not filled in by InitializeVoicesLookupTable map to the zero value of
            // SfxCollectionID.
            return characterToVoiceCollection[(int) character];
        }

        /// <summary>
        /// Uses Play, not PlayOneShot, on the shared voices source, so it replaces any voice
        /// already playing there. It always returns MOVEMENT whatever plays.
        /// </summary>
        internal VoicePriority PlayVoice(SfxCollectionID sfxCollectionID, AudioClipID audioClipID)
        {
            AudioClip audioClip = sfxLibrary.GetRandomAudioClipFromCollection(sfxCollectionID, audioClipID);
            PlayNonloopingSfx(audioSources[(int) AudioSourceID.Voices], audioClip, mixerGroups[(int) AudioChannelID.Voices], 0f);
            return VoicePriority.MOVEMENT;
        }

        internal VoicePriority PlayVoice(Characters character, AudioClipID audioClipID)
        {
            SfxCollectionID sfxCollectionID = characterToVoiceCollection[(int) character];
            AudioClip audioClip = sfxLibrary.GetRandomAudioClipFromCollection(sfxCollectionID, audioClipID);
            PlayNonloopingSfx(audioSources[(int) AudioSourceID.Voices], audioClip, mixerGroups[(int) AudioChannelID.Voices], 0f);
            return VoicePriority.MOVEMENT;
        }

        /// <summary>
        /// The caller keeps its own current priority by ref. A new line plays only if it outranks
        /// the current one or the source has gone quiet, so a MOVEMENT line over a playing MOVEMENT
        /// line is dropped. The priority is updated even when no clip was found and nothing
        /// started.
        /// </summary>
        internal void PlayVoice(ref VoicePriority currentPriority, Characters character, AudioClipID audioClipID, AudioSource audioSource,
            VoicePriority playbackPriority = VoicePriority.MOVEMENT)
        {
            if (playbackPriority > currentPriority || !audioSource.isPlaying)
            {
                SfxCollectionID sfxCollectionID = characterToVoiceCollection[(int) character];
                AudioClip audioClip = sfxLibrary.GetRandomAudioClipFromCollection(sfxCollectionID, audioClipID);
                PlayNonloopingSfx(audioSource, audioClip, mixerGroups[(int) AudioChannelID.Voices], 0f);
                currentPriority = playbackPriority;
            }
        }

        /// <summary>
        /// Sets the clip as the source's main clip with looping off and calls Play, so anything
        /// already playing on the source stops. Variance follows the same positive-only rule as
        /// PlayLoopingSfx.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void PlayNonloopingSfx(AudioSource audioSource, AudioClip audioClip, AudioMixerGroup audioMixerGroup,
            float randomPitchVariance)
        {
            if (audioClip == null)
            {
                return;
            }

            if (randomPitchVariance > 0f)
            {
                randomPitchVariance = UnityEngine.Random.Range(-randomPitchVariance, randomPitchVariance);
            }

            audioSource.clip = audioClip;
            audioSource.loop = false;
            audioSource.outputAudioMixerGroup = audioMixerGroup;
            audioSource.pitch = 1f - randomPitchVariance;
            audioSource.Play();
        }

        /// <summary>
        /// Needs both conditions, so a paused source whose time is not at 0 does not count as
        /// finished.
        /// </summary>
        internal static bool ClipIsFinished(AudioSource audioSource)
        {
            return !audioSource.isPlaying && audioSource.time == 0f;
        }

        /// <summary>
        /// Stops the source and removes one occurrence of it from the active list. Other
        /// occurrences, added by repeated loop starts, stay in the list.
        /// </summary>
        internal void StopLoopingSfx(AudioSource audioSource)
        {
            audioSource.Stop();
            audioSource.clip = null;

            RemoveActiveLoopingAudioSource(audioSource);
        }

        /// <summary>
        /// Uses Unity's overloaded null check, so destroyed sources count as null. They are removed
        /// after the loop rather than during it, so the indices stay valid while iterating.
        /// </summary>
        internal void PauseAllGameplayLoopingSfx()
        {
            bool nullReferenceFound = false;
            for (var i = 0; i < activeGameplayLoopingAudioSources.Count; ++i)
            {
                if (activeGameplayLoopingAudioSources[i] == null)
                {
                    nullReferenceFound = true;
                }
                else
                {
                    activeGameplayLoopingAudioSources[i].Pause();
                }
            }

            if (nullReferenceFound)
            {
                // Remove stale reference
                activeGameplayLoopingAudioSources.RemoveAll(loopingAudioSource => loopingAudioSource == null);
            }
        }

        /// <summary>
        /// Calls Play on every listed source that still exists, whether or not it was paused here,
        /// and prunes destroyed entries afterwards.
        /// </summary>
        internal void ResumeAllGameplayLoopingSfx()
        {
            bool nullReferenceFound = false;
            for (var i = 0; i < activeGameplayLoopingAudioSources.Count; ++i)
            {
                if (activeGameplayLoopingAudioSources[i] == null)
                {
                    nullReferenceFound = true;
                }
                else
                {
                    activeGameplayLoopingAudioSources[i].Play();
                }
            }

            if (nullReferenceFound)
            {
                // Remove stale reference
                activeGameplayLoopingAudioSources.RemoveAll(loopingAudioSource => loopingAudioSource == null);
            }
        }

        /// <summary>
        /// Forgets the list without stopping any of the sources in it.
        /// </summary>
        internal void ClearAllGameplayLoopingSfx()
        {
            activeGameplayLoopingAudioSources.Clear();
        }

        /// <summary>
        /// The wrappers below only unpack SfxClip or forward to the library: a plain lookup, a
        /// random variant, or a specific index.
        /// </summary>
        internal AudioClip GetAudioClipFromID(SfxClip sfxClip)
        {
            return GetAudioClipFromID(sfxClip.collectionId, sfxClip.audioClipId);
        }

        internal AudioClip GetRandomAudioClipFromID(SfxClip sfxClip)
        {
            return GetRandomAudioClipFromID(sfxClip.collectionId, sfxClip.audioClipId);
        }

        internal AudioClip GetAudioClipByIndexFromID(SfxClip sfxClip, int index)
        {
            return GetAudioClipByIndexFromID(sfxClip.collectionId, sfxClip.audioClipId, index);
        }

        internal AudioClip GetAudioClipFromID(SfxCollectionID sfxCollectionID, AudioClipID id)
        {
            return sfxLibrary.GetAudioClipFromCollection(sfxCollectionID, id);
        }

        internal AudioClip GetRandomAudioClipFromID(SfxCollectionID sfxCollectionID, AudioClipID id)
        {
            return sfxLibrary.GetRandomAudioClipFromCollection(sfxCollectionID, id);
        }

        internal AudioClip GetAudioClipByIndexFromID(SfxCollectionID sfxCollectionID, AudioClipID id, int index)
        {
            return
                sfxLibrary.GetAudioClipByIndexFromCollection(sfxCollectionID, id, index);
        }

        /// <summary>
        /// Treats Master as muted only when its scale is exactly 0. Unmuting restores the settings
        /// value, not whatever level was set before muting.
        /// </summary>
        internal void ToggleMute()
        {
            if (IsChannelMuted(AudioChannelID.Master))
            {
                UnMute();
            }
            else
            {
                Mute();
            }
        }

        /// <summary>
        /// Uses the one-argument scale query, the same one GetAudioChannels uses to read the caps.
        /// </summary>
        private bool IsChannelMuted(AudioChannelID audioChannelID)
        {
            return audioSubSystem.GetChannelVolumeScale(audioChannelID) == 0f;
        }

        /// <summary>
        /// Reapplies the stored settings value.
        /// </summary>
        internal void UnMute()
        {
            SetMasterVolume(MasterVolume);
        }

        internal void Mute()
        {
            // Only the channel scale changes; the settings value is kept for UnMute.
            audioSubSystem.SetChannelVolumeScale(AudioChannelID.Master, 0f, masterAudioMaxVolume01Clamped);
        }

        internal void ToggleMuteSfx()
        {
            // Same toggle rule as ToggleMute, applied to the Sfx channel.
            if (IsChannelMuted(AudioChannelID.Sfx))
            {
                UnMuteSfx();
            }
            else
            {
                MuteSfx();
            }
        }

        internal void UnMuteSfx()
        {
            // Reapplies the settings value with the cached Sfx cap.
            SetSfxVolume(SfxVolume);
        }

        internal void MuteSfx()
        {
            // Sets the Sfx channel to 0 with the cached cap; the settings value is kept for
            // UnMuteSfx.
            audioSubSystem.SetChannelVolumeScale(AudioChannelID.Sfx, 0f, sfxAudioMaxVolume01Clamped);
        }

        internal void ToggleMuteMusic()
        {
            // Same toggle rule as ToggleMute, applied to the Music channel.
            if (IsChannelMuted(AudioChannelID.Music))
            {
                UnMuteMusic();
            }
            else
            {
                MuteMusic();
            }
        }

        internal void UnMuteMusic()
        {
            // Goes through SetMusicVolume, so the restore target for temporary lowering is also
            // reset to the settings value.
            SetMusicVolume(MusicVolume);
        }

        /// <summary>
        /// Also zeroes the restore target, so a later lowering restore or direct recover brings the
        /// music back to 0, not to its old level. Forced-volume levels are not changed.
        /// </summary>
        internal void MuteMusic()
        {
            musicVolumeBeforeLowering = 0f;
            audioSubSystem.SetChannelVolumeScale(AudioChannelID.Music, 0f, musicAudioMaxVolume01Clamped);
        }

        /// <summary>
        /// Keeps at most one listener enabled through this method: the previous one is disabled
        /// before the new one is enabled. audioListener must not be null, because it is enabled
        /// unconditionally.
        /// </summary>
        internal static void SetActiveAudioListener(AudioManager audioManager, AudioListener audioListener)
        {
            if (audioManager.activeAudioListener != null)
            {
                audioManager.activeAudioListener.enabled = false;
            }

            audioManager.activeAudioListener = audioListener;
            audioManager.activeAudioListener.enabled = true;
        }

        /// <summary>
        /// Swaps the clip and volume every time, but only starts playback and sets the mixer group
        /// when the source is not already playing. Playback then starts 1 ms before the saved time,
        /// wrapped into the clip length. With a 10 s clip, a saved time of 4 gives 3.999 and a
        /// saved time of 0 gives 9.999. clip must not be null on that path, because its length is
        /// read.
        /// </summary>
        private static void SetAmbienceOnAudioSource(AudioSource audioSource, AudioClip clip, AudioMixerGroup audioMixerGroup, float volume)
        {
            // Save last time we were playing.
            float lastTime = audioSource.time;

            audioSource.clip = clip;
            audioSource.volume = volume;

            // Only play if we were not already playing.
            if (!audioSource.isPlaying)
            {
                audioSource.outputAudioMixerGroup = audioMixerGroup;
                audioSource.time = (lastTime - 0.001f + clip.length) % clip.length;
                audioSource.Play();
            }
        }

        /// <summary>
        /// Crossfades between two sources: source 0 plays the from clip at 1 - percentage and
        /// source 1 plays the to clip at percentage. For example, 0.25 gives the from clip 0.75 and
        /// the to clip 0.25. IDs at or beyond AUDIO_ZONE_AMBIENCE_START are treated as NONE. A
        /// missing from clip falls back to the current stage's ambience unless noneIsSilence is
        /// set. percentage is not clamped here.
        /// </summary>
        internal static void FadeAmbience(AudioManager audioManager, float percentage, SfxCollectionID collectionId,
            AudioClipID fromAudioClipId, AudioClipID toAudioClipId, bool noneIsSilence = false)
        {
            if (fromAudioClipId >= AudioClipID.AUDIO_ZONE_AMBIENCE_START)
            {
                fromAudioClipId = AudioClipID.NONE;
            }
            
            if (toAudioClipId >= AudioClipID.AUDIO_ZONE_AMBIENCE_START)
            {
                toAudioClipId = AudioClipID.NONE;
            }
            
            // Stage ambience
            if (fromAudioClipId == AudioClipID.NONE && !noneIsSilence)
            {
                fromAudioClipId = audioManager.stageAmbience.GetStageAmbience(Core.Instance.BaseModule.CurrentStage);
            }

            // This records the from clip, which SetFullAmbience compares against to decide whether
            // anything needs to change.
            audioManager.currentAmbienceClip = fromAudioClipId;

            if (toAudioClipId == AudioClipID.NONE)
            {
                audioManager.ambienceAudioSources[1].volume = 0f;
            }
            else
            {
                AudioClip toClip = audioManager.sfxLibrary.GetAudioClipFromCollection(collectionId, toAudioClipId);
                SetAmbienceOnAudioSource(audioManager.ambienceAudioSources[1], toClip,
                    audioManager.mixerGroups[(int) AudioChannelID.Ambience], percentage);
            }

            if (fromAudioClipId == AudioClipID.NONE)
            {
                audioManager.ambienceAudioSources[0].volume = 0f;
            }
            else
            {
                AudioClip fromClip = audioManager.sfxLibrary.GetAudioClipFromCollection(collectionId, fromAudioClipId);
                SetAmbienceOnAudioSource(audioManager.ambienceAudioSources[0], fromClip,
                    audioManager.mixerGroups[(int) AudioChannelID.Ambience], 1f - percentage);
            }
        }

        /// <summary>
        /// Skips the work when the clip is already current and the given source is at full volume.
        /// Otherwise it calls FadeAmbience with the same clip on both sides at 0, so source 0 plays
        /// it at full volume and source 1 plays it silent.
        /// </summary>
        private static void SetFullAmbience(AudioManager audioManager, AudioSource audioSource, SfxCollectionID sfxCollectionID, AudioClipID clipToSet, bool noneIsSilence = false)
        {
            if (audioManager.currentAmbienceClip != clipToSet || audioSource.volume != 1f)
            {
                FadeAmbience(audioManager, 0f, sfxCollectionID, clipToSet, clipToSet, noneIsSilence);
            }
        }

        private void AddNewActiveLoopingAudioSource(AudioSource audioSource)
        {
            // No duplicate check; repeated adds stack up.
            activeGameplayLoopingAudioSources.Add(audioSource);
        }

        private void RemoveActiveLoopingAudioSource(AudioSource audioSource)
        {
            // List.Remove takes out only the first matching entry.
            activeGameplayLoopingAudioSources.Remove(audioSource);
        }

        /// <summary>
        /// Each call probes a 1 mm sphere at the listener, limited to colliders in layer mask 4096.
        /// The first trigger found beats any zone and drives a positional crossfade. Otherwise the
        /// zone with the highest priority, or the current zone at its own priority, sets full
        /// ambience. With neither, the stage ambience applies and the zone priority resets.
        /// Rectangular reverb components in the probe also get the listener position.
        /// </summary>
        internal void AmbienceUpdate()
        {
            if (activeAudioListener == null)
            {
                return;
            }

            AudioAmbienceTrigger ambienceToSet = null;
            AudioAmbienceZone zoneToSet = null;
            int indexAmbienceCollider = 0;

            int numOverlaps = Physics.OverlapSphereNonAlloc(activeAudioListener.transform.position, 0.001f,
                ambienceColliders, 4096);

            for (var j = 0; j < numOverlaps; ++j)
            {
                var trigger = ambienceColliders[j].GetComponent<AudioAmbienceTrigger>();
                if (trigger != null && ambienceToSet == null)
                {
                    ambienceToSet = trigger;
                    indexAmbienceCollider = j;
                }
                else
                {
                    var zone = ambienceColliders[j].GetComponent<AudioAmbienceZone>();
                    if (zone)
                    {
                        // The stored priority is raised during the scan itself, so it stays raised
                        // even when a trigger found in the same pass ends up winning.
                        if ((zone == currentAmbienceZone &&
                             currentAmbienceZonePriority == zone.priority) ||
                            currentAmbienceZonePriority < zone.priority)
                        {
                            currentAmbienceZonePriority = zone.priority;
                            zoneToSet = zone;
                            indexAmbienceCollider = j;
                        }
                    }
                    // also updates Reverberation of rectangular reverb zones
                    else
                    {
                        var rectangularReverb = ambienceColliders[j].GetComponent<AudioRectangularReverb>();
                        if (rectangularReverb)
                        {
                            rectangularReverb.SetZonePosition(activeAudioListener.transform.position);
                        }
                    }
                }
            }

            if (ambienceToSet != null)
            {
                Vector3 forward = ambienceToSet.transform.forward;

                // The trigger's collider must be a BoxCollider; any other collider type makes this
                // cast null and the next line throws.
                var colliderBox = ambienceColliders[indexAmbienceCollider] as BoxCollider;
                // The from and to points sit a quarter of the scaled box size from the centre. The
                // extra 1 mm keeps toPos and fromPos from being equal when the size along the axis
                // is 0.
                Vector3 twoEdgeBoundVector = 0.25f * Vector3.Scale(colliderBox.size, ambienceToSet.transform.localScale);
                twoEdgeBoundVector.x += 0.001f;
                twoEdgeBoundVector.y += 0.001f;
                twoEdgeBoundVector.z += 0.001f;

                // transform bounds toEdge and fromEdge to worldSpace
                Vector3 offset = ambienceToSet.transform.rotation * twoEdgeBoundVector;
                Vector3 position = ambienceToSet.transform.position;

                float playerPos = Vector3.Dot(activeAudioListener.transform.position, forward);
                float fromPos = Vector3.Dot(position - offset, forward);
                float toPos = Vector3.Dot(position + offset, forward);

                // Example with an unrotated box 8 deep along forward, centred at 0: the offset is
                // 2.001, fromPos is -2.001 and toPos is 2.001. A listener at 1 gives (1 + 2.001) /
                // 4.002, about 0.75. A listener outside that band gives values below 0 or above 1.
                float percentage = (playerPos - fromPos) / (toPos - fromPos);
                FadeAmbience(this, percentage, SfxCollectionID.AmbienceSfx, ambienceToSet.from, ambienceToSet.to);
            }
            else if (zoneToSet != null)
            {
                // Remembered so the same zone keeps winning at equal priority on later updates.
                currentAmbienceZone = zoneToSet;
                SetFullAmbience(this, ambienceAudioSources[0], SfxCollectionID.AmbienceSfx, currentAmbienceZone.ambienceClip, currentAmbienceZone.noneIsSilence);
            }
            else
            {
                // Resetting the priority lets any zone win the next time one is entered.
                currentAmbienceZonePriority = 0;
                SetFullAmbience(this, ambienceAudioSources[0], SfxCollectionID.AmbienceSfx, 
                    stageAmbience.GetStageAmbience(Core.Instance.BaseModule.CurrentStage));
            }
        }

        /// <summary>
        /// Plays an instantiated copy of the track, marked repeatable, and hands the copy back
        /// through musicTrackInstance. A null track changes nothing and leaves the ref as it was.
        /// When music is already playing, the copy becomes the only queued track. The player is
        /// restarted only if the original asset is not the current track and the blending source is
        /// not already playing its clip.
        /// </summary>
        internal void StartCustomTrack(MusicTrack trackToPlay, ref MusicTrack musicTrackInstance)
        {
            if (trackToPlay != null)
            {
                musicTrackInstance = UnityEngine.Object.Instantiate(trackToPlay);
                musicTrackInstance.isRepeatable = true;

                // if not playing, play from whichever point we are at
                if (!musicPlayer.IsPlaying)
                {
                    musicLibraryPlayer.AddTrack(musicTrackInstance);
                    musicLibraryPlayer.StartTrack(musicTrackInstance);
                }

                // if playing, buffer the new track as current and start it unless it is already playing
                else
                {
                    // add our new current track and clear the rest of the queue
                    musicPlayer.AddAndBufferAsCurrentTrack(musicTrackInstance);
                    musicPlayer.ClearExceptCurrentTrack();

                    // now, unless we are already playing the track we want to play, stop current track and try to play the one we want
                    if (!musicPlayer.IsCurrentPlayingTrack(trackToPlay))
                    {
                        AudioClip audioClip = trackToPlay.AudioClip;
                        // This skips a restart when the blending source is already playing the
                        // same clip.
                        if (Core.Instance.musicBlendingAudioSource.clip != audioClip || !Core.Instance.musicBlendingAudioSource.isPlaying)
                        {
                            musicPlayer.AttemptStartCurrentTrack();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sized by Characters.Size, so any character not assigned below maps to the zero value of
        /// SfxCollectionID. metalHeadKidnapped shares the metalHead voice collection.
        /// </summary>
        private static void InitializeVoicesLookupTable(ref SfxCollectionID[] characterToVoiceCollection)
        {
            characterToVoiceCollection = new SfxCollectionID[(int)Characters.Size];

            characterToVoiceCollection[(int)Characters.angel] = SfxCollectionID.VoiceAngel;
            characterToVoiceCollection[(int)Characters.blockGuy] = SfxCollectionID.VoiceBlockGuy;
            characterToVoiceCollection[(int)Characters.boarder] = SfxCollectionID.VoiceBoarder;
            characterToVoiceCollection[(int) Characters.bunGirl] = SfxCollectionID.VoiceBunGirl;
            characterToVoiceCollection[(int)Characters.dj] = SfxCollectionID.VoiceDJ;
            characterToVoiceCollection[(int)Characters.dummy] = SfxCollectionID.VoiceDummy;
            characterToVoiceCollection[(int)Characters.eightBall] = SfxCollectionID.VoiceEightBall;
            characterToVoiceCollection[(int)Characters.eightBallBoss] = SfxCollectionID.VoiceEightBallBoss;
            characterToVoiceCollection[(int)Characters.frank] = SfxCollectionID.VoiceFrank;
            characterToVoiceCollection[(int) Characters.futureGirl] = SfxCollectionID.VoiceFutureGirl;
            characterToVoiceCollection[(int)Characters.girl1] = SfxCollectionID.VoiceGirl1;
            characterToVoiceCollection[(int)Characters.jetpackBoss] = SfxCollectionID.VoiceJetpackBoss;
            characterToVoiceCollection[(int)Characters.legendFace] = SfxCollectionID.VoiceLegendFace;
            characterToVoiceCollection[(int)Characters.medusa] = SfxCollectionID.VoiceMedusa;
            characterToVoiceCollection[(int)Characters.metalHead] = SfxCollectionID.VoiceMetalHead;
            characterToVoiceCollection[(int)Characters.prince] = SfxCollectionID.VoicePrince;
            characterToVoiceCollection[(int) Characters.pufferGirl] = SfxCollectionID.VoicePufferGirl;
            characterToVoiceCollection[(int)Characters.ringDude] = SfxCollectionID.VoiceRingDude;
            characterToVoiceCollection[(int)Characters.spaceGirl] = SfxCollectionID.VoiceSpaceGirl;
            characterToVoiceCollection[(int) Characters.wideKid] = SfxCollectionID.VoiceWideKid;
            characterToVoiceCollection[(int)Characters.headman] = SfxCollectionID.VoiceHeadman;
            characterToVoiceCollection[(int) Characters.headmanNoJetpack] = SfxCollectionID.VoiceHeadmanNoJetpack;
            characterToVoiceCollection[(int) Characters.metalHeadKidnapped] = SfxCollectionID.VoiceMetalHead;

            // alias
            characterToVoiceCollection[(int) Characters.skate] = SfxCollectionID.VoiceSkate;
            characterToVoiceCollection[(int) Characters.oldhead] = SfxCollectionID.VoiceOldhead;
            characterToVoiceCollection[(int) Characters.robot] = SfxCollectionID.VoiceRobot;
        }


        // CONSTS ----------------------------------------------------
        public const float defaultRandomPitchVariance = 0.05f;

        // volume fading
        private const float CONST_AudioLerpTime = 0.6f;

        // we need to use two references since when we enter a killzone and our gameplay object gets deactivated our audioManager would not be able to stop our coroutine so in order to stop it we use the behaviourObject of the audiomanager
        private MonoBehaviour startLowerVolumeRunner;
        /// <summary>
        /// Set when a fade starts and cleared when it finishes or is cancelled; used only to stop
        /// that fade.
        /// </summary>
        private MonoBehaviour endLowerVolumeRunner;

        /// <summary>
        /// Each handle is non-null while its fade runs. Start and Stop check them before starting,
        /// and each fade clears its own handle when it ends normally.
        /// </summary>
        private Coroutine startLowerVolumeCoroutine;
        private Coroutine endLowerVolumeCoroutine;

        /// <summary>
        /// Running forced-volume fade hosted on Core.Instance, or null when none is running.
        /// </summary>
        private Coroutine forcedVolumeCoroutine;

        /// <summary>
        /// Level that EndForcedVolume returns to.
        /// </summary>
        private float volumeBeforeForcedVolume;
        /// <summary>
        /// Forced-mode normal level; 0 marks forced mode as inactive, which every forced method
        /// checks first.
        /// </summary>
        private float normalVolumeDuringForcedVolume;
        /// <summary>
        /// Forced-mode lowered level; normally 20% of the normal level.
        /// </summary>
        private float loweredVolumeDuringForcedVolume;
        /// <summary>
        /// Level a lowering fade or direct recover returns to. The -1 start value is replaced by
        /// SetMusicVolume during construction.
        /// </summary>
        private float musicVolumeBeforeLowering = -1f;

        /// <summary>
        /// Factor for every temporary and forced lowering, so lowered music sits at 20% of its
        /// normal level.
        /// </summary>
        private float temporaryVolumePercentage = 0.2f;

        /// <summary>
        /// True while a lowering or restoring fade runs. It tells the next lowering not to capture
        /// a half-faded level as the restore target.
        /// </summary>
        private bool currentlyChangingVolume;

        /// <summary>
        /// Count of outstanding lowering requests, shared by the coroutine and direct variants;
        /// music is considered lowered while it is above 0.
        /// </summary>
        private int temporaryVolumeRequests;

        /// <summary>
        /// Caps read from the subsystem at construction and passed with every volume change on that
        /// channel.
        /// </summary>
        internal float masterAudioMaxVolume01Clamped;
        internal float musicAudioMaxVolume01Clamped;
        internal float sfxAudioMaxVolume01Clamped;

        /// <summary>
        /// True after construction, false after Dispose.
        /// </summary>
        internal bool initialized;

        private SfxLibrary sfxLibrary;
        /// <summary>
        /// Indexed by the numeric value of Characters.
        /// </summary>
        public SfxCollectionID[] characterToVoiceCollection;

        private AudioSettings audioSettings;
        private IAudioSubSystem audioSubSystem;

        private AudioSource[] audioSources; // holds a reference to all audiosources pool

        private AudioMixerGroup[] mixerGroups; // holds a reference to the mixer groups aka channels

        private IMusicPlayer musicPlayer;
        private IMusicLibraryPlayer musicLibraryPlayer;

        /// <summary>
        /// Capacity of ambienceColliders, so each probe handles at most five overlaps.
        /// </summary>
        private const int AmbienceZoneColliderCount = 5;

        private Collider[] ambienceColliders;
        
        /// <summary>
        /// Index 0 carries the base or from ambience and index 1 the fading-in to ambience; both
        /// must be non-null.
        /// </summary>
        private AudioSource[] ambienceAudioSources;

        /// <summary>
        /// Set only through SetActiveAudioListener; while null, AmbienceUpdate does nothing.
        /// </summary>
        private AudioListener activeAudioListener;

        private StageAmbience stageAmbience;
        /// <summary>
        /// Last from clip set by FadeAmbience or SetStageAudio, used to skip redundant
        /// full-ambience sets.
        /// </summary>
        private AudioClipID currentAmbienceClip;
        /// <summary>
        /// Priority of the winning zone, raised during AmbienceUpdate and reset to 0 when no zone
        /// or trigger is found.
        /// </summary>
        private int currentAmbienceZonePriority;
        /// <summary>
        /// Zone that last won, allowed to keep winning at its own priority.
        /// </summary>
        private AudioAmbienceZone currentAmbienceZone;

        // Looped audio sources currently playing. NOT the pool values
        private List<AudioSource> activeGameplayLoopingAudioSources;
    }
}
