/*
 * Runs the video options tab: Activate fills each MultiOptionButton from the manager's current
 * settings set and subscribes to their changes. Screen mode and resolution changes only relabel
 * their button and take effect in ApplyVideoSettings. Preset, vsync and advanced changes are
 * written to VideoSettingsManager at once. The first such change backs up the settings into
 * originalUnappliedQualitySetting, and deactivating without applying restores that backup.
 * Advanced changes copy the quality settings to custom and switch the preset to -1.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Reptile
{
	public class OptionsMenuVideoTab : AOptionsMenuTab
	{
		/// <summary>
		/// Listeners are added after the buttons are filled, and the backup marker is reset, so a
		/// fresh activation has nothing to roll back.
		/// </summary>
		public override void Activate()
		{
			base.Activate();
			initialVideoSettings = videoSettingsManager.GetVideoSettingsInitialSet();
			RefreshMainVideoOptions(initialVideoSettings);
			RefreshAdvancedVideoOptions(initialVideoSettings);
			SetupListeners();
			originalUnappliedQualitySetting = -1;
		}

		/// <summary>
		/// With an unapplied backup, the original preset is re-applied through UpdateQualityPreset,
		/// which also refreshes the advanced buttons. The backup is then restored and the marker
		/// cleared.
		/// </summary>
		public override void Deactivate()
		{
			if (isActive)
			{
				RemoveListeners();
			}
			if (originalUnappliedQualitySetting != -1)
			{
				UpdateQualityPreset(originalUnappliedQualitySetting, qualityPresetOptions);
				videoSettingsManager.ApplyBackupVideoSettings(originalUnappliedQualitySetting);
				originalUnappliedQualitySetting = -1;
			}
			base.Deactivate();
		}

		/// <summary>
		/// Resolution and fullscreen are read from the buttons' current indices only here. Clearing
		/// the marker keeps the applied state when the tab is deactivated.
		/// </summary>
		public void ApplyVideoSettings()
		{
			videoSettingsManager.ApplyScreenResolution(videoSettingsManager.GetResolutionOption(screenResolutionOptions.CurrentIndex).option);
			videoSettingsManager.ApplyFullScreenMode(videoSettingsManager.GetFullscreenOption(screenModeOptions.CurrentIndex).option);
			videoSettingsManager.Apply();
			originalUnappliedQualitySetting = -1;
		}

		/// <summary>
		/// The buttons are refreshed one frame after the reset, using the set re-read right after
		/// ResetToDefault.
		/// </summary>
		public void ResetToDefaults()
		{
			videoSettingsManager.ResetToDefault(settingsData);
			initialVideoSettings = videoSettingsManager.GetVideoSettingsInitialSet();
			StartCoroutine(RefreshAfterFrameUpdate());
		}

		/// <summary>
		/// Yielding 0 waits one frame, the same as yielding null.
		/// </summary>
		private IEnumerator RefreshAfterFrameUpdate()
		{
			yield return 0;
			RefreshMainVideoOptions(initialVideoSettings);
			RefreshAdvancedVideoOptions(initialVideoSettings);
			yield break;
		}

		protected override void Awake()
		{
			base.Awake();
			localizer = Core.Instance.Localizer;
			videoSettingsManager = Core.Instance.Platform.User.VideoSettingsManager;
			settingsData = Core.Instance.SaveManager.Settings;
		}

		/// <summary>
		/// Listeners are removed here as well, because the tab may be destroyed without Deactivate
		/// running.
		/// </summary>
		protected void OnDestroy()
		{
			RemoveListeners();
		}

		/// <summary>
		/// Each button gets its localized label, selected index and option count from the set.
		/// </summary>
		private void RefreshMainVideoOptions(VideoSettingsManager.VideoSettingsSet videoSettingsSet)
		{
			screenModeOptions.SetupOptions(localizer.GetUserInterfaceText(videoSettingsSet.fullScreenMode.name, Array.Empty<string>()), videoSettingsSet.fullScreenMode.currentIndex, videoSettingsSet.fullScreenMode.maxOptions);
			screenResolutionOptions.SetupOptions(localizer.GetUserInterfaceText(videoSettingsSet.resolution.name, Array.Empty<string>()), videoSettingsSet.resolution.currentIndex, videoSettingsSet.resolution.maxOptions);
			qualityPresetOptions.SetupOptions(localizer.GetUserInterfaceText(videoSettingsSet.qualityPreset.name, Array.Empty<string>()), videoSettingsSet.qualityPreset.currentIndex, videoSettingsSet.qualityPreset.maxOptions);
			screenVsyncOptions.SetupOptions(localizer.GetUserInterfaceText(videoSettingsSet.vSync.name, Array.Empty<string>()), videoSettingsSet.vSync.currentIndex, videoSettingsSet.vSync.maxOptions);
		}

		private void RefreshAdvancedVideoOptions(VideoSettingsManager.VideoSettingsSet videoSettingsSet)
		{
			// The anti-aliasing label gets "x" appended after localization.
			antiAliasingOptions.SetupOptions(localizer.GetUserInterfaceText(videoSettingsSet.antiAliasing.name, Array.Empty<string>()) + "x", videoSettingsSet.antiAliasing.currentIndex, videoSettingsSet.antiAliasing.maxOptions);
			anisotropicFilteringOptions.SetupOptions(localizer.GetUserInterfaceText(videoSettingsSet.anisotropicFiltering.name, Array.Empty<string>()), videoSettingsSet.anisotropicFiltering.currentIndex, videoSettingsSet.anisotropicFiltering.maxOptions);
			shadowQualityOptions.SetupOptions(localizer.GetUserInterfaceText(videoSettingsSet.shadows.name, Array.Empty<string>()), videoSettingsSet.shadows.currentIndex, videoSettingsSet.shadows.maxOptions);
			lodDistanceOptions.SetupOptions(localizer.GetUserInterfaceText(videoSettingsSet.lodDistance.name, Array.Empty<string>()), videoSettingsSet.lodDistance.currentIndex, videoSettingsSet.lodDistance.maxOptions);
		}

		private void SetupListeners()
		{
			screenModeOptions.OnChanged += OnScreenModeChanged;
			screenResolutionOptions.OnChanged += OnScreenResolutionChanged;
			qualityPresetOptions.OnChanged += OnQualityPresetChanged;
			screenVsyncOptions.OnChanged += OnVsyncChanged;
			antiAliasingOptions.OnChanged += OnAntiAliasingChanged;
			anisotropicFilteringOptions.OnChanged += OnAnisotropicFilteringChanged;
			shadowQualityOptions.OnChanged += OnShadowQualityChanged;
			lodDistanceOptions.OnChanged += OnLodDistanceChanged;
		}

		private void OnScreenModeChanged(MultiOptionButton multiOptionButton)
		{
			VideoSettingsManager.VideoOptionPair<FullScreenMode> fullscreenOption = videoSettingsManager.GetFullscreenOption(multiOptionButton.CurrentIndex);
			AdjustMultiOptionSelectable<FullScreenMode>(multiOptionButton, fullscreenOption);
		}

		/// <summary>
		/// Only the pair's name is used: it is localized and becomes the button label.
		/// </summary>
		private void AdjustMultiOptionSelectable<T>(MultiOptionButton multiOptionSelectable, VideoSettingsManager.VideoOptionPair<T> videoOptionPair)
		{
			string userInterfaceText = localizer.GetUserInterfaceText(videoOptionPair.name, Array.Empty<string>());
			multiOptionSelectable.SetLabelText(userInterfaceText);
		}

		private void OnScreenResolutionChanged(MultiOptionButton multiOptionButton)
		{
			VideoSettingsManager.VideoOptionPair<Resolution> resolutionOption = videoSettingsManager.GetResolutionOption(multiOptionButton.CurrentIndex);
			AdjustMultiOptionSelectable<Resolution>(multiOptionButton, resolutionOption);
		}

		private void OnQualityPresetChanged(MultiOptionButton multiOptionButton)
		{
			MarkVideoSettingsChange();
			UpdateQualityPreset(multiOptionButton.CurrentIndex, multiOptionButton);
		}

		/// <summary>
		/// Only the first unapplied change takes a backup. Later changes keep it, so a rollback
		/// returns to the state before the first change.
		/// </summary>
		protected void MarkVideoSettingsChange()
		{
			if (originalUnappliedQualitySetting != -1)
			{
				return;
			}
			originalUnappliedQualitySetting = videoSettingsManager.BackupVideoSettings();
		}

		/// <summary>
		/// Sets and applies the preset, then rebuilds the advanced buttons from the manager's
		/// current set so they match it. Passing -1 is how advanced edits switch to no preset.
		/// </summary>
		private void UpdateQualityPreset(int qualityPresetIndex, MultiOptionButton multiOptionButton)
		{
			VideoSettingsManager.VideoOptionPair<int> videoOptionPair = videoSettingsManager.SetQualityOption(qualityPresetIndex);
			AdjustMultiOptionSelectable<int>(multiOptionButton, videoOptionPair);
			videoSettingsManager.Apply();
			RefreshAdvancedVideoOptions(videoSettingsManager.GetVideoSettingsInitialSet());
		}

		private void OnVsyncChanged(MultiOptionButton multiOptionButton)
		{
			MarkVideoSettingsChange();
			VideoSettingsManager.VideoOptionPair<int> videoOptionPair = videoSettingsManager.SetVSyncOption(multiOptionButton.CurrentIndex);
			AdjustMultiOptionSelectable<int>(multiOptionButton, videoOptionPair);
		}

		/// <summary>
		/// Each advanced handler follows the same order: back up, copy the quality settings to
		/// custom, change one value, then apply preset -1.
		/// </summary>
		private void OnAntiAliasingChanged(MultiOptionButton multiOptionButton)
		{
			MarkVideoSettingsChange();
			videoSettingsManager.CopyQualitySettingsToCustom();
			VideoSettingsManager.VideoOptionPair<int> videoOptionPair = videoSettingsManager.SetAntiAliasingOption(multiOptionButton.CurrentIndex);
			AdjustMultiOptionSelectable<int>(multiOptionButton, videoOptionPair);
			UpdateQualityPreset(-1, qualityPresetOptions);
		}

		private void OnAnisotropicFilteringChanged(MultiOptionButton multiOptionButton)
		{
			MarkVideoSettingsChange();
			videoSettingsManager.CopyQualitySettingsToCustom();
			VideoSettingsManager.VideoOptionPair<AnisotropicFiltering> videoOptionPair = videoSettingsManager.SetAnisotropicFilteringOption(multiOptionButton.CurrentIndex);
			AdjustMultiOptionSelectable<AnisotropicFiltering>(multiOptionButton, videoOptionPair);
			UpdateQualityPreset(-1, qualityPresetOptions);
		}

		private void OnShadowQualityChanged(MultiOptionButton multiOptionButton)
		{
			MarkVideoSettingsChange();
			videoSettingsManager.CopyQualitySettingsToCustom();
			VideoSettingsManager.VideoOptionPair<VideoSettings.ShadowsQualityPreset> videoOptionPair = videoSettingsManager.SetShadowsOption(multiOptionButton.CurrentIndex);
			AdjustMultiOptionSelectable<VideoSettings.ShadowsQualityPreset>(multiOptionButton, videoOptionPair);
			UpdateQualityPreset(-1, qualityPresetOptions);
		}

		private void OnLodDistanceChanged(MultiOptionButton multiOptionButton)
		{
			MarkVideoSettingsChange();
			videoSettingsManager.CopyQualitySettingsToCustom();
			VideoSettingsManager.VideoOptionPair<float> videoOptionPair = videoSettingsManager.SetLODDistanceOption(multiOptionButton.CurrentIndex);
			AdjustMultiOptionSelectable<float>(multiOptionButton, videoOptionPair);
			UpdateQualityPreset(-1, qualityPresetOptions);
		}

		private void RemoveListeners()
		{
			screenModeOptions.OnChanged -= OnScreenModeChanged;
			screenResolutionOptions.OnChanged -= OnScreenResolutionChanged;
			qualityPresetOptions.OnChanged -= OnQualityPresetChanged;
			screenVsyncOptions.OnChanged -= OnVsyncChanged;
			antiAliasingOptions.OnChanged -= OnAntiAliasingChanged;
			anisotropicFilteringOptions.OnChanged -= OnAnisotropicFilteringChanged;
			shadowQualityOptions.OnChanged -= OnShadowQualityChanged;
			lodDistanceOptions.OnChanged -= OnLodDistanceChanged;
		}

		[SerializeField]
		private MultiOptionButton screenModeOptions;

		[SerializeField]
		private MultiOptionButton screenResolutionOptions;

		[SerializeField]
		private MultiOptionButton screenVsyncOptions;

		[SerializeField]
		private MultiOptionButton qualityPresetOptions;

		[SerializeField]
		private MultiOptionButton antiAliasingOptions;

		[SerializeField]
		private MultiOptionButton anisotropicFilteringOptions;

		[SerializeField]
		private MultiOptionButton shadowQualityOptions;

		[SerializeField]
		private MultiOptionButton lodDistanceOptions;

		private IGameTextLocalizer localizer;

		private VideoSettingsManager videoSettingsManager;

		private SettingsData settingsData;

		private VideoSettingsManager.VideoSettingsSet initialVideoSettings;

		private const int NO_QUALITY_PRESET = -1;

		/// <summary>
		/// -1 means there are no unapplied changes. Otherwise it holds the value
		/// BackupVideoSettings returned, which Deactivate feeds back to UpdateQualityPreset and
		/// ApplyBackupVideoSettings.
		/// </summary>
		private int originalUnappliedQualitySetting = -1;
	}
}
