/*
 * Routes audio sources to mixer groups chosen by AudioChannelID and converts channel volumes
 * between a linear scale and the mixer's decibel parameters. The constructor scans the mixer once
 * and keeps each group whose name parses as an AudioChannelID. With each group it stores the
 * exposed parameter name made by appending "Volume", so the group "Master" is read and written
 * through "MasterVolume". Ids with no matching group yield a null group and a null parameter name.
 * After Dispose both dictionaries are null and every lookup throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Reptile
{
	public class AudioSubSystem : IAudioSubSystem, IDisposable
	{
		public AudioSubSystem(ref AudioMixer masterAudioMixer, Assets assets)
		{
			this.masterAudioMixer = masterAudioMixer;
			this.GenerateAudioMixerGroupDictionary();
		}

		public void Dispose()
		{
			this.masterAudioMixer = null;
			this.audioMixerGroupDictionary = null;
			this.audioMixerChannelIdVolumeDescriptions = null;
		}

		public AudioMixerGroup GetAudioChannel(AudioChannelID audioChannelID)
		{
			return this.FindAudioChannel(audioChannelID);
		}

		public void AddAudioSourceToAudioChannel(AudioSource audioSource, AudioChannelID audioChannelID)
		{
			audioSource.outputAudioMixerGroup = this.GetAudioChannel(audioChannelID);
		}

		private void GenerateAudioMixerGroupDictionary()
		{
			AudioMixerGroup[] groups = this.masterAudioMixer.FindMatchingGroups(AudioChannelID.Master.ToString());
			this.audioMixerGroupDictionary = new Dictionary<AudioChannelID, AudioMixerGroup>(default(AudioSubSystem.AudioChannelIDComparer));
			this.audioMixerChannelIdVolumeDescriptions = new Dictionary<AudioChannelID, string>(default(AudioSubSystem.AudioChannelIDComparer));
			AudioChannelID audioChannelID = AudioChannelID.NONE;
			for (int i = 0; i < groups.Length; i++)
			{
				// Group names that are not AudioChannelID members are skipped; Enum.TryParse also
				// accepts numeric text, and two groups resolving to the same id make
				// Dictionary.Add throw.
				if (Enum.TryParse<AudioChannelID>(groups[i].name, out audioChannelID))
				{
					this.audioMixerGroupDictionary.Add(audioChannelID, groups[i]);
					this.audioMixerChannelIdVolumeDescriptions.Add(audioChannelID, groups[i].name + "Volume");
				}
			}
		}

		public float GetChannelVolumeScale(AudioChannelID audioChannelID, float volume01Clamped = 1f)
		{
			string audioChannelIDVolumeDescription = this.GetAudioChannelIDVolumeDescription(audioChannelID);
			float volumeDecibel = 0f;
			this.masterAudioMixer.GetFloat(audioChannelIDVolumeDescription, out volumeDecibel);
			return this.ConvertVolumeDecibelToVolume01(volumeDecibel, volume01Clamped);
		}

		private float ConvertVolumeDecibelToVolume01(float audioChannelVolumeDecibel, float volume01Clamped)
		{
			// Inverse of ConvertVolume01ToVolumeDecibel: 10^(dB/20) undoes the 20·log10 and the
			// division undoes the multiplication, so -6.02 dB with volume01Clamped 0.5 gives 0.5 /
			// 0.5 = 1. A volume01Clamped of 0 gives infinity.
			return Mathf.Pow(10f, audioChannelVolumeDecibel * 0.05f) / volume01Clamped;
		}

		public void SetChannelVolumeScale(AudioChannelID audioChannelID, float audioChannelVolume01, float volume01Clamped)
		{
			float value = this.ConvertVolume01ToVolumeDecibel(audioChannelVolume01, volume01Clamped);
			string audioChannelIDVolumeDescription = this.GetAudioChannelIDVolumeDescription(audioChannelID);
			this.masterAudioMixer.SetFloat(audioChannelIDVolumeDescription, value);
		}

		private float ConvertVolume01ToVolumeDecibel(float audioChannelVolume01, float volume01Clamped)
		{
			// Flooring at MIN_SCALING_VOLUME keeps Log10 away from zero; with volume01Clamped 1
			// the floor maps to -80 dB and 0.5 maps to about -6.02 dB.
			audioChannelVolume01 = Mathf.Max(audioChannelVolume01, 0.0001f);
			return Mathf.Log10(audioChannelVolume01 * volume01Clamped) * 20f;
		}

		private string GetAudioChannelIDVolumeDescription(AudioChannelID audioChannelID)
		{
			// Dictionary.TryGetValue overwrites result with null on a miss, so an unknown id
			// returns null rather than the empty string.
			string result = string.Empty;
			this.audioMixerChannelIdVolumeDescriptions.TryGetValue(audioChannelID, out result);
			return result;
		}

		private AudioMixerGroup FindAudioChannel(AudioChannelID audioChannelId)
		{
			AudioMixerGroup result = null;
			this.audioMixerGroupDictionary.TryGetValue(audioChannelId, out result);
			return result;
		}

		public const float MIN_SCALING_VOLUME = 0.0001f;

		public const string AUDIO_MIXER_MASTER_GROUP_NAME = "Master";

		private const string VOLUME_PARAMETER_AFFIX = "Volume";

		private const string AUDIO_MIXER_ASSETBUNDLE_NAME = "coreassets";

		private const string AUDIO_MIXER_NAME = "mastermixer";

		private AudioMixer masterAudioMixer;

		private Dictionary<AudioChannelID, AudioMixerGroup> audioMixerGroupDictionary;

		private Dictionary<AudioChannelID, string> audioMixerChannelIdVolumeDescriptions;

		/// <summary>
		/// Compares ids by value and hashes each by its underlying int.
		/// </summary>
		private struct AudioChannelIDComparer : IEqualityComparer<AudioChannelID>
		{
			public bool Equals(AudioChannelID x, AudioChannelID y)
			{
				return x == y;
			}

			public int GetHashCode(AudioChannelID obj)
			{
				return (int)obj;
			}
		}
	}
}
