/*
 * Holds the user's video options with their defaults, resolves the effective resolution, and saves
 * and loads every option as a fixed binary sequence. Write puts a version int first, stores the
 * fullscreen and anisotropic modes as enum names and the three shadow enums as ints. Read consumes
 * the same fields in the same order, so the two methods have to change together.
 * GetShadowsQualityPreset copies the five shadow fields into a struct.
 */
using System;
using System.IO;
using UnityEngine;

namespace Reptile
{
    /// <summary>
    /// Holds information about the Settings chosen by the user for video
    /// </summary>
    public class VideoSettings : ISaveable
    {
        /// <summary>
        /// Written first by Write; Read accepts any stored version at or above this value.
        /// </summary>
        private const int VIDEO_SETTINGS_VERSION = 0;
        
        public int vSyncCount = 1; //Global VSync defaults to 1
        public int antiAliasing = 4; //4x MSAA. Forward Rendering supports 0, 2, 4, or 8 samples
        public AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.Enable;
        public int shadows = 3;
        public float shadowDistance = 500.0f; //500 as the max shadow distance
        public float lodDistance = 2f; //Unity defaults this to 2
        public ShadowResolution shadowResolution = ShadowResolution.VeryHigh;
        public ShadowQuality shadowQuality = ShadowQuality.All;
        public ShadowmaskMode shadowmaskMode = ShadowmaskMode.DistanceShadowmask;
        public int shadowCascades = 4;

        public FullScreenMode fullScreenMode;
        Resolution resolution;
        public int qualityPreset;

        // Use these getters and setters for width and height to avoid 
        // confusion with unity resolution order not being the same as unity INI order
        public int ResolutionHeight => GetResolution().height;
        public int ResolutionWidth => GetResolution().width;

        /// <summary>
        /// An unset resolution, such as the default 0×0 struct before any SetResolution or Read,
        /// falls back to Screen.currentResolution, while a stored 1920×1080 is returned as it is.
        /// </summary>
        public Resolution GetResolution()
        {
            var currentResolution = resolution;
            if (currentResolution.height == 0 || currentResolution.width == 0)
            {
                currentResolution = Screen.currentResolution;
            }
            return currentResolution;
        }

        public void SetResolution(Resolution resolution)
        {
            this.resolution = resolution;
        }

        /// <summary>
        /// Changes only the width and height of the stored struct and keeps its refresh rate.
        /// </summary>
        public void SetResolutionDimensions(int width, int height)
        {
            resolution.width = width;
            resolution.height = height;
        }

        public struct ShadowsQualityPreset
        {
            public float shadowDistance;
            public ShadowResolution shadowResolution;
            public ShadowQuality shadowQuality;
            public ShadowmaskMode shadowmaskMode;
            public int shadowCascades;
        }

        public ShadowsQualityPreset GetShadowsQualityPreset() => new ShadowsQualityPreset
        {
            shadowDistance = shadowDistance,
            shadowResolution = shadowResolution,
            shadowQuality = shadowQuality,
            shadowmaskMode = shadowmaskMode,
            shadowCascades = shadowCascades
        };

        public void Write(BinaryWriter writer)
        {
            writer.Write(VIDEO_SETTINGS_VERSION);
            writer.Write(fullScreenMode.ToString());
            // Height is written before width, here and in Read, and the refresh rate follows them.
            writer.Write(resolution.height);
            writer.Write(resolution.width);
            writer.Write(resolution.refreshRate);
            writer.Write(vSyncCount);
            writer.Write(qualityPreset);
            writer.Write(antiAliasing);
            writer.Write(anisotropicFiltering.ToString());
            writer.Write(shadows);
            writer.Write(shadowDistance);
            writer.Write(lodDistance);
            writer.Write((int) shadowResolution);
            writer.Write((int) shadowQuality);
            writer.Write((int) shadowmaskMode);
            writer.Write(shadowCascades);

        }

        public void Read(BinaryReader reader)
        {
            int settingsVersion = reader.ReadInt32();

           // A stored version below 0 skips every field, leaving the current values untouched and
           // the remaining bytes unread.
           if(settingsVersion >= VIDEO_SETTINGS_VERSION)
            {
                // Enum.Parse throws ArgumentException if the stored name is not a FullScreenMode
                // member; the same holds for anisotropic filtering below.
                fullScreenMode = (FullScreenMode)Enum.Parse(typeof(FullScreenMode), reader.ReadString());
                resolution = new Resolution();
                resolution.height = reader.ReadInt32();
                resolution.width = reader.ReadInt32();
                resolution.refreshRate = reader.ReadInt32();
                vSyncCount = reader.ReadInt32();
                qualityPreset = reader.ReadInt32();
                antiAliasing = reader.ReadInt32();
                anisotropicFiltering = (AnisotropicFiltering)Enum.Parse(typeof(AnisotropicFiltering), reader.ReadString());
                shadows = reader.ReadInt32();
                shadowDistance = reader.ReadSingle();
                lodDistance = reader.ReadSingle();
                // The shadow enums are cast back from ints without any check, so whatever int was
                // stored becomes the enum value.
                shadowResolution = (ShadowResolution)reader.ReadInt32();
                shadowQuality = (ShadowQuality)reader.ReadInt32();
                shadowmaskMode = (ShadowmaskMode)reader.ReadInt32();
                shadowCascades = reader.ReadInt32();
            }
        }
    }
}
