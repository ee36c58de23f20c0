/*
 * Checks that audio settings reach the mixer as decibel volumes per channel. The master level is
 * read right after boot, then master, music and sfx are edited in the save's settings and pushed
 * with SetUserSettings. Each channel's exposed mixer parameter is then read back. xUnit builds a
 * fresh GameSession per test and disposes it afterwards.
 */
using System;
using Reptile;
using UnityEngine.Audio;
using Xunit;

namespace Reptile.Tests
{
    public class AudioTests : IDisposable
    {
        private readonly GameSession game = new GameSession();

        public void Dispose()
        {
            game.Dispose();
        }

        private static float? Decibels(AudioChannelID channel)
        {
            // Every channel is read from the master channel's mixer, through a parameter named
            // after the channel plus "Volume"; GetFloat failing to find it gives null.
            AudioMixer mixer = Core.Instance.AudioSubSystem.GetAudioChannel(AudioChannelID.Master).audioMixer;
            return mixer.GetFloat(channel + "Volume", out float value) ? value : null;
        }

        [Fact]
        public void AudioSettingsBecomeMixerVolumesPerChannel()
        {
            game.Boot();
            // A linear 0.5 maps to 20·log10(0.5), about -6.021 dB; the 3 is the number of decimals
            // compared.
            Assert.Equal(20f * MathF.Log10(0.5f), Decibels(AudioChannelID.Master).Value, 3);
            game.Login();

            AudioSettings settings = GameSession.Saves.Settings.audioSettings;
            settings.masterVolume = 0.8f;
            settings.musicVolume = 0.25f;
            settings.sfxVolume = 0f;
            // The assertions below rely on this call to push the edited fields, e.g. 0.8 to about
            // -1.938 dB and 0.25 to about -12.041 dB.
            Core.Instance.Platform.User.SetUserSettings();

            Assert.Equal(20f * MathF.Log10(0.8f), Decibels(AudioChannelID.Master).Value, 3);
            Assert.Equal(20f * MathF.Log10(0.25f), Decibels(AudioChannelID.Music).Value, 3);
            // Silence is floored at -80 dB rather than minus infinity.
            Assert.Equal(-80f, Decibels(AudioChannelID.Sfx).Value, 3);
            // No VoicesVolume parameter is found, so null is expected.
            Assert.Null(Decibels(AudioChannelID.Voices));
        }
    }
}
