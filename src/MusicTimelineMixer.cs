/*
 * Mixes timeline music clips with the music player's current stage track, using the two shared
 * audio sources on Core: the main music source and the blending source. Each frame, a clip at full
 * weight becomes the main music. Partly weighted clips are blended on whichever source already
 * holds them or is free, and any weight left over goes to the stage track, resumed at its saved
 * sample position. When no clip covers the music, or when the graph stops, the stage track (or the
 * track's end clip) becomes main again and the queue is reset.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
	public class MusicTimelineMixer : PlayableBehaviour
	{
		/// <summary>
		/// Buffers the track as current and clears the rest of the queue, but only if the track is
		/// not already current.
		/// </summary>
		internal static void PlayAsStageMusic(MusicTrack currentPlayingMusicTrack, MusicTrack musicTrack)
		{
			if (currentPlayingMusicTrack != musicTrack)
			{
				Core.Instance.AudioManager.MusicPlayer.AddAndBufferAsCurrentTrack(musicTrack);
				Core.Instance.AudioManager.MusicPlayer.ClearExceptCurrentTrack();
			}
		}

		internal static void SetMainMusicAudioSource(AudioSource source, MusicTrack musicTrack, bool playAsStageMusic, ref MusicTrack currentMainTrack, ref int stagePlaybackSamples)
		{
			// Stores the stage position only while none is stored; RevertToCurrentStageMusic
			// resets it to 0 afterwards.
			if (stagePlaybackSamples == 0)
			{
				stagePlaybackSamples = Core.Instance.musicAudioSource.timeSamples;
			}
			// The chosen source becomes main, and the old main source is demoted to blending and
			// stopped if it was playing.
			if (Core.Instance.musicAudioSource != source)
			{
				AudioSource musicAudioSource = Core.Instance.musicAudioSource;
				Core.Instance.musicAudioSource = source;
				Core.Instance.musicBlendingAudioSource = musicAudioSource;
				if (musicAudioSource.isPlaying)
				{
					musicAudioSource.Stop();
					musicAudioSource.clip = null;
				}
			}
			MusicPlayer musicPlayer = (MusicPlayer)Core.Instance.AudioManager.MusicPlayer;
			musicPlayer.SetAudioSource(source);
			source.volume = 1f;
			currentMainTrack = musicTrack;
			if (playAsStageMusic)
			{
				MusicTimelineMixer.PlayAsStageMusic(musicPlayer.GetMusicTrack(musicPlayer.CurrentTrackIndex), musicTrack);
			}
		}

		internal static bool IsPlayingOnSource(AudioSource source, AudioClip clip)
		{
			// While the application lacks focus, a source that holds the clip counts as playing
			// whatever isPlaying says.
			return source.clip == clip && (source.isPlaying || !Application.isFocused);
		}

		internal static void PlayClipOnAudioSource(AudioSource source, AudioClip audioClip, int playbackSamples)
		{
			source.clip = audioClip;
			// An offset past the clip's end starts from 0; for example, 120000 on a 100000-sample
			// clip plays from the start.
			source.timeSamples = ((playbackSamples < audioClip.samples) ? playbackSamples : 0);
			source.Play();
		}

		internal static void BlendClipOnAvailableSource(AudioSource source0, AudioSource source1, float volume, MusicTrack musicTrack, MusicTrack currentMainTrack, int playbackSamples = 0)
		{
			AudioSource audioSource = null;
			bool needsStart = false;
			// Reuses a source that already holds the clip; otherwise uses source1 when source0 is
			// playing the main track, and source0 in all other cases.
			if (MusicTimelineMixer.IsPlayingOnSource(source0, musicTrack.AudioClip))
			{
				audioSource = source0;
				needsStart = !audioSource.isPlaying;
			}
			else if (MusicTimelineMixer.IsPlayingOnSource(source1, musicTrack.AudioClip))
			{
				audioSource = source1;
				needsStart = !audioSource.isPlaying;
			}
			else
			{
				audioSource = ((source0.isPlaying && source0.clip == currentMainTrack.AudioClip) ? source1 : source0);
				needsStart = true;
			}
			if (needsStart)
			{
				MusicTimelineMixer.PlayClipOnAudioSource(audioSource, musicTrack.AudioClip, playbackSamples);
			}
			audioSource.volume = volume;
		}

		internal static void PlayAndSetMainMusic(AudioSource source0, AudioSource source1, MusicTrack musicTrack, ref MusicTrack currentMainTrack, int playbackSamples, bool playAsStageMusic, ref int stagePlaybackSamples)
		{
			AudioSource audioSource = source0;
			// Checks source0 first and then source1. If neither holds the clip, it starts on
			// source0 when source0 is idle, otherwise on source1, and that source becomes main.
			if (!MusicTimelineMixer.IsPlayingOnSource(audioSource, musicTrack.AudioClip))
			{
				audioSource = source1;
				if (!MusicTimelineMixer.IsPlayingOnSource(audioSource, musicTrack.AudioClip))
				{
					if (!source0.isPlaying)
					{
						audioSource = source0;
						MusicTimelineMixer.PlayClipOnAudioSource(audioSource, musicTrack.AudioClip, playbackSamples);
					}
					else
					{
						MusicTimelineMixer.PlayClipOnAudioSource(audioSource, musicTrack.AudioClip, playbackSamples);
					}
				}
			}
			MusicTimelineMixer.SetMainMusicAudioSource(audioSource, musicTrack, playAsStageMusic, ref currentMainTrack, ref stagePlaybackSamples);
		}

		public override void ProcessFrame(Playable playable, FrameData info, object playerData)
		{
			// coveringWeight sums the weights of clips that replace the stage music; a clip on the current
			// stage track adds nothing, because its weight is subtracted and then added.
			int inputCount = playable.GetInputCount<Playable>();
			IMusicPlayer musicPlayer = Core.Instance.AudioManager.MusicPlayer;
			MusicTrack musicTrack = musicPlayer.GetMusicTrack(musicPlayer.CurrentTrackIndex);
			float coveringWeight = 0f;
			for (int i = 0; i < inputCount; i++)
			{
				float inputWeight = playable.GetInputWeight<Playable>(i);
				MusicTimelineBehaviour behaviour = ((ScriptPlayable<MusicTimelineBehaviour>)playable.GetInput<Playable>(i)).GetBehaviour();
				if (inputWeight >= 1f)
				{
					MusicTimelineMixer.PlayAndSetMainMusic(Core.Instance.musicAudioSource, Core.Instance.musicBlendingAudioSource, behaviour.clip.musicTrack, ref this.currentMainTrack, behaviour.clip.playbackSamples, behaviour.clip.playAsStageMusic, ref this.stagePlaybackSamples);
				}
				else if (inputWeight > 0f)
				{
					// Example: a stage-track clip at 0.5 adds 0, and another track's clip at 0.4
					// adds 0.4, so coveringWeight is 0.4 and the stage music gets 0.6 below.
					if (musicTrack == behaviour.clip.musicTrack)
					{
						coveringWeight -= inputWeight;
					}
					MusicTimelineMixer.BlendClipOnAvailableSource(Core.Instance.musicAudioSource, Core.Instance.musicBlendingAudioSource, inputWeight, behaviour.clip.musicTrack, this.currentMainTrack, behaviour.clip.playbackSamples);
				}
				coveringWeight += inputWeight;
			}
			// Read again because a full-weight clip played as stage music may have changed the
			// player's current track during the loop.
			musicTrack = musicPlayer.GetMusicTrack(musicPlayer.CurrentTrackIndex);
			if (coveringWeight == 0f)
			{
				MusicTimelineMixer.RevertToCurrentStageMusic(musicTrack, ref this.currentMainTrack, ref this.stagePlaybackSamples);
				return;
			}
			if (coveringWeight < 1f)
			{
				float stageWeight = 1f - coveringWeight;
				AudioSource musicAudioSource = Core.Instance.musicAudioSource;
				// The leftover weight is blended in only when the main source is not already
				// playing the stage track.
				if (!musicAudioSource.isPlaying || !MusicTimelineMixer.IsPlayingOnSource(musicAudioSource, musicTrack.AudioClip))
				{
					MusicTimelineMixer.BlendClipOnAvailableSource(musicAudioSource, Core.Instance.musicBlendingAudioSource, stageWeight, musicTrack, this.currentMainTrack, this.stagePlaybackSamples);
				}
			}
		}

		internal static void RevertToCurrentStageMusic(MusicTrack currentStageTrack, ref MusicTrack currentMainTrack, ref int playbackSamples)
		{
			// The same variable is passed by value as the start position and by ref as the stored
			// position, so the start is taken before any write. Clearing it afterwards lets the
			// next takeover record a fresh position.
			MusicTimelineMixer.PlayAndSetMainMusic(Core.Instance.musicAudioSource, Core.Instance.musicBlendingAudioSource, currentStageTrack, ref currentMainTrack, playbackSamples, true, ref playbackSamples);
			Core.Instance.AudioManager.MusicPlayer.ClearExceptCurrentTrack();
			playbackSamples = 0;
		}

		public override void OnGraphStop(Playable playable)
		{
			base.OnGraphStop(playable);
			IMusicPlayer musicPlayer = Core.Instance.AudioManager.MusicPlayer;
			MusicTrack musicTrack = musicPlayer.GetMusicTrack(musicPlayer.CurrentTrackIndex);
			bool usedEndClip = false;
			if (musicTrack != null)
			{
				// With an end clip, its track becomes the stage music, starting at the clip's
				// offset unless it is already the main track.
				if (this.clipToUseAsstageMusicAtEnd != null)
				{
					musicTrack = this.clipToUseAsstageMusicAtEnd.musicTrack;
					usedEndClip = true;
					if (this.currentMainTrack != musicTrack)
					{
						this.stagePlaybackSamples = this.clipToUseAsstageMusicAtEnd.playbackSamples;
					}
				}
				MusicTimelineMixer.RevertToCurrentStageMusic(musicTrack, ref this.currentMainTrack, ref this.stagePlaybackSamples);
			}
			// The queue is rebuilt for the stage unless the end clip has refreshMusicQueue turned
			// off.
			if (!usedEndClip || (usedEndClip && this.clipToUseAsstageMusicAtEnd.refreshMusicQueue))
			{
				musicPlayer.RefreshMusicQueueForStage(Core.Instance.chapterMusic, musicTrack, Core.Instance.BaseModule.CurrentStage);
			}
		}

		/// <summary>
		/// The track this mixer most recently made main; blending avoids taking the source that
		/// plays it.
		/// </summary>
		internal MusicTrack currentMainTrack;

		internal MusicTimelineClip clipToUseAsstageMusicAtEnd;

		/// <summary>
		/// Stage music position saved when a timeline clip first takes over, and used to resume the
		/// stage music.
		/// </summary>
		internal int stagePlaybackSamples;
	}
}
