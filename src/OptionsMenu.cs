/*
 * Runs the options screen as a set of tabs, with one tab open at a time and focus moving along a
 * row of tab buttons. Awake copies the configured tabs into availableTabs, links each tab's open
 * button to its neighbours, and turns all tab objects on. ShowMenu opens the first tab, and
 * ShowTab switches between tabs later. Each switch closes the old tab, opens the new one and
 * re-links the tab buttons and the back button to the new tab's content. Two indices are tracked:
 * currentSelectedOptionsMenuTabIndex follows keyboard or pad focus, and
 * currentActiveOptionsMenuTabIndex records which tab is actually open.
 */
using System;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Reptile
{
	public class OptionsMenu : AMenuController
	{
		private const int FIRST_TAB = 0;

		[SerializeField]
		private AOptionsMenuTab firstOptionsMenuTab;
		[SerializeField]
		private AOptionsMenuTab videoSettingsOptionsMenuTab;
		[SerializeField]
		private TextMeshProMenuButton backButton;
		[SerializeField]
		private GameObject[] tabActivationButtons;
		[SerializeField]
		private AOptionsMenuTab[] allTabs;
		[SerializeField]
		private AOptionsMenuTab[] consoleTabs;

		private AOptionsMenuTab[] availableTabs;

		private AOptionsMenuTab currentActiveOptionsMenuTab;
		private GameInput gameInput;

		private int currentSelectedOptionsMenuTabIndex;
		private int currentActiveOptionsMenuTabIndex;

		/// <summary>
		/// Falls back to the base focus target when the first slot is empty. Otherwise it realigns
		/// the selected index with the open tab, so later tab stepping starts from the open tab's
		/// button, and returns that button.
		/// </summary>
		public override GameObject GetFirstFocusGameObject()
		{
			if(availableTabs[FIRST_TAB] == null)
			{
				return base.GetFirstFocusGameObject();
			}

			currentSelectedOptionsMenuTabIndex = currentActiveOptionsMenuTabIndex;
			return availableTabs[currentActiveOptionsMenuTabIndex].OpenTabButton.gameObject;
		}

		/// <summary>
		/// Every tab is deactivated and both indices return to 0, so the next ShowMenu starts from
		/// a clean state.
		/// </summary>
		public override void Activate()
		{
			base.Activate();
			DeactivateAllAvailableTabs();

			currentSelectedOptionsMenuTabIndex = FIRST_TAB;
			currentActiveOptionsMenuTabIndex = FIRST_TAB;
		}

		public override void Deactivate()
		{
			// The open tab is shut before the base deactivation, so it does not stay live behind a
			// deactivated menu.
			if(currentActiveOptionsMenuTab != null)
			{
				currentActiveOptionsMenuTab.Deactivate();
			}
			base.Deactivate();
		}

		public override IMenuAnimationTransitionController ShowMenu()
		{
			// The first tab is opened and the navigation links are rebuilt before the base
			// transition runs. This means focus links already point into real content when the
			// menu appears.
			ShowNewOptionsTab(firstOptionsMenuTab);
			SetMenuButtonsNavigation(currentActiveOptionsMenuTab);
			return base.ShowMenu();
		}

		public override IMenuAnimationTransitionController HideMenu()
		{
			HideCurrentOptionsTab();
			return base.HideMenu();
		}

		public void ShowTab(AOptionsMenuTab optionsMenuTab)
		{
			// The index has to be stored before SwitchOptionsTab, because ShowNewOptionsTab copies
			// the selected index into the active index.
			currentSelectedOptionsMenuTabIndex = GetOptionsMenuTabIndex(optionsMenuTab);
			SwitchOptionsTab(optionsMenuTab);
		}

		public void Close()
		{
			uIManager.ShowPreviousMenu();
		}

		protected override void Awake()
		{
			base.Awake();

			gameInput = Core.Instance.GameInput;
			
			// Both fields hold the same array, so every later lookup, loop and bound uses allTabs.
			availableTabs = allTabs;

			currentActiveOptionsMenuTab = availableTabs[FIRST_TAB];
			currentActiveOptionsMenuTabIndex = FIRST_TAB;
			currentSelectedOptionsMenuTabIndex = FIRST_TAB;

			// The neighbour links only depend on tab order, so they are built once here. Every
			// tab's GameObject is then switched on, and tabs show or hide themselves through their
			// own Activate and Deactivate.
			SetupOpenTabButtonNavigation();
			SetAllAvailableTabsActive();
		}

		protected void Update()
		{
			// Tab-step input is ignored while the menu is animating in or out.
			if(IsTransitioning)
			{
				return;
			}

			UpdateInput();
		}

		protected override void HandlePressedBackButton()
		{
			base.HandlePressedBackButton();

			// With a back button assigned, the cancel sound plays only while the event system
			// sends navigation events, and the button then shows its press visual. Without one,
			// the menu closes at once and plays the sound.
			if(backButton != null)
			{
				if(EventSystem.current.sendNavigationEvents)
				{
					mn.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.cancel, 0);
				}

				backButton.ShowButtonPress();
			}
			else
			{
				BackButtonDelayedClick(true);
			}
		}

		public void BackButtonDelayedClick(bool playSound = false)
		{
			if(playSound)
			{
				mn.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.cancel, 0);
			}

			Close();
		}

		private void DeactivateAllAvailableTabs()
		{
			for(int i = 0; i < availableTabs.Length; i++)
			{
				availableTabs[i].Deactivate();
			}
		}
		
		private void HideCurrentOptionsTab()
		{
			if(currentActiveOptionsMenuTab == null)
			{
				return;
			}

			HideOptionsTab(currentActiveOptionsMenuTab);
		}

		private void HideOptionsTab(AOptionsMenuTab optionsMenuTab)
		{
			// A tab with an animation plays its closing animation instead of being deactivated
			// here.
			if(optionsMenuTab.HasAnimation)
			{
				optionsMenuTab.ShowClosingAnimation();
				return;
			}
			optionsMenuTab.Deactivate();
		}

		private int GetOptionsMenuTabIndex(AOptionsMenuTab optionsMenuTab)
		{
			for (int i = 0; i < availableTabs.Length; i++)
			{
				if(optionsMenuTab.Equals(availableTabs[i]))
				{
					return i;
				}
			}

			// A tab that is not in availableTabs maps to index 0.
			return FIRST_TAB;
		}

		private void SwitchOptionsTab(AOptionsMenuTab newOptionsTab)
		{
			// Asking for the tab that is already open does nothing, so it is neither closed nor
			// reopened.
			if(currentActiveOptionsMenuTab.Equals(newOptionsTab))
			{
				return;
			}

			HideCurrentOptionsTab();
			ShowNewOptionsTab(newOptionsTab);
			SetMenuButtonsNavigation(currentActiveOptionsMenuTab);
		}

		private void ShowNewOptionsTab(AOptionsMenuTab optionsMenuTab)
		{
			// The tab is activated before its animation or settings container is shown. It is then
			// recorded as current, taking the index that the caller stored in
			// currentSelectedOptionsMenuTabIndex.
			optionsMenuTab.Activate();
			if(optionsMenuTab.HasAnimation)
			{
				optionsMenuTab.ShowOpeningAnimation();
			}
			else
			{
				optionsMenuTab.ShowSettingsContainer();
			}

			currentActiveOptionsMenuTab = optionsMenuTab;
			currentActiveOptionsMenuTabIndex = currentSelectedOptionsMenuTabIndex;
		}

		private void SetMenuButtonsNavigation(AOptionsMenuTab optionsMenuTab)
		{
			SetTabActivationButtonsNavigation(optionsMenuTab);
			SetBackButtonNavigation(optionsMenuTab);
		}

		private void SetTabActivationButtonsNavigation(AOptionsMenuTab optionsMenuTab)
		{
			// Each tab activation button keeps its up, left and right links, and its down link is
			// pointed at the tab's first focus object. If the tab has no focus object, the
			// existing links stay as they are.
			GameObject firstTabGameObject = optionsMenuTab.GetFirstFocusGameObject();
			if(firstTabGameObject == null)
			{
				return;
			}
				
			Selectable firstTabSelectable = firstTabGameObject.GetComponent<Selectable>();
			for(int i = 0; i < tabActivationButtons.Length; i++)
			{
				Selectable currentSelectable = tabActivationButtons[i].GetComponent<Selectable>();
				SetButtonNavigation(tabActivationButtons[i], currentSelectable.navigation.selectOnUp,
				                    firstTabSelectable, currentSelectable.navigation.selectOnLeft, currentSelectable.navigation.selectOnRight);
			}
		}

		private void SetBackButtonNavigation(AOptionsMenuTab optionsMenuTab)
		{
			// The back button's only link is up, to the tab's last selectable. Its other
			// directions are cleared.
			GameObject lastSelectableGameObject = optionsMenuTab.GetLastSelectable();
			if(lastSelectableGameObject == null)
			{
				return;
			}
			Selectable lastSelectable = lastSelectableGameObject.GetComponent<Selectable>();
			SetButtonNavigation(backButton.gameObject, lastSelectable, null, null, null);
		}

		private void SetButtonNavigation(GameObject buttonToSetNavigation, Selectable onUp, Selectable onDown, Selectable onLeft, Selectable onRight)
		{
			Selectable selectable = buttonToSetNavigation.GetComponent<Selectable>();
			if(selectable == null)
			{
				return;
			}

			// Navigation is a struct, so it is copied, edited and assigned back. Setting the mode
			// to Explicit makes Unity follow exactly these links. A button without a Selectable is
			// left untouched.
			Navigation navigation = selectable.navigation;
			navigation.mode = Navigation.Mode.Explicit;
			navigation.selectOnDown = onDown;
			navigation.selectOnUp = onUp;
			navigation.selectOnLeft = onLeft;
			navigation.selectOnRight = onRight;
			selectable.navigation = navigation;
		}

		private void SetupOpenTabButtonNavigation()
		{
			// Links the open-tab buttons left and right in array order, with no wrap at either
			// end. For example, with three tabs, button 0 gets right to 1 and no left link, button
			// 1 gets 0 and 2, and button 2 gets left to 1 and no right link. Up and down links are
			// kept.
			int numberOfOptionTabs = availableTabs.Length;
			for(int i = 0; i < numberOfOptionTabs; i++)
			{
				Selectable currentSelectable = availableTabs[i].OpenTabButton;

				Selectable onRightSelectable = null;
				Selectable onLeftSelectable = null;
				if(i + 1 < numberOfOptionTabs)
				{
					onRightSelectable = availableTabs[i + 1].OpenTabButton;
				}
				if(i - 1 >= FIRST_TAB)
				{
					onLeftSelectable = availableTabs[i - 1].OpenTabButton;
				}

				SetButtonNavigation(currentSelectable.gameObject, currentSelectable.navigation.selectOnUp, currentSelectable.navigation.selectOnDown, onLeftSelectable, onRightSelectable);
			}
		}

		private void SetAllAvailableTabsActive()
		{
			for (int i = 0; i < availableTabs.Length; i++)
			{
				availableTabs[i].gameObject.SetActive(true);
			}
		}

		private void SelectOpenButtonTabButton(AOptionsMenuTab currentTab)
		{
			uIManager.SetSelectedGameObject(currentTab.OpenTabButton.gameObject);
		}

		private void UpdateInput()
		{
			// Input is ignored while the open tab is animating. Because of the else-if, at most
			// one step is taken per frame.
			if(currentActiveOptionsMenuTab.IsShowingAnimation)
			{
				return;
			}

			if(gameInput.GetButtonNew(45, 0))
			{
				SelectPreviousOptionsTab();
			}
			else if(gameInput.GetButtonNew(47, 0))
			{
				SelectNextOptionsTab();
			}
		}

		private void SelectPreviousOptionsTab()
		{
			// Stepping needs something to be focused. The index is first resynced from the focused
			// object, then decreased, stopping at 0. Only focus moves to the neighbouring tab
			// button; no tab is opened here.
			GameObject currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;
			if(currentSelectedGameObject == null)
			{
				return;
			}
				
			SetIndexToSelectedTab(currentSelectedGameObject);
			if(currentSelectedOptionsMenuTabIndex > FIRST_TAB)
			{
				currentSelectedOptionsMenuTabIndex--;
				SelectOpenButtonTabButton(availableTabs[currentSelectedOptionsMenuTabIndex]);
			}
		}

		private void SelectNextOptionsTab()
		{
			GameObject currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;
			if(currentSelectedGameObject == null)
			{
				return;
			}

			SetIndexToSelectedTab(currentSelectedGameObject);
			// This is bounded by the last tab. For example, with four tabs and focus on button 3,
			// nothing happens.
			if(currentSelectedOptionsMenuTabIndex < availableTabs.Length - 1)
			{
				currentSelectedOptionsMenuTabIndex++;
				SelectOpenButtonTabButton(availableTabs[currentSelectedOptionsMenuTabIndex]);
			}
		}

		private void SetIndexToSelectedTab(GameObject currentSelectedGameObject)
		{
			// If focus is not on any open-tab button, for instance inside a tab's settings,
			// stepping starts from the open tab's index.
			int currentSelectedTabIndex = currentActiveOptionsMenuTabIndex;
			for (int i = 0; i < availableTabs.Length; i++)
			{
				if(currentSelectedGameObject.Equals(availableTabs[i].OpenTabButton.gameObject))
				{
					currentSelectedTabIndex = i;
					break;
				}
			}
			currentSelectedOptionsMenuTabIndex = currentSelectedTabIndex;
		}
	}
}
