/*
 * Holds one VideoSettings object as the working copy and pushes it to Unity's Screen and
 * QualitySettings. Init stores the option lists and finds the custom quality preset.
 * InitializeVideoSettings then loads saved settings, fills the lists from the screen's resolutions
 * and from the values each built-in quality level uses, applies everything and takes a backup. The
 * Set*Option methods turn a menu index into a value and write it into the working copy only, so
 * Apply has to follow before anything changes. ApplyBackupVideoSettings rolls the quality fields
 * back to the backup. A built-in preset is applied as a whole quality level, while the custom
 * preset writes each cached field over the custom level.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace Reptile
{
	public class VideoSettingsManager
	{
		/// <summary>
		/// This must run first, because the apply, backup and option methods read the lists and the
		/// custom index stored here. It takes the first entry named VS_CUSTOM. If none matches, the
		/// index keeps its prior value, which is 0 on a new manager, so the first preset would
		/// count as custom.
		/// </summary>
		public void Init(VideoSettingsManager.AvailableVideoOptions allowedVideoOptionsForPlatform)
		{
			this.availableVideoOptions = allowedVideoOptionsForPlatform;
			for (int i = 0; i < this.availableVideoOptions.qualityPresets.Length; i++)
			{
				if (this.availableVideoOptions.qualityPresets[i].name.Equals("VS_CUSTOM"))
				{
					this.customQualityPresetInAvailableOptionsIndex = i;
					break;
				}
			}
		}

		/// <summary>
		/// The saved full-screen mode is replaced by the mode the screen is in now. Building the
		/// option lists switches the quality level preset by preset, so Apply must come after it to
		/// restore the chosen level. The backup taken last gives ApplyBackupVideoSettings a
		/// starting point.
		/// </summary>
		public void InitializeVideoSettings(VideoSettings videoSettings)
		{
			this.cachedVideoSettings = videoSettings;
			Resolution resolution = this.cachedVideoSettings.GetResolution();
			this.SetVideoSettingsFromPreset(this.cachedVideoSettings.qualityPreset);
			this.SetScreenVideoSettings(resolution, Screen.fullScreenMode);
			this.InitializeAvailableOptions();
			this.Apply();
			this.BackupVideoSettings();
		}

		/// <summary>
		/// This adopts the settings object that settingsData holds after its reset and pairs it
		/// with the last entry of Screen.resolutions, taken as the highest. An empty resolution
		/// list would throw there. The option lists and the backup are left as they were.
		/// </summary>
		public void ResetToDefault(SettingsData settingsData)
		{
			settingsData.ResetVideoSettings();
			this.cachedVideoSettings = settingsData.videoSettings;
			Resolution highestScreenResolution = this.GetHighestScreenResolution();
			this.SetVideoSettingsFromPreset(this.cachedVideoSettings.qualityPreset);
			this.SetScreenVideoSettings(highestScreenResolution, Screen.fullScreenMode);
			this.Apply();
		}

		public void Apply()
		{
			this.ApplyVideoSettings(this.cachedVideoSettings);
		}

		/// <summary>
		/// Only the quality fields are copied. Resolution and full-screen mode are not touched, so
		/// restoring a backup keeps whatever resolution and mode the working copy holds.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void CopyVideoSettings(VideoSettings source, VideoSettings destination)
		{
			destination.qualityPreset = source.qualityPreset;
			destination.vSyncCount = source.vSyncCount;
			destination.antiAliasing = source.antiAliasing;
			destination.anisotropicFiltering = source.anisotropicFiltering;
			destination.shadowDistance = source.shadowDistance;
			destination.shadowResolution = source.shadowResolution;
			destination.shadowQuality = source.shadowQuality;
			destination.shadowmaskMode = source.shadowmaskMode;
			destination.shadowCascades = source.shadowCascades;
			destination.lodDistance = source.lodDistance;
		}

		/// <summary>
		/// Returns the backed-up preset's position in the preset list, not its quality level. With
		/// the default levels 3, 2, 1, 0, 4, level 1 gives position 2, and a level not in the list
		/// gives 0.
		/// </summary>
		public int BackupVideoSettings()
		{
			this.CopyVideoSettings(this.cachedVideoSettings, this.tempVideoSettings);
			return this.FindCurrentIndexOf<int>(this.tempVideoSettings.qualityPreset, this.availableVideoOptions.qualityPresets);
		}

		public int ApplyBackupVideoSettings(int qualityPresetIndex)
		{
			// The restored values, preset included, come from the backup. The index passed in only
			// decides the return value, with -1 standing for the custom preset's position.
			int presetIndex = (qualityPresetIndex == -1) ? this.customQualityPresetInAvailableOptionsIndex : qualityPresetIndex;
			VideoSettingsManager.VideoOptionPair<int> videoOptionPair = this.availableVideoOptions.qualityPresets[presetIndex];
			this.CopyVideoSettings(this.tempVideoSettings, this.cachedVideoSettings);
			this.ApplyVideoSettings(this.cachedVideoSettings);
			return presetIndex;
		}

		/// <summary>
		/// Changing the screen applies the whole working copy, quality and vsync included, so any
		/// pending option edits take effect too.
		/// </summary>
		public void ApplyScreenResolution(Resolution resolution)
		{
			this.cachedVideoSettings.SetResolution(resolution);
			this.Apply();
		}

		public void ApplyFullScreenMode(FullScreenMode fullScreenMode)
		{
			this.cachedVideoSettings.fullScreenMode = fullScreenMode;
			this.Apply();
		}

		private void InitializeAvailableOptions()
		{
			this.RetrieveAvailableScreenOptions(ref this.availableVideoOptions);
			this.RetrieveAvailableOptionsFromPresets(ref this.availableVideoOptions);
		}

		/// <summary>
		/// Unity is switched to the given level first so that the copy below reads that level's
		/// values into the working copy. On the custom level, the working copy keeps its own
		/// values.
		/// </summary>
		private void SetVideoSettingsFromPreset(int qualityLevel)
		{
			QualitySettings.SetQualityLevel(qualityLevel);
			this.CopyQualitySettingsToCustom();
		}

		private void SetScreenVideoSettings(Resolution resolution, FullScreenMode fullScreenMode)
		{
			this.cachedVideoSettings.SetResolution(resolution);
			this.cachedVideoSettings.fullScreenMode = fullScreenMode;
		}

		/// <summary>
		/// VSync is set after the quality level because switching levels loads that level's own
		/// vSyncCount, which would otherwise override the chosen one.
		/// </summary>
		private void ApplyVideoSettings(VideoSettings videoSettings)
		{
			this.ApplyResolution(videoSettings);
			this.ApplyQualitySettings(videoSettings);
			this.ApplyVSync(videoSettings);
		}

		private void ApplyResolution(VideoSettings videoSettings)
		{
			Resolution resolution = videoSettings.GetResolution();
			Screen.SetResolution(resolution.width, resolution.height, videoSettings.fullScreenMode);
		}

		private void ApplyVSync(VideoSettings videoSettings)
		{
			QualitySettings.vSyncCount = videoSettings.vSyncCount;
		}

		/// <summary>
		/// A built-in preset is applied as its whole quality level. For the custom preset, the
		/// custom level is loaded first and each cached field is then written over it, since
		/// loading a level would reset fields set before it.
		/// </summary>
		private void ApplyQualitySettings(VideoSettings videoSettings)
		{
			if (videoSettings.qualityPreset != this.availableVideoOptions.qualityPresets[this.customQualityPresetInAvailableOptionsIndex].option)
			{
				QualitySettings.SetQualityLevel(videoSettings.qualityPreset);
				return;
			}
			QualitySettings.SetQualityLevel(this.availableVideoOptions.qualityPresets[this.customQualityPresetInAvailableOptionsIndex].option);
			QualitySettings.antiAliasing = videoSettings.antiAliasing;
			QualitySettings.anisotropicFiltering = videoSettings.anisotropicFiltering;
			QualitySettings.shadowDistance = videoSettings.shadowDistance;
			QualitySettings.shadowResolution = videoSettings.shadowResolution;
			QualitySettings.shadows = videoSettings.shadowQuality;
			QualitySettings.shadowmaskMode = videoSettings.shadowmaskMode;
			QualitySettings.shadowCascades = videoSettings.shadowCascades;
			QualitySettings.lodBias = videoSettings.lodDistance;
		}

		/// <summary>
		/// Copies the live quality values into the working copy, so that choosing the custom preset
		/// starts from the last built-in preset's values. While the custom level is active it
		/// returns at once, which leaves hand-picked values in place.
		/// </summary>
		public void CopyQualitySettingsToCustom()
		{
			if (QualitySettings.GetQualityLevel() == this.availableVideoOptions.qualityPresets[this.customQualityPresetInAvailableOptionsIndex].option)
			{
				return;
			}
			this.cachedVideoSettings.antiAliasing = QualitySettings.antiAliasing;
			this.cachedVideoSettings.anisotropicFiltering = QualitySettings.anisotropicFiltering;
			this.cachedVideoSettings.shadowDistance = QualitySettings.shadowDistance;
			this.cachedVideoSettings.shadowResolution = QualitySettings.shadowResolution;
			this.cachedVideoSettings.shadowQuality = QualitySettings.shadows;
			this.cachedVideoSettings.shadowmaskMode = QualitySettings.shadowmaskMode;
			this.cachedVideoSettings.shadowCascades = QualitySettings.shadowCascades;
			this.cachedVideoSettings.lodDistance = QualitySettings.lodBias;
		}

		/// <summary>
		/// This is a linear search by Equals. A missing value, or an empty list, yields 0 rather
		/// than -1, so callers always get an index, though for an empty list that index points at
		/// no entry.
		/// </summary>
		private int FindCurrentIndexOf<T>(T currentSettingValue, VideoSettingsManager.VideoOptionPair<T>[] videoOptionPairs)
		{
			for (int i = 0; i < videoOptionPairs.Length; i++)
			{
				if (videoOptionPairs[i].option.Equals(currentSettingValue))
				{
					return i;
				}
			}
			return 0;
		}

		/// <summary>
		/// The name is read at the found index, so an empty option list throws here.
		/// </summary>
		private void SetVideoSettingInfo<T>(ref VideoSettingsManager.VideoSettingInfo<T> infoToSet, T currentValue, VideoSettingsManager.VideoOptionPair<T>[] videoOptionPairs)
		{
			VideoSettingsManager.VideoSettingInfo<T> videoSettingInfo;
			int foundIndex = this.FindCurrentIndexOf<T>(currentValue, videoOptionPairs);
			videoSettingInfo.currentIndex = foundIndex;
			videoSettingInfo.maxOptions = videoOptionPairs.Length;
			videoSettingInfo.name = videoOptionPairs[foundIndex].name;
			infoToSet = videoSettingInfo;
		}

		/// <summary>
		/// Describes the current choice for each menu row. With a built-in preset, the quality rows
		/// are matched against the live QualitySettings, since those hold the preset's values. With
		/// the custom preset, they are matched against the working copy. Values not in a list show
		/// as entry 0. Call this after InitializeVideoSettings, because before it the resolution,
		/// anti-aliasing, shadow and LOD lists are empty and the lookup throws.
		/// </summary>
		internal VideoSettingsManager.VideoSettingsSet GetVideoSettingsInitialSet()
		{
			VideoSettingsManager.VideoSettingsSet result = default(VideoSettingsManager.VideoSettingsSet);
			this.SetVideoSettingInfo<FullScreenMode>(ref result.fullScreenMode, this.cachedVideoSettings.fullScreenMode, this.availableVideoOptions.fullScreenModes);
			this.SetVideoSettingInfo<Resolution>(ref result.resolution, this.cachedVideoSettings.GetResolution(), this.availableVideoOptions.resolutions);
			this.SetVideoSettingInfo<int>(ref result.vSync, this.cachedVideoSettings.vSyncCount, this.availableVideoOptions.vSync);
			this.SetVideoSettingInfo<int>(ref result.qualityPreset, this.cachedVideoSettings.qualityPreset, this.availableVideoOptions.qualityPresets);
			if (this.cachedVideoSettings.qualityPreset != this.availableVideoOptions.qualityPresets[this.customQualityPresetInAvailableOptionsIndex].option)
			{
				this.SetVideoSettingInfo<int>(ref result.antiAliasing, QualitySettings.antiAliasing, this.availableVideoOptions.antiAliasing);
				this.SetVideoSettingInfo<AnisotropicFiltering>(ref result.anisotropicFiltering, QualitySettings.anisotropicFiltering, this.availableVideoOptions.anisotropicFiltering);
				this.SetVideoSettingInfo<VideoSettings.ShadowsQualityPreset>(ref result.shadows, this.GetShadowPresetFromQualitySettings(), this.availableVideoOptions.shadows);
				this.SetVideoSettingInfo<float>(ref result.lodDistance, QualitySettings.lodBias, this.availableVideoOptions.lodDistances);
			}
			else
			{
				this.SetVideoSettingInfo<int>(ref result.antiAliasing, this.cachedVideoSettings.antiAliasing, this.availableVideoOptions.antiAliasing);
				this.SetVideoSettingInfo<AnisotropicFiltering>(ref result.anisotropicFiltering, this.cachedVideoSettings.anisotropicFiltering, this.availableVideoOptions.anisotropicFiltering);
				this.SetVideoSettingInfo<VideoSettings.ShadowsQualityPreset>(ref result.shadows, this.cachedVideoSettings.GetShadowsQualityPreset(), this.availableVideoOptions.shadows);
				this.SetVideoSettingInfo<float>(ref result.lodDistance, this.cachedVideoSettings.lodDistance, this.availableVideoOptions.lodDistances);
			}
			return result;
		}

		/// <summary>
		/// An index outside the list falls back to entry 0. For example, index 7 or -1 on five
		/// presets both return the first preset. An empty list still throws.
		/// </summary>
		private VideoSettingsManager.VideoOptionPair<T> GetOptionPair<T>(VideoSettingsManager.VideoOptionPair<T>[] availableVideoOptionsForSetting, int index)
		{
			if (index < 0 || index >= availableVideoOptionsForSetting.Length)
			{
				index = 0;
			}
			return availableVideoOptionsForSetting[index];
		}

		public VideoSettingsManager.VideoOptionPair<FullScreenMode> GetFullscreenOption(int index)
		{
			return this.GetOptionPair<FullScreenMode>(this.availableVideoOptions.fullScreenModes, index);
		}

		public VideoSettingsManager.VideoOptionPair<Resolution> GetResolutionOption(int index)
		{
			return this.GetOptionPair<Resolution>(this.availableVideoOptions.resolutions, index);
		}

		/// <summary>
		/// Like the other Set*Option methods, this only edits the working copy. Nothing changes on
		/// screen until Apply runs.
		/// </summary>
		public VideoSettingsManager.VideoOptionPair<int> SetVSyncOption(int index)
		{
			VideoSettingsManager.VideoOptionPair<int> optionPair = this.GetOptionPair<int>(this.availableVideoOptions.vSync, index);
			this.cachedVideoSettings.vSyncCount = optionPair.option;
			return optionPair;
		}

		public VideoSettingsManager.VideoOptionPair<int> SetQualityOption(int index)
		{
			// -1 selects the custom preset by position, as in ApplyBackupVideoSettings.
			if (index == -1)
			{
				index = this.customQualityPresetInAvailableOptionsIndex;
			}
			VideoSettingsManager.VideoOptionPair<int> optionPair = this.GetOptionPair<int>(this.availableVideoOptions.qualityPresets, index);
			this.cachedVideoSettings.qualityPreset = optionPair.option;
			return optionPair;
		}

		public VideoSettingsManager.VideoOptionPair<int> SetAntiAliasingOption(int index)
		{
			VideoSettingsManager.VideoOptionPair<int> optionPair = this.GetOptionPair<int>(this.availableVideoOptions.antiAliasing, index);
			this.cachedVideoSettings.antiAliasing = optionPair.option;
			return optionPair;
		}

		public VideoSettingsManager.VideoOptionPair<AnisotropicFiltering> SetAnisotropicFilteringOption(int index)
		{
			VideoSettingsManager.VideoOptionPair<AnisotropicFiltering> optionPair = this.GetOptionPair<AnisotropicFiltering>(this.availableVideoOptions.anisotropicFiltering, index);
			this.cachedVideoSettings.anisotropicFiltering = optionPair.option;
			return optionPair;
		}

		/// <summary>
		/// One shadow entry sets all five shadow fields together, so the shadow row moves them as a
		/// set.
		/// </summary>
		public VideoSettingsManager.VideoOptionPair<VideoSettings.ShadowsQualityPreset> SetShadowsOption(int index)
		{
			VideoSettingsManager.VideoOptionPair<VideoSettings.ShadowsQualityPreset> optionPair = this.GetOptionPair<VideoSettings.ShadowsQualityPreset>(this.availableVideoOptions.shadows, index);
			this.cachedVideoSettings.shadowDistance = optionPair.option.shadowDistance;
			this.cachedVideoSettings.shadowResolution = optionPair.option.shadowResolution;
			this.cachedVideoSettings.shadowQuality = optionPair.option.shadowQuality;
			this.cachedVideoSettings.shadowmaskMode = optionPair.option.shadowmaskMode;
			this.cachedVideoSettings.shadowCascades = optionPair.option.shadowCascades;
			return optionPair;
		}

		public VideoSettingsManager.VideoOptionPair<float> SetLODDistanceOption(int index)
		{
			VideoSettingsManager.VideoOptionPair<float> optionPair = this.GetOptionPair<float>(this.availableVideoOptions.lodDistances, index);
			this.cachedVideoSettings.lodDistance = optionPair.option;
			return optionPair;
		}

		private VideoSettings.ShadowsQualityPreset GetShadowPresetFromQualitySettings()
		{
			return new VideoSettings.ShadowsQualityPreset
			{
				shadowDistance = QualitySettings.shadowDistance,
				shadowResolution = QualitySettings.shadowResolution,
				shadowQuality = QualitySettings.shadows,
				shadowmaskMode = QualitySettings.shadowmaskMode,
				shadowCascades = QualitySettings.shadowCascades
			};
		}

		/// <summary>
		/// The empty lists here are filled at runtime: resolutions from the screen, and the others
		/// from the quality levels. Preset entries run from level 3 down to 0, then level 4 for
		/// custom, whose name must be VS_CUSTOM for Init to find it. The anisotropic entries are
		/// not in ascending order, and AddToArray assumes ascending order, so they stay consistent
		/// only while the levels use none but these three values.
		/// </summary>
		public static VideoSettingsManager.AvailableVideoOptions GetDefaultAvailableVideoOptions()
		{
			return new VideoSettingsManager.AvailableVideoOptions
			{
				fullScreenModes = new VideoSettingsManager.VideoOptionPair<FullScreenMode>[]
				{
					new VideoSettingsManager.VideoOptionPair<FullScreenMode>(FullScreenMode.ExclusiveFullScreen, "VS_FULLSCREEN_EXCLUSIVE"),
					new VideoSettingsManager.VideoOptionPair<FullScreenMode>(FullScreenMode.FullScreenWindow, "VS_FULLSCREEN_FULLWINDOW"),
					new VideoSettingsManager.VideoOptionPair<FullScreenMode>(FullScreenMode.Windowed, "VS_FULLSCREEN_WINDOWED"),
					new VideoSettingsManager.VideoOptionPair<FullScreenMode>(FullScreenMode.MaximizedWindow, "VS_FULLSCREEN_MAXIMIZEDWINDOW")
				},
				resolutions = new VideoSettingsManager.VideoOptionPair<Resolution>[0],
				vSync = new VideoSettingsManager.VideoOptionPair<int>[]
				{
					new VideoSettingsManager.VideoOptionPair<int>(0, "SETTINGS_OFF"),
					new VideoSettingsManager.VideoOptionPair<int>(1, "SETTINGS_ON")
				},
				qualityPresets = new VideoSettingsManager.VideoOptionPair<int>[]
				{
					new VideoSettingsManager.VideoOptionPair<int>(3, "VS_GENERIC_0"),
					new VideoSettingsManager.VideoOptionPair<int>(2, "VS_GENERIC_1"),
					new VideoSettingsManager.VideoOptionPair<int>(1, "VS_GENERIC_2"),
					new VideoSettingsManager.VideoOptionPair<int>(0, "VS_GENERIC_3"),
					new VideoSettingsManager.VideoOptionPair<int>(4, "VS_CUSTOM")
				},
				antiAliasing = new VideoSettingsManager.VideoOptionPair<int>[0],
				anisotropicFiltering = new VideoSettingsManager.VideoOptionPair<AnisotropicFiltering>[]
				{
					new VideoSettingsManager.VideoOptionPair<AnisotropicFiltering>(AnisotropicFiltering.Enable, "TXT_ENABLED"),
					new VideoSettingsManager.VideoOptionPair<AnisotropicFiltering>(AnisotropicFiltering.Disable, "TXT_DISABLED"),
					new VideoSettingsManager.VideoOptionPair<AnisotropicFiltering>(AnisotropicFiltering.ForceEnable, "TXT_FORCED")
				},
				shadows = new VideoSettingsManager.VideoOptionPair<VideoSettings.ShadowsQualityPreset>[0],
				lodDistances = new VideoSettingsManager.VideoOptionPair<float>[0]
			};
		}

		/// <summary>
		/// Lists every mode that Screen.resolutions reports, in its order, labelled width x height,
		/// such as 1920x1080. The refresh rate is not in the label, so modes that differ only in
		/// refresh rate share one label.
		/// </summary>
		private void RetrieveAvailableScreenOptions(ref VideoSettingsManager.AvailableVideoOptions availableVideoOptions)
		{
			Resolution[] resolutions = Screen.resolutions;
			int resolutionCount = resolutions.Length;
			VideoSettingsManager.VideoOptionPair<Resolution>[] resolutionPairs = new VideoSettingsManager.VideoOptionPair<Resolution>[resolutionCount];
			for (int i = 0; i < resolutionCount; i++)
			{
				Resolution resolution = resolutions[i];
				resolutionPairs[i].option = resolution;
				resolutionPairs[i].name = string.Format("{0}x{1}", resolution.width, resolution.height);
			}
			availableVideoOptions.resolutions = resolutionPairs;
		}

		private Resolution GetHighestScreenResolution()
		{
			Resolution[] resolutions = Screen.resolutions;
			return resolutions[resolutions.Length - 1];
		}

		/// <summary>
		/// Switches to each built-in level, starting from the last list entry and skipping custom,
		/// without expensive changes. It harvests each level's vsync, anti-aliasing, anisotropic,
		/// LOD and shadow values into the lists. It leaves Unity on the level of the first
		/// non-custom entry, which is why Apply must follow.
		/// </summary>
		private void RetrieveAvailableOptionsFromPresets(ref VideoSettingsManager.AvailableVideoOptions availableVideoOptions)
		{
			VideoSettingsManager.AvailableVideoOptions optionsCopy = availableVideoOptions;
			for (int i = optionsCopy.qualityPresets.Length - 1; i >= 0; i--)
			{
				if (i != this.customQualityPresetInAvailableOptionsIndex)
				{
					QualitySettings.SetQualityLevel(optionsCopy.qualityPresets[i].option, false);
					this.CheckAndAddOption<int>(ref optionsCopy.vSync, QualitySettings.vSyncCount, new VideoSettingsManager.CompareOptions<int>(this.CompareIntegerOptionsForSmaller), false, "VS_GENERIC_");
					this.CheckAndAddOption<int>(ref optionsCopy.antiAliasing, QualitySettings.antiAliasing, new VideoSettingsManager.CompareOptions<int>(this.CompareIntegerOptionsForSmaller), false, "VS_GENERIC_");
					this.CheckAndAddOption<AnisotropicFiltering>(ref optionsCopy.anisotropicFiltering, QualitySettings.anisotropicFiltering, new VideoSettingsManager.CompareOptions<AnisotropicFiltering>(this.CompareAnisotropicFilteringOptionsForSmaller), false, "VS_GENERIC_");
					this.CheckAndAddOption<float>(ref optionsCopy.lodDistances, QualitySettings.lodBias, new VideoSettingsManager.CompareOptions<float>(this.CompareFloatOptionsForSmaller), true, "VS_DISTANCE_");
					this.CheckAndAddOption<VideoSettings.ShadowsQualityPreset>(ref optionsCopy.shadows, this.GetShadowPresetFromQualitySettings(), new VideoSettingsManager.CompareOptions<VideoSettings.ShadowsQualityPreset>(this.CompareShadowQualityOptionsForSmaller), true, "VS_GENERIC_");
				}
			}
			// The struct was copied, so the grown arrays have to be written back into the caller's
			// field.
			availableVideoOptions = optionsCopy;
		}

		/// <summary>
		/// The value is added only if no entry already Equals it, and the caller's array is
		/// replaced with a grown one. A value shared by several levels, such as anti-aliasing 4 on
		/// two levels, appears once.
		/// </summary>
		private void CheckAndAddOption<T>(ref VideoSettingsManager.VideoOptionPair<T>[] videoOptionPairs, T optionToCheckAndAdd, VideoSettingsManager.CompareOptions<T> CompareOptionsForSmallerFunction, bool setGenericName = false, string genericNamePrefix = "VS_GENERIC_")
		{
			bool alreadyListed = false;
			for (int i = 0; i < videoOptionPairs.Length; i++)
			{
				alreadyListed |= videoOptionPairs[i].option.Equals(optionToCheckAndAdd);
			}
			if (!alreadyListed)
			{
				videoOptionPairs = this.AddToArray<T>(videoOptionPairs, optionToCheckAndAdd, CompareOptionsForSmallerFunction, setGenericName, genericNamePrefix);
			}
		}

		/// <summary>
		/// Inserts into a list kept in ascending order by carrying the new pair forward. Whenever
		/// the carried pair is smaller than the entry at a slot, it takes that slot and the entry
		/// is carried on, and the last carried pair goes at the end. Adding 1 to 0, 2, 4 gives 0,
		/// 1, 2, 4. Equal values land after existing ones because the comparison is strict.
		/// </summary>
		private VideoSettingsManager.VideoOptionPair<T>[] AddToArray<T>(VideoSettingsManager.VideoOptionPair<T>[] optionPairs, T optionToAdd, VideoSettingsManager.CompareOptions<T> CompareOptionsForSmallerFunction, bool setGenericName, string genericNamePrefix)
		{
			int oldLength = optionPairs.Length;
			VideoSettingsManager.VideoOptionPair<T>[] grownPairs = new VideoSettingsManager.VideoOptionPair<T>[oldLength + 1];
			VideoSettingsManager.VideoOptionPair<T> carriedPair = new VideoSettingsManager.VideoOptionPair<T>(optionToAdd, optionToAdd.ToString());
			if (!setGenericName)
			{
				carriedPair.name = optionToAdd.ToString();
			}
			for (int i = 0; i < oldLength; i++)
			{
				VideoSettingsManager.VideoOptionPair<T> existingPair = optionPairs[i];
				if (CompareOptionsForSmallerFunction(carriedPair.option, existingPair.option))
				{
					grownPairs[i] = carriedPair;
					carriedPair = existingPair;
				}
				else
				{
					grownPairs[i] = existingPair;
				}
			}
			grownPairs[oldLength] = carriedPair;
			// Generic names are renumbered by position after every insert, so with the prefix
			// VS_DISTANCE_ the values 0.7, 1 and 2 are named VS_DISTANCE_0 to VS_DISTANCE_2.
			// Otherwise each pair is named by its value's ToString.
			if (setGenericName)
			{
				for (int j = oldLength + 1, k = 0; k < j; k++)
				{
					grownPairs[k].name = genericNamePrefix + k.ToString();
				}
			}
			return grownPairs;
		}

		public bool CompareIntegerOptionsForSmaller(int option1, int option2)
		{
			return option1 < option2;
		}

		public bool CompareFloatOptionsForSmaller(float option1, float option2)
		{
			return option1 < option2;
		}

		public bool CompareAnisotropicFilteringOptionsForSmaller(AnisotropicFiltering option1, AnisotropicFiltering option2)
		{
			return (int)option1 < (int)option2;
		}

		/// <summary>
		/// Shadow entries are ordered by shadow distance only. The other shadow fields do not
		/// affect order.
		/// </summary>
		public bool CompareShadowQualityOptionsForSmaller(VideoSettings.ShadowsQualityPreset option1, VideoSettings.ShadowsQualityPreset option2)
		{
			return option1.shadowDistance < option2.shadowDistance;
		}

		/// <summary>
		/// These are the option lists shown by the menu. Init stores them and
		/// InitializeAvailableOptions grows them.
		/// </summary>
		private VideoSettingsManager.AvailableVideoOptions availableVideoOptions;

		/// <summary>
		/// This is the working copy that Apply pushes to Unity. The Set*Option methods edit it in
		/// place.
		/// </summary>
		private VideoSettings cachedVideoSettings;

		/// <summary>
		/// Holds the backed-up quality fields, written by BackupVideoSettings and restored by
		/// ApplyBackupVideoSettings.
		/// </summary>
		private VideoSettings tempVideoSettings = new VideoSettings();

		/// <summary>
		/// Position of the VS_CUSTOM entry in the preset list, or 0 if Init found none.
		/// </summary>
		private int customQualityPresetInAvailableOptionsIndex;

		/// <summary>
		/// A menu entry: the value that is applied and its label.
		/// </summary>
		public struct VideoOptionPair<T>
		{
			public VideoOptionPair(T key, string value)
			{
				this.option = key;
				this.name = value;
			}

			public T option;

			public string name;
		}

		public struct AvailableVideoOptions
		{
			public VideoSettingsManager.VideoOptionPair<FullScreenMode>[] fullScreenModes;

			public VideoSettingsManager.VideoOptionPair<Resolution>[] resolutions;

			public VideoSettingsManager.VideoOptionPair<int>[] vSync;

			public VideoSettingsManager.VideoOptionPair<int>[] qualityPresets;

			public VideoSettingsManager.VideoOptionPair<int>[] antiAliasing;

			public VideoSettingsManager.VideoOptionPair<AnisotropicFiltering>[] anisotropicFiltering;

			public VideoSettingsManager.VideoOptionPair<VideoSettings.ShadowsQualityPreset>[] shadows;

			public VideoSettingsManager.VideoOptionPair<float>[] lodDistances;
		}

		public delegate bool CompareOptions<T>(T option1, T option2);

		/// <summary>
		/// Menu state for one row: the chosen entry's position, the entry count and the chosen
		/// entry's name.
		/// </summary>
		public struct VideoSettingInfo<T>
		{
			public int currentIndex;

			public int maxOptions;

			public string name;
		}

		public struct VideoSettingsSet
		{
			public VideoSettingsManager.VideoSettingInfo<FullScreenMode> fullScreenMode;

			public VideoSettingsManager.VideoSettingInfo<Resolution> resolution;

			public VideoSettingsManager.VideoSettingInfo<int> vSync;

			public VideoSettingsManager.VideoSettingInfo<int> qualityPreset;

			public VideoSettingsManager.VideoSettingInfo<int> antiAliasing;

			public VideoSettingsManager.VideoSettingInfo<AnisotropicFiltering> anisotropicFiltering;

			public VideoSettingsManager.VideoSettingInfo<VideoSettings.ShadowsQualityPreset> shadows;

			public VideoSettingsManager.VideoSettingInfo<float> lodDistance;
		}
	}
}
