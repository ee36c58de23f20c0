/*
 * Runs the outfit picker opened from a Timeline clip: Init builds four buttons and a map from each
 * character to its block of outfit entries, StartMenu stores the clip, preview visual, toilet and
 * player and pushes the menu, and Activate labels and wires the buttons. Selecting a button
 * previews that outfit's material on the preview visual. Clicking an unlocked outfit applies it,
 * ends wanted status and closes through the clip, while a locked or material-less outfit plays a
 * shake. Deactivate ends the toilet visuals and drops the session references. Input is ignored
 * during the fade-in and after a successful click.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Reptile
{
	public class OutfitSwitchMenu : MonoBehaviour, IUIMenuController, IUIElement, IMenuAnimationTransitionController
	{
		public bool IsEnabled { get; set; }

		public bool AlwaysShowOnTop
		{
			get
			{
				return false;
			}
		}

		public Menu MenuType
		{
			get
			{
				return Menu.OUTFIT_SWITCH_MENU;
			}
		}

		public bool AllowPauseMenu
		{
			get
			{
				return false;
			}
		}

		public bool AllowPhone
		{
			get
			{
				return false;
			}
		}

		public bool AllowMouseInput
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// True for the whole FadeIntoMenu sequence; selection and click handlers ignore input
		/// meanwhile.
		/// </summary>
		public bool IsTransitioning
		{
			get
			{
				return this.isTransitioning;
			}
		}

		/// <summary>
		/// Bubble sort in place by character, then by outfitIndex, so each character's outfits form
		/// one contiguous block in outfit order; it stops once a pass makes no swap. Example: (char
		/// 2, outfit 1), (0, 3), (2, 0) becomes (0, 3), (2, 0), (2, 1) after one pass, and the
		/// second pass ends it.
		/// </summary>
		private static void SortUnlockables(OutfitUnlockable[] outfitUnlockables)
		{
			for (int i = 0; i < outfitUnlockables.Length; i++)
			{
				bool swapped = false;
				for (int j = 0; j < outfitUnlockables.Length - 1; j++)
				{
					if (outfitUnlockables[j].character > outfitUnlockables[j + 1].character)
					{
						OutfitUnlockable outfitUnlockable = outfitUnlockables[j];
						outfitUnlockables[j] = outfitUnlockables[j + 1];
						outfitUnlockables[j + 1] = outfitUnlockable;
						swapped = true;
					}
					else if (outfitUnlockables[j].character == outfitUnlockables[j + 1].character && outfitUnlockables[j].outfitIndex > outfitUnlockables[j + 1].outfitIndex)
					{
						OutfitUnlockable outfitUnlockable2 = outfitUnlockables[j];
						outfitUnlockables[j] = outfitUnlockables[j + 1];
						outfitUnlockables[j + 1] = outfitUnlockable2;
						swapped = true;
					}
				}
				if (!swapped)
				{
					break;
				}
			}
		}
		/// <summary>
		/// Reads by offset from the character's block start, so it relies on the sorted layout; a
		/// block starting at 8 gives outfit 2 at index 10.
		/// </summary>
		private static OutfitUnlockable GetOutfitUnlockable(OutfitUnlockable[] outfitUnlockables, int[] characterIndexMap, int characterIndex, int outfitIndex)
		{
			int blockStart = characterIndexMap[characterIndex];
			return outfitUnlockables[blockStart + outfitIndex];
		}
		/// <summary>
		/// Must run before StartMenu and Activate, which index buttons, texts and
		/// characterIndexMap.
		/// </summary>
		public void Init()
		{
			base.gameObject.SetActive(false);
			// One button per outfit slot; buttons 1 to 3 are clones of firstButton under the same
			// parent.
			int buttonCount = 4;
			this.buttons = new MenuTimelineButton[buttonCount];
			this.texts = new TMProLocalizationAddOn[buttonCount];
			this.buttons[0] = this.firstButton.GetComponent<MenuTimelineButton>();
			this.texts[0] = this.firstButton.GetComponentInChildren<TMProLocalizationAddOn>();
			Transform parent = this.firstButton.transform.parent;
			for (int i = 1; i < buttonCount; i++)
			{
				GameObject clonedObject = UnityEngine.Object.Instantiate<GameObject>(this.firstButton, parent);
				MenuTimelineButton clonedButton = clonedObject.GetComponent<MenuTimelineButton>();
				TMProLocalizationAddOn clonedText = clonedObject.GetComponentInChildren<TMProLocalizationAddOn>();
				this.buttons[i] = clonedButton;
				this.texts[i] = clonedText;
			}
			// Sorting must come first, because the map below records block starts in sorted order.
			OutfitSwitchMenu.SortUnlockables(this.outfitUnlockables);
			// Character values must be below 26 to fit the map.
			int characterCount = 26;
			this.characterIndexMap = new int[characterCount];
			// The step of 4 requires every character to own exactly four consecutive entries; the
			// first entry of a block names its character. With 12 entries, positions 0, 4 and 8
			// are recorded. Characters without entries keep 0.
			for (int j = 0; j < this.outfitUnlockables.Length; j += 4)
			{
				int characterIndex = (int)this.outfitUnlockables[j].character;
				this.characterIndexMap[characterIndex] = j;
			}
		}
		public void StartMenu(OutfitSwitchBehaviour clipBehaviour, CharacterVisual characterVisual, PublicToilet toilet)
		{
			this.toilet = toilet;
			this.clipBehaviour = clipBehaviour;
			this.previewCharacterVisual = characterVisual;
			this.player = WorldHandler.instance.GetCurrentPlayer();
			// charProgress later picks the first focused button by its saved outfit index.
			this.charProgress = Core.Instance.SaveManager.CurrentSaveSlot.GetCharacterProgress(this.player.character);
			this.buttonClicked = null;
			Core.Instance.UIManager.PushNewMenu(Core.Instance.UIManager.outfitSwitchUI);
			toilet.StartMenuVisuals();
		}
		/// <summary>
		/// Unlocked outfits show their name, underlined for the saved outfit; locked ones show the
		/// placeholder and are handed to the button as not selectable.
		/// </summary>
		public void Activate()
		{
			int characterIndex = (int)this.player.character;
			CharacterProgress characterProgress = Core.Instance.SaveManager.CurrentSaveSlot.GetCharacterProgress(this.player.character);
			CharacterConstructor characterConstructor = this.player.CharacterConstructor;
			AUser user = Core.Instance.Platform.User;
			// Links each button to its neighbours, so the first has no up link and the last no
			// down link.
			MenuTimelineButton selectedUp = null;
			for (int i = 0; i < 4; i++)
			{
				MenuTimelineButton menuButton = this.buttons[i];
				// Copied each iteration so every delegate captures its own slot rather than the
				// shared loop variable.
				int index = i;
				OutfitUnlockable outfitUnlockable = OutfitSwitchMenu.GetOutfitUnlockable(this.outfitUnlockables, this.characterIndexMap, characterIndex, i);
				UnlockableSaveData unlockableSaveDataFor = user.GetUnlockableSaveDataFor(outfitUnlockable);
				if (unlockableSaveDataFor.IsUnlocked)
				{
					string currentOutfitTag = null;
					if (characterProgress.outfit == index)
					{
						currentOutfitTag = "<u>";
					}
					this.texts[i].AssignAndUpdateTextWithTags(outfitUnlockable.outfitName, GroupOptions.Skin, currentOutfitTag, null, new string[0]);
				}
				else
				{
					this.texts[i].AssignAndUpdateText("???", GroupOptions.Text, new string[0]);
				}
				MenuTimelineButton selectedDown = null;
				if (i < 3)
				{
					selectedDown = this.buttons[i + 1];
				}
				menuButton.SetButtonVariables(delegate
				{
					this.SkinButtonSelected(menuButton, index);
				}, unlockableSaveDataFor.IsUnlocked, selectedUp, selectedDown, this.normalGameFontType, this.selectedGameFontType, this.nonSelectableAlphaValue);
				menuButton.interactable = true;
				// Clears listeners from an earlier activation so one click does not fire several
				// handlers.
				menuButton.onClick.RemoveAllListeners();
				menuButton.onClick.AddListener(delegate
				{
					this.SkinButtonClicked(menuButton, index);
				});
				menuButton.gameObject.SetActive(true);
				selectedUp = menuButton;
			}
		}
		/// <summary>
		/// Needs StartMenu to have set the toilet, whose visuals end before the reference is
		/// dropped.
		/// </summary>
		public void Deactivate()
		{
			this.toilet.EndMenuVisuals();
			this.toilet = null;
			this.previewCharacterVisual = null;
			this.clipBehaviour = null;
			this.buttonClicked = null;
			for (int i = 0; i < this.buttons.Length; i++)
			{
				if (!(this.buttons[i] == null))
				{
					this.buttons[i].onClick.RemoveAllListeners();
				}
			}
		}
		/// <summary>
		/// Removing listeners stops button clicks from reaching this destroyed menu.
		/// </summary>
		private void OnDestroy()
		{
			this.clipBehaviour = null;
			if (this.buttonCoroutine != null)
			{
				this.buttonCoroutine = null;
			}
			for (int i = 0; i < this.buttons.Length; i++)
			{
				if (!(this.buttons[i] == null))
				{
					this.buttons[i].onClick.RemoveAllListeners();
				}
			}
		}
		/// <summary>
		/// Materials come from a table indexed [character, outfit]; a null entry leaves the preview
		/// unchanged.
		/// </summary>
		public void SkinButtonSelected(MenuTimelineButton clickedButton, int skinIndex)
		{
			if (!this.IsTransitioning && !(this.buttonClicked != null))
			{
				int characterIndex = (int)this.player.character;
				Material material = this.player.CharacterConstructor.GetCharacterMaterials()[characterIndex, skinIndex];
				if (material != null)
				{
					this.previewCharacterVisual.mainRenderer.material = material;
				}
			}
		}
		/// <summary>
		/// buttonClicked works as a lock: set before applying, it stays set until the next
		/// StartMenu or Deactivate, so input is ignored while the closing flicker runs.
		/// </summary>
		public void SkinButtonClicked(MenuTimelineButton clickedButton, int skinIndex)
		{
			if (!this.IsTransitioning && !(this.buttonClicked != null))
			{
				if (clickedButton.canBeSelected)
				{
					this.buttonClicked = clickedButton;
					Core.Instance.AudioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.confirm, 0f);
					int characterIndex = (int)this.player.character;
					Material material = this.player.CharacterConstructor.GetCharacterMaterials()[characterIndex, skinIndex];
					if (material != null)
					{
						// Applies the outfit to the player and the matching NPC, clears wanted
						// status, then flickers the button and closes through the clip.
						this.player.SetOutfit(skinIndex);
						WorldHandler.instance.SetNPCOutfit(this.player.character, skinIndex);
						WantedManager.instance.StopPlayerWantedStatus(true, true);
						base.StartCoroutine(this.clipBehaviour.FlickerDelayedButtonPress(clickedButton, new UnityAction(this.clipBehaviour.CloseMenu)));
						return;
					}
					// A missing material releases the lock and shakes the button instead; only one
					// shake runs at a time.
					if (this.buttonCoroutine == null)
					{
						this.buttonCoroutine = base.StartCoroutine(this.CanNotPerformButtonActionAnimation(clickedButton));
					}
					this.buttonClicked = null;
					return;
				}
				else if (this.buttonCoroutine == null)
				{
					// Locked buttons get the same shake.
					this.buttonCoroutine = base.StartCoroutine(this.CanNotPerformButtonActionAnimation(clickedButton));
				}
			}
		}
		/// <summary>
		/// Shakes the button sideways for 0.25 seconds of Core.dt, then restores its original x.
		/// The offset is 300 times (0.03125 minus PingPong(time, 0.0625)): +9.375 at time 0, 0 at
		/// 0.03125, -9.375 at 0.0625.
		/// </summary>
		private IEnumerator CanNotPerformButtonActionAnimation(MenuTimelineButton button)
		{
			Core.Instance.AudioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.cancel, 0f);
			RectTransform buttonRectTransform = button.RectTransform();
			float originalX = buttonRectTransform.localPosition.x;
			float duration = 0.25f;
			float times = 0.0625f;
			float passedTime = 0f;
			float maxOffset = 300f;
			for (;;)
			{
				float decayedOffset = Mathf.Lerp(maxOffset, 0f, passedTime / duration);
				float swingOffset = maxOffset * (times * 0.5f - Mathf.PingPong(passedTime, times));
				buttonRectTransform.localPosition = new Vector3(originalX + swingOffset, buttonRectTransform.localPosition.y, buttonRectTransform.localPosition.z);
				yield return null;
				passedTime += Core.dt;
				if (passedTime >= duration)
				{
					break;
				}
			}
			buttonRectTransform.localPosition = new Vector3(originalX, buttonRectTransform.localPosition.y, buttonRectTransform.localPosition.z);
			// Clearing the handle lets the next failed click start a new shake.
			this.buttonCoroutine = null;
			yield break;
		}
		/// <summary>
		/// Always refocuses the saved outfit's button; SetLastSelectedObject stores nothing.
		/// </summary>
		public GameObject GetLastSelectedObject()
		{
			return this.GetFirstFocusGameObject();
		}
		public void SetLastSelectedObject(GameObject selectedButton)
		{
		}
		public void OnPressedBackButton()
		{
		}
		/// <summary>
		/// Fades to black over 0.4 s, shows the menu, waits 0.2 s, then fades open over 0.4 s.
		/// </summary>
		private IEnumerator FadeIntoMenu()
		{
			float fadeDuration = 0.4f;
			float shutDuration = 0.2f;
			this.isTransitioning = true;
			yield return Core.Instance.UIManager.effects.FadeToBlack(fadeDuration).WaitForCompletion();
			base.gameObject.SetActive(true);
			yield return new WaitForSeconds(shutDuration);
			yield return Core.Instance.UIManager.effects.FadeOpen(fadeDuration).WaitForCompletion();
			this.isTransitioning = false;
			yield break;
		}
		public IMenuAnimationTransitionController ShowMenu()
		{
			// Started on Core because this GameObject is still inactive and cannot run coroutines
			// itself.
			Core.Instance.StartCoroutine(this.FadeIntoMenu());
			return this;
		}
		public IMenuAnimationTransitionController HideMenu()
		{
			base.gameObject.SetActive(false);
			return this;
		}
		/// <summary>
		/// The saved outfit must be 0 to 3, and StartMenu must have set charProgress.
		/// </summary>
		public GameObject GetFirstFocusGameObject()
		{
			MenuTimelineButton menuTimelineButton = this.buttons[this.charProgress.outfit];
			menuTimelineButton.SetSelectedColor();
			return menuTimelineButton.gameObject;
		}
		public GameObject GetRoot()
		{
			return base.gameObject;
		}
		public void ShowOpeningMenuTransitionAnimation(Menu fromMenu)
		{
		}
		public void ShowClosingMenuTransitionAnimation(Menu toMenu)
		{
		}
		public void PlayCustomMenuAnimation(int index)
		{
		}
		public void PlayCustomMenuAnimationBackwards(int index)
		{
		}
		[SerializeField]
		private GameObject firstButton;
		[SerializeField]
		private GameFontType normalGameFontType;
		[SerializeField]
		private GameFontType selectedGameFontType;
		/// <summary>
		/// Passed to every button along with its unlocked state.
		/// </summary>
		[SerializeField]
		private float nonSelectableAlphaValue = 0.3294118f;
		/// <summary>
		/// Set in the inspector; Init sorts it in place into four-entry blocks per character.
		/// </summary>
		[SerializeField]
		private OutfitUnlockable[] outfitUnlockables;
		/// <summary>
		/// Start index of each character's block in outfitUnlockables, indexed by character value.
		/// </summary>
		private int[] characterIndexMap;
		private OutfitSwitchBehaviour clipBehaviour;
		private CharacterVisual previewCharacterVisual;
		private PublicToilet toilet;
		private MenuTimelineButton[] buttons;
		private TMProLocalizationAddOn[] texts;
		private Coroutine buttonCoroutine;
		private const string lockedSkinButtonLabel = "???";
		private Player player;
		private CharacterProgress charProgress;
		/// <summary>
		/// Button whose click is being handled; while non-null, further input is ignored.
		/// </summary>
		private MenuTimelineButton buttonClicked;
		private bool isTransitioning;
	}
}
