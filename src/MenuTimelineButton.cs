/*
 * Drives a menu button whose TextMeshPro label switches between a normal and a selected font, gets
 * a bullet prefix when selected, dims when it cannot be selected, and reloads its fonts and texts
 * when the localization changes. SetButtonVariables must run before the button is used. It finds
 * the child label, subscribes to the localization add-on, loads fonts for the current language,
 * captures the label text and sets explicit up/down navigation. Selection, pointer and deselection
 * events all route through SetButtonVisual, and OnDisable restores the plain text and
 * unsubscribes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Reptile
{
	public class MenuTimelineButton : UnityEngine.UI.Button
	{
		public delegate void OnSelectButtonAction();

		internal TextMeshProUGUI buttonText;
		internal bool canBeSelected;

		private GameFontType normalGameFontType;
		private GameFontType selectedGameFontType;

		private TextMeshProFont normalFont;
		private TextMeshProFont selectedFont;
		private TextMeshProFont currentFont;

		private float nonSelectableAlphaValue;

		private string originalText;
		private string selectedText;
		private bool isSelected;

		private OnSelectButtonAction selectAction;

		private const string selectedFormatString = "• {0}";

		/// <summary>
		/// Swaps only the shared material here; the font asset itself changes in UpdateTextMesh.
		/// Alpha is 1 for selectable buttons and nonSelectableAlphaValue otherwise, whether or not
		/// the button is selected.
		/// </summary>
		private void SetButtonVisual(TextMeshProFont font, bool playSound, bool isSelected = true)
		{
			var c = buttonText.color;

			currentFont = font;
			
			buttonText.fontSharedMaterial = font.FontMaterial;

			if (playSound)
			{
				Core.Instance.AudioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.selectionMove);
			}

			if (this.canBeSelected)
			{
				c.a = 1;
			}
			else
			{
				c.a = this.nonSelectableAlphaValue;
			}

			buttonText.text = isSelected ? this.selectedText : this.originalText;
			this.isSelected = isSelected;
			buttonText.color = c;

		}

		public void SetButtonVariables(OnSelectButtonAction selectButtonAction, bool canBeSelected, Button nextButtonUp, Button nextButtonDown,
			GameFontType normalGameFontType, GameFontType selectedGameFontType, float nonSelectableAlphaValue)
		{
			this.canBeSelected = canBeSelected;
			this.normalGameFontType = normalGameFontType;
			this.selectedGameFontType = selectedGameFontType;
			this.nonSelectableAlphaValue = nonSelectableAlphaValue;
			this.isSelected = false;

			var localizer = Core.Instance.Localizer;

			GetComponentInChildren<TMProLocalizationAddOn>().OnTextLocalizationChanged += MenuTimelineButton_OnTextLocalizationChanged;

			buttonText = this.GetComponentInChildren<TextMeshProUGUI>();
			// currentFont is set before SetTextMeshProFonts reads it. The
			// UpdateTextMesh(normalFont) call below then starts the label in the normal font,
			// whichever font that call applied.
			currentFont = normalGameFontType.GetFont(localizer.Language);
			SetTextMeshProFonts(localizer.Language);

			this.originalText = buttonText.text;
			// For example, a label "Continue" gets the selected text "• Continue".
			this.selectedText = string.Format(selectedFormatString, buttonText.text);

			UpdateTextMesh(normalFont);
			SetButtonVisual(normalFont, false, false);

			var nav = this.navigation;
			// Left and right links are cleared, so only up and down move focus away from this
			// button.
			nav.mode = Navigation.Mode.Explicit;
			nav.selectOnUp = nextButtonUp;
			nav.selectOnDown = nextButtonDown;

			nav.selectOnLeft = null;
			nav.selectOnRight = null;

			this.navigation = nav;

			// Non-selectable buttons keep a null action, so OnSelect still restyles them but runs
			// nothing.
			this.selectAction = null;
			if (canBeSelected)
			{
				this.selectAction = selectButtonAction;
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			buttonText.text = originalText;
			GetComponentInChildren<TMProLocalizationAddOn>().OnTextLocalizationChanged -= MenuTimelineButton_OnTextLocalizationChanged;
		}

		private void MenuTimelineButton_OnTextLocalizationChanged(SystemLanguage language, string localizedText)
		{
			originalText = localizedText;
			selectedText = string.Format(selectedFormatString, localizedText);
			SetTextMeshProFonts(language);
			// Compares the first character with the bullet. A selected button whose label lacks
			// the prefix has its selected visual reapplied with the newly localized text.
			if (isSelected && buttonText.text[0] != selectedFormatString[0])
			{
				SetButtonVisual(selectedFont, false, true);
			}
		}

		private void SetTextMeshProFonts(SystemLanguage language)
		{
			// Records whether the normal font was in use before the fonts are reloaded for the new
			// language, so the label keeps the same role.
			bool currentFontIsNormalFont = currentFont.Equals(normalFont);
			normalFont = normalGameFontType.GetFont(language);
			selectedFont = selectedGameFontType.GetFont(language);

			if (currentFontIsNormalFont)
			{
				UpdateTextMesh(normalFont);
			}
			else
			{
				UpdateTextMesh(selectedFont);
			}
		}

		private void UpdateTextMesh(TextMeshProFont font)
		{
			buttonText.font = font.FontAsset;
			buttonText.fontSharedMaterial = font.FontMaterial;
			buttonText.ForceMeshUpdate();
		}

		public void SetSelectedColor()
		{
			SetButtonVisual(selectedFont, false);
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);

			SetButtonVisual(selectedFont, true);
			if (selectAction != null)
			{
				selectAction();
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			// If the button is already selected, it restyles with sound. Otherwise Select() fires
			// OnSelect, which plays the sound, so the restyle after it stays silent.
			if (eventData.selectedObject == this.gameObject)
			{
				SetButtonVisual(selectedFont, true);
			}
			else
			{
				this.Select();
				SetButtonVisual(selectedFont, false);
			}
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);

			SetButtonVisual(normalFont, false, false);
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);
			SetButtonVisual(normalFont, false, false);
		}

		/// <summary>
		/// The float is written straight to the label's alpha, so 0 hides the text and 1 shows it.
		/// </summary>
		public static void EnableText(MenuTimelineButton button, float isActive)
		{
			button.buttonText.alpha = isActive;
		}
	}
}
