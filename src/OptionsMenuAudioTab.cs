/*
 * Links three volume sliders (master, effects and music) to the audio settings held in the save
 * manager's settings. Activating the tab fills the sliders from those settings and subscribes to
 * slider changes. Each change writes the slider's percentile into the settings, passes the
 * settings to the audio manager and plays a move sound. While a stage is being played, opening the
 * tab forces volume to normal and closing it forces volume lower again.
 */
using DG.Tweening;
using I2.Loc;
using UnityEngine;

namespace Reptile
{
	public class OptionsMenuAudioTab : AOptionsMenuTab
	{
		[SerializeField]
		private TextMeshProSlider masterVolumeSlider;
		[SerializeField]
		private TextMeshProSlider sfxVolumeSlider;
		[SerializeField]
		private TextMeshProSlider musicVolumeSlider;

		private AudioSettings audioSettings;
		private AudioManager audioManager;
		
		public override void Activate()
		{
			base.Activate();
			if(Core.Instance.BaseModule.IsPlayingInStage)
			{
				audioManager.SetForcedVolumeToNormal();
			}
			// Each activation reloads the sliders from the settings, so they show the stored
			// volumes.
			ListenForSliderValueChanges();
			RefreshAllSliderValues();
		}

		public override void Deactivate()
		{
			// The isActive guard stops the volume restore and listener removal from running on an
			// inactive tab. OptionsMenu.Activate calls Deactivate on every tab, including ones
			// that are already inactive.
			if(isActive)
			{
				if(Core.Instance.BaseModule.IsPlayingInStage)
				{
					// Temporary volume values are refreshed before the lower volume is forced.
					audioManager.RefreshTemporaryVolumeValues();
					audioManager.SetForcedVolumeToLower();
				}
				StopListeningForSliderValueChanges();
			}
			base.Deactivate();
		}

		protected override void Awake()
		{
			base.Awake();
			audioSettings = Core.Instance.SaveManager.Settings.audioSettings;
			audioManager = Core.Instance.AudioManager;
		}

		private void ListenForSliderValueChanges()
		{
			masterVolumeSlider.onValueChanged.AddListener(OnMasterVolumeSliderValueChanged);
			sfxVolumeSlider.onValueChanged.AddListener(OnSfxVolumeSliderValueChanged);
			musicVolumeSlider.onValueChanged.AddListener(OnMusicVolumeSliderValueChanged);
		}

		private void OnMasterVolumeSliderValueChanged(float newValue)
		{
			// The value passed to the handler is not used; the stored value comes from the
			// slider's CalculatePercentile. The updated settings go to the audio manager straight
			// away, so the change is heard while the slider is moving.
			audioSettings.masterVolume = masterVolumeSlider.CalculatePercentile();
			SetUserAudioSettings();
			audioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.selectionMove);
		}

		private void OnSfxVolumeSliderValueChanged(float newValue)
		{
			audioSettings.sfxVolume = sfxVolumeSlider.CalculatePercentile();
			SetUserAudioSettings();
			audioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.selectionMove);
		}

		private void OnMusicVolumeSliderValueChanged(float newValue)
		{
			audioSettings.musicVolume = musicVolumeSlider.CalculatePercentile();
			SetUserAudioSettings();
			audioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.selectionMove);
		}

		private void RefreshAllSliderValues()
		{
			RefreshGlobalVolumeValue();
			RefreshSFXVolumeValue();
			RefreshMusicVolumeValue();
		}

		private void RefreshGlobalVolumeValue()
		{
			masterVolumeSlider.SetSliderValue(audioSettings.masterVolume);
		}

		private void RefreshSFXVolumeValue()
		{
			sfxVolumeSlider.SetSliderValue(audioSettings.sfxVolume);
		}

		private void RefreshMusicVolumeValue()
		{
			musicVolumeSlider.SetSliderValue(audioSettings.musicVolume);
		}

		private void StopListeningForSliderValueChanges()
		{
			masterVolumeSlider.onValueChanged.RemoveListener(OnMasterVolumeSliderValueChanged);
			sfxVolumeSlider.onValueChanged.RemoveListener(OnSfxVolumeSliderValueChanged);
			musicVolumeSlider.onValueChanged.RemoveListener(OnMusicVolumeSliderValueChanged);
		}

		private void SetUserAudioSettings()
		{
			audioManager.SetAudioSettings(audioSettings);
		}
	}
}
