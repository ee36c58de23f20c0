/*
 * Edits gameplay settings: aim sensitivity, invert-Y, controller vibration and the display
 * language. Awake gets the settings and the localizer, hides the frame-rate lock row, links the
 * language field to its apply button and sets up the option fields. Activate refreshes every label
 * and subscribes to changes, and Deactivate unsubscribes. Picking a language only stages it in
 * unappliedLanguage. It takes effect when ApplyLanguage succeeds, and the staged choice is dropped
 * on Deactivate.
 */
using System;
using I2.Loc;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
	public class OptionsMenuGameTab : AOptionsMenuTab
	{
		[SerializeField]
		private TextMeshProSlider cameraControlSensitivitySlider;
		[SerializeField]
		private MultiOptionButton invertYAxisField;
		[SerializeField]
		private MultiOptionButton gamepadVibrationField;
		[SerializeField]
		private MultiOptionButton languageField;

		[SerializeField]
		private MultiOptionButton frameRateLockField;
		[SerializeField]
		private GameObject frameRateLockGameObject;

		[SerializeField]
		private LocalizationNameFont languageFieldLocalization;

		[SerializeField]
		private TextMeshProMenuButton applyLanguageButton;
		[SerializeField]
		private TMProLocalizationAddOn applyLanguageLocalization;
		[SerializeField]
		private TextMeshProMenuButtonFont applyLanguageLocalizationFont;

		[SerializeField]
		private Button resetDefaultsButton;

		private GameplaySettings gameplaySettings;

		private IGameTextLocalizer localizer;
		private IGameTextLocalizer.LanguagesLocalizedOptionText allAvailableLanguages;

		private string unappliedLanguage;

		public override void Activate()
		{
			base.Activate();
			RefreshGameSettings();
			cameraControlSensitivitySlider.onValueChanged.AddListener(OnCameraControlSensitivitySliderValueChanged);
			invertYAxisField.OnChanged += OnInvertYAxisSettingChanged;
			gamepadVibrationField.OnChanged += OnGamepadVibrationSettingChanged;
			languageField.OnChanged += OnLanguageSettingChanged;
		}

		public override void Deactivate()
		{
			base.Deactivate();
			cameraControlSensitivitySlider.onValueChanged.RemoveListener(OnCameraControlSensitivitySliderValueChanged);
			invertYAxisField.OnChanged -= OnInvertYAxisSettingChanged;
			gamepadVibrationField.OnChanged -= OnGamepadVibrationSettingChanged;
			// A language that was picked but not applied is discarded, so reopening the tab shows
			// the stored language.
			unappliedLanguage = string.Empty;
			languageField.OnChanged -= OnLanguageSettingChanged;
		}

		public void ApplyLanguage()
		{
			// Nothing changes if the localizer rejects the language. On success, the language the
			// localizer reports is stored, not the staged name, and all fields are refreshed to
			// match.
			if(!localizer.ApplyNewLocalizationLanguage(unappliedLanguage))
			{
				return;
			}

			gameplaySettings.currentLanguage = localizer.Language;
			RefreshGameSettings();
		}

		public void ResetToDefaults() 
		{
			// Defaults are sensitivity 0.5, invert-Y off, vibration on and the localizer's default
			// language. Here the language takes effect at once without the apply step, and
			// settings are saved before the fields refresh.
			gameplaySettings.aimSensitivity = 0.5f;
			gameplaySettings.invertY = false;
			gameplaySettings.rumble = true;
			gameplaySettings.currentLanguage = localizer.DefaultLanguage;
			
			localizer.UpdateLocalization(gameplaySettings.currentLanguage);
			saveManager.SaveSettings();

			RefreshGameSettings();
		}

		protected override void Awake()
		{
			base.Awake();
			gameplaySettings = saveManager.Settings.gameplaySettings;

			localizer = Core.Instance.Localizer;
			allAvailableLanguages = localizer.AllAvailableLanguages;
			
			AdjustGameTabBasedOnPlatform();
			
			SetupMultiButtonOptions();
		}

		private void AdjustGameTabBasedOnPlatform()
		{
			// The frame-rate lock row is hidden every time this runs. The language field and the
			// apply button get explicit down and up links to each other, so the apply button can
			// be reached from the field.
			frameRateLockGameObject.gameObject.SetActive(false);

			UnityEngine.UI.Navigation languageFieldNavigation = languageField.navigation;
			languageFieldNavigation.selectOnDown = applyLanguageButton;
			languageField.navigation = languageFieldNavigation;

			UnityEngine.UI.Navigation applyLanguageButtonNavigation = applyLanguageButton.navigation;
			applyLanguageButtonNavigation.selectOnUp = languageField;
			applyLanguageButton.navigation = applyLanguageButtonNavigation;
		}

		private void RefreshGameSettings()
		{
			// SetupMultiButtonOptions must run before RefreshApplyLanguageField. It resets
			// languageField.CurrentIndex to the stored language, so the apply button text is
			// chosen for that language and not for an earlier staged pick.
			string currentLanguageName = localizer.ConvertToLanguageName(gameplaySettings.currentLanguage);
			
			RefreshCameraControlSensitivityOption();
			RefreshOnOffField(invertYAxisField, gameplaySettings.invertY);
			RefreshOnOffField(gamepadVibrationField, gameplaySettings.rumble);
			RefreshLanguageField(currentLanguageName);
			
			SetupMultiButtonOptions();
			RefreshApplyLanguageField(currentLanguageName, languageField.CurrentIndex);
		}

		private void RefreshCameraControlSensitivityOption()
		{
			cameraControlSensitivitySlider.SetSliderValue(gameplaySettings.aimSensitivity);
		}

		private void RefreshOnOffField(MultiOptionButton multiOptionButton, bool currentSavedSetting)
		{
			string currentOption = UILocalizationUtility.GetGameplayOnOffOption(localizer, currentSavedSetting);
			multiOptionButton.SetLabelText(currentOption);
		}

		private void RefreshLanguageField(string language)
		{
			languageField.SetLabelText(language);
			languageFieldLocalization.UpdateFont(language);
		}

		private void RefreshApplyLanguageField(string languageName, int languageIndex)
		{
			SystemLanguage language = localizer.ConvertToLanguage(languageName);
			// languagesApplyText is read at the same index as languagesNames, so the two arrays
			// must stay in the same order. The button's fonts are then updated for the chosen
			// language.
			string applyText = allAvailableLanguages.languagesApplyText[languageIndex];
			
			applyLanguageButton.SetText(applyText);
			applyLanguageLocalizationFont.UpdateTextMeshProFonts(language);
		}

		private void OnCameraControlSensitivitySliderValueChanged(float newValue)
		{
			// The value passed to the handler is not used; sensitivity comes from the slider's
			// CalculatePercentile.
			gameplaySettings.aimSensitivity = cameraControlSensitivitySlider.CalculatePercentile();
		}

		private void OnInvertYAxisSettingChanged(MultiOptionButton multiOptionButton)
		{
			// Index 0 means on, which matches the mapping in SetupOnOffField.
			gameplaySettings.invertY = invertYAxisField.CurrentIndex == 0;
			RefreshOnOffField(invertYAxisField, gameplaySettings.invertY);
		}

		private void OnGamepadVibrationSettingChanged(MultiOptionButton multiOptionButton)
		{
			gameplaySettings.rumble = gamepadVibrationField.CurrentIndex == 0;
			// A vibration is triggered on the current controller on every change, including when
			// vibration is switched off.
			Core.Instance.GameInput.SetVibrationOnCurrentController(0.38f, 0.38f, 0.2f);
			RefreshOnOffField(gamepadVibrationField, gameplaySettings.rumble);
		}

		private void OnLanguageSettingChanged(MultiOptionButton multiOptionButton)
		{
			// Only the staged language and the two labels change here.
			// gameplaySettings.currentLanguage stays as it is until ApplyLanguage.
			unappliedLanguage = allAvailableLanguages.languagesNames[multiOptionButton.CurrentIndex];
			RefreshLanguageField(unappliedLanguage);
			RefreshApplyLanguageField(unappliedLanguage, multiOptionButton.CurrentIndex);
		}

		private void SetupMultiButtonOptions()
		{
			SetupOnOffField(invertYAxisField, gameplaySettings.invertY);
			SetupOnOffField(gamepadVibrationField, gameplaySettings.rumble);
			SetupLanguageField();
		}

		private void SetupOnOffField(MultiOptionButton multiOptionButton, bool currentSavedSetting)
		{
			string currentOption = UILocalizationUtility.GetGameplayOnOffOption(localizer, currentSavedSetting);
			// Maps true to option 0 and false to option 1, out of two options. For example, rumble
			// off gives selection 1.
			int currentSelection = 0;
			if(!currentSavedSetting)
			{
				currentSelection = 1;
			}
			multiOptionButton.SetupOptions(currentOption, currentSelection, 2);
		}

		private void SetupLanguageField()
		{
			string currentLanguage = localizer.ConvertToLanguageName(gameplaySettings.currentLanguage);
			int currentIndex = 0;

			// A linear search by name. If the name is not in the list, the index stays 0 while the
			// label still shows the stored name.
			for (int i = 0; i < allAvailableLanguages.languagesNames.Length; i++) {
				if(currentLanguage.Equals(allAvailableLanguages.languagesNames[i]))
				{
					currentIndex = i;
					break;
				}
			}

			languageField.SetupOptions(currentLanguage, currentIndex, allAvailableLanguages.languagesNames.Length);
		}
	}
}
