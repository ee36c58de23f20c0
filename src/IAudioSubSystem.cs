/*
 * Disposable audio subsystem that maps channel IDs to Unity mixer groups and sets or reads a
 * volume scale for each channel.
 */
using System;
using Rewired;
using UnityEngine.Audio;

namespace Reptile
{
    public interface IAudioSubSystem : IDisposable
    {
        AudioMixerGroup GetAudioChannel(AudioChannelID audioChannelID);
        
        /// <summary>
        /// Takes both a scale and a volume already clamped to the 0 to 1 range.
        /// </summary>
        void SetChannelVolumeScale(AudioChannelID audioChannelID, float volumeScale, float volume01Clamped);

        /// <summary>
        /// When volume01Clamped is omitted it defaults to 1.
        /// </summary>
        float GetChannelVolumeScale(AudioChannelID audioChannelID, float volume01Clamped = 1f);
    }
}
