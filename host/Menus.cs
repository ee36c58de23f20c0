/*
 * Builds the menu prefabs that the core scene's UIManager instantiates. UIRootPrefab is the entry
 * point, and its builder calls the overlay, event-system, main-menu, options and save-slot
 * builders in turn. Each builder creates objects inside an Engine.CreatePrefab callback, assigns
 * the components' serialized fields by name through Serialized.Set, and usually finishes with
 * Serialized.Fill once those fields are assigned. The options menu is assembled by reflection:
 * each tab gets one row per serialized Selectable field, then any extra input rows, then method
 * buttons. The first and last of those rows become the tab's navigation ends.
 */
using Reptile;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The UI prefabs the core scene's UIManager instantiates: the overlay (loading screen and
    /// popup), the event system, the main menu, the options menu and the save slot menu.
    /// </summary>
    public static class Menus
    {
        /// <summary>The save slot buttons the menu shows (each with its delete button); each button's index is its slot id.</summary>
        public const int SaveSlotCount = 3;

        /// <summary>The UI root: UIManager with its menu navigation controller and menu prefabs.</summary>
        public static GameObject UIRootPrefab()
        {
            return Engine.CreatePrefab(() =>
            {
                GameObject root = Ui.Canvas("UIRoot");
                // GameHost.IsSettled fetches MenuNavigationController with GetComponent on the
                // UIManager's object, so both components must stay on this same root.
                root.AddComponent<MenuNavigationController>();
                UIManager uiManager = root.AddComponent<UIManager>();
                // The five menu builders run inside this root's builder, so each nested prefab is
                // created while the root prefab is being built.
                uiManager.overlayUIRootPrefab = OverlayPrefab();
                uiManager.uiEventSystemPrefab = EventSystemPrefab();
                uiManager.mainMenuUIPrefab = MainMenuPrefab();
                uiManager.optionsMenuUIPrefab = OptionsMenuPrefab();
                uiManager.saveSlotsMenuUIPrefab = SaveSlotsMenuPrefab();
                // Called only after all five prefab fields are assigned.
                Serialized.Fill(uiManager);
                return root;
            });
        }

        private static GameObject EventSystemPrefab()
        {
            return Engine.CreatePrefab(() =>
            {
                GameObject root = new GameObject("EventSystem");
                root.AddComponent<EventSystem>();
                // The Rewired input module drives UI navigation from Rewired actions, which is how
                // the actions pressed through GameHost.Press reach the menus.
                root.AddComponent<RewiredStandaloneInputModule>();
                return root;
            });
        }

        private static GameObject OverlayPrefab()
        {
            return Engine.CreatePrefab(() =>
            {
                GameObject root = Ui.Canvas("OverlayUI");
                Overlay overlay = Ui.Add<Overlay>("Overlay", root.transform);
                LoadingScreenUI loading = Ui.Filled<LoadingScreenUI>("LoadingScreen", overlay.transform);
                // The loading screen registered here is what GameHost.IsSettled waits on through
                // Overlay.IsShowingLoadingScreen.
                overlay.loadingScreen = loading.gameObject;
                overlay.popup = Popup(overlay.transform);
                return root;
            });
        }

        private static UIPopup Popup(Transform parent)
        {
            // The popup gets the two-option layout, labelled with the popup's own OK and cancel
            // keys.
            UIPopup popup = Options(Ui.Add<UIPopup>("Popup", parent), UIPopup.UI_POPUP_BUTTON_OK_LOCALIZATION_KEY, UIPopup.UI_POPUP_BUTTON_CANCEL_LOCALIZATION_KEY);
            // Reads back the option1Button field that Options has just assigned, to hand over its
            // RectTransform.
            Button option1 = Serialized.Get<Button>(popup, "option1Button");
            Serialized.Set(popup, "option1RectTransform", option1.GetComponent<RectTransform>());
            // The first option is the one selected when the popup shows.
            Ui.Menu(popup, option1.gameObject, Menu.NONE);
            Serialized.Fill(popup);
            return popup;
        }

        /// <summary>
        /// A question's two options side by side (left and right move between them), labelled with the given keys
        /// (or none) until the question sets its own, and its message.
        /// </summary>
        public static T Options<T>(T question, string key1 = null, string key2 = null) where T : Component
        {
            TextMeshProMenuButton option1 = Ui.MenuButton("Option1", question.transform, 1, key1);
            TextMeshProMenuButton option2 = Ui.MenuButton("Option2", question.transform, 1, key2);
            // Both options are made on row 1; this moves the second into column 1 of that row,
            // beside the first.
            Ui.Place(option2.transform, 1, 1);
            // The options lead only to each other, so the arrow keys stay in the question over the menu behind it.
            option1.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnRight = option2 };
            // Explicit mode leaves every direction that is not set with no target, so up and down
            // go nowhere from either option.
            option2.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnLeft = option1 };
            TMProLocalizationAddOn message = Ui.Label("Message", question.transform, null).gameObject.AddComponent<TMProLocalizationAddOn>();
            Serialized.Set(message, "tmpComponent", message.GetComponent<TMPro.TextMeshProUGUI>());
            // Serialized.Set hands back its target, so the filled question is returned typed as T.
            return Serialized.Set(question, "option1Button", option1, "option2Button", option2,
                "option1TextAddOn", AddOn(option1), "option2TextAddOn", AddOn(option2), "messageTextAddOn", message);
        }

        /// <summary>The localization add-on on a button's label, made when the label had no key.</summary>
        private static TMProLocalizationAddOn AddOn(Component button)
        {
            // Passing true includes inactive children, so a label on a hidden object is still
            // found.
            TMPro.TextMeshProUGUI text = button.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
            // An add-on already on the label is reused; otherwise a new one is added.
            TMProLocalizationAddOn addOn = text.GetComponent<TMProLocalizationAddOn>() ?? text.gameObject.AddComponent<TMProLocalizationAddOn>();
            Serialized.Set(addOn, "tmpComponent", text);
            return addOn;
        }

        private static GameObject MainMenuPrefab()
        {
            return Engine.CreatePrefab(() =>
            {
                GameObject root = Ui.Canvas("MainMenuUI");
                MainMenuManager menu = root.AddComponent<MainMenuManager>();
                TextMeshProMenuButton play = Ui.MenuButton("PlayButton", root.transform, 0, "MENU_PLAY", menu, nameof(MainMenuManager.ShowSaveSlotMenu));
                Ui.MenuButton("OptionsButton", root.transform, 1, "MENU_OPTIONS", menu, nameof(MainMenuManager.ShowOptionsMenu));
                TextMeshProMenuButton quit = Ui.MenuButton("QuitButton", root.transform, 2, "MENU_QUIT", menu, nameof(MainMenuManager.QuitGame));
                Serialized.Set(menu, "quitBtn", quit);
                Ui.Menu(menu, play.gameObject, Menu.NONE);
                VersionUIHandler version = Ui.Add<VersionUIHandler>("Version", root.transform);
                Serialized.Fill(version);
                return root;
            });
        }

        private static GameObject SaveSlotsMenuPrefab()
        {
            return Engine.CreatePrefab(() =>
            {
                GameObject root = Ui.Canvas("SaveSlotsMenuUI");
                SaveSlotMenu menu = root.AddComponent<SaveSlotMenu>();
                Button[] slots = new Button[SaveSlotCount];
                for (int i = 0; i < SaveSlotCount; i++)
                {
                    // The slot index i is both the button's row and the argument passed to
                    // OnPressedSlotButton, so slot 0 is row 0 and calls with 0. The matching
                    // delete button sits in column 1 of the same row.
                    slots[i] = Ui.MenuButton("Slot" + i, root.transform, i, "SAVESLOT_EMPTY_SLOT", menu, nameof(SaveSlotMenu.OnPressedSlotButton), i);
                    // Beside each slot, the button that deletes it (after the menu's confirmation popup).
                    Ui.Place(Ui.MenuButton("Delete" + i, root.transform, i, "BT_DELETE", menu, nameof(SaveSlotMenu.OnPressedDeleteSlotButton), i).transform, i, 1);
                }
                // The back button takes row SaveSlotCount (3), the row just below the slot rows 0
                // to 2.
                TextMeshProMenuButton back = Ui.MenuButton("BackButton", root.transform, SaveSlotCount, "MENU_BACK", menu, nameof(SaveSlotMenu.BackButtonDelayedClick), false);
                // slotButtons holds only the slot buttons, not the delete buttons beside them.
                Serialized.Set(menu, "slotButtons", slots, "backButton", back);
                Ui.Menu(menu, slots[0].gameObject, Menu.NONE);
                return root;
            });
        }

        private static GameObject OptionsMenuPrefab()
        {
            return Engine.CreatePrefab(() =>
            {
                GameObject root = Ui.Canvas("OptionsMenuUI");
                OptionsMenu menu = Ui.Add<OptionsMenu>("OptionsMenu", root.transform);
                GameObject headers = Ui.Node("TabHeaders", menu.transform);
                // The header buttons take columns 0 to 3 in this order, which is also the order of
                // allTabs and tabActivationButtons.
                AOptionsMenuTab game = Tab<OptionsMenuGameTab>(menu, headers.transform, 0, "OPTIONS_GAME");
                AOptionsMenuTab audio = Tab<OptionsMenuAudioTab>(menu, headers.transform, 1, "OPTIONS_AUDIO");
                // The names after the key become extra buttons at the end of the tab, each calling
                // the tab method of that name.
                AOptionsMenuTab video = Tab<OptionsMenuVideoTab>(menu, headers.transform, 2, "OPTIONS_VIDEO",
                    nameof(OptionsMenuVideoTab.ApplyVideoSettings), nameof(OptionsMenuVideoTab.ResetToDefaults));
                AOptionsMenuTab input = Tab<OptionsMenuInputTab>(menu, headers.transform, 3, "OPTIONS_INPUT", nameof(OptionsMenuInputTab.ResetToDefault));
                AOptionsMenuTab[] tabs = { game, audio, video, input };
                // Row 12 keeps the back button below the tabs' rows.
                TextMeshProMenuButton back = Ui.MenuButton("BackButton", menu.transform, 12, "MENU_BACK", menu, nameof(OptionsMenu.BackButtonDelayedClick), false);
                // tabActivationButtons is derived from tabs, so its entries line up index by index
                // with allTabs. consoleTabs is an empty array.
                Serialized.Set(menu, "firstOptionsMenuTab", game, "videoSettingsOptionsMenuTab", video, "backButton", back,
                    "tabActivationButtons", System.Array.ConvertAll(tabs, t => t.OpenTabButton.gameObject),
                    "allTabs", tabs, "consoleTabs", new AOptionsMenuTab[0]);
                Ui.Menu(menu, game.OpenTabButton.gameObject, Menu.NONE);
                return root;
            });
        }

        /// <summary>The tabs' buttons and the tab method each calls.</summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> TabClicks = new System.Collections.Generic.Dictionary<string, string>
        {
            { "applyLanguageButton", nameof(OptionsMenuGameTab.ApplyLanguage) },
            { "resetDefaultsButton", nameof(OptionsMenuGameTab.ResetToDefaults) },
        };

        /// <summary>The actions the input tab's rows rebind.</summary>
        private static readonly int[] InputRows = { RewiredConsts.Action.Jump, RewiredConsts.Action.Boost, RewiredConsts.Action.Spray };

        /// <summary>
        /// A tab: its header button (which opens it) in the header row, and its settings, one row
        /// each, in a container below, then a button for each of the tab's methods named.
        /// </summary>
        private static T Tab<T>(OptionsMenu menu, Transform headers, int column, string key, params string[] methods) where T : AOptionsMenuTab
        {
            T tab = Ui.Add<T>(typeof(T).Name, menu.transform);
            // The header button's click calls menu.ShowTab with this tab as its argument.
            TextMeshProMenuButton open = Ui.MenuButton("OpenTab", headers, 0, key, menu, nameof(OptionsMenu.ShowTab), tab);
            Ui.Place(open.transform, 0, column);
            GameObject container = Ui.Node("Settings", tab.transform);
            GameObject buttonContainer = Ui.Node("TabButton", tab.transform);
            System.Collections.Generic.List<Selectable> rows = new System.Collections.Generic.List<Selectable>();
            // DeclaredOnly with Instance and NonPublic picks up only the concrete tab's own
            // non-public fields. Fields from AOptionsMenuTab and public fields are not read.
            foreach (System.Reflection.FieldInfo field in typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
            {
                // Only fields marked [SerializeField] whose type derives from Selectable become
                // rows.
                if (!field.IsDefined(typeof(SerializeField), false) || !typeof(Selectable).IsAssignableFrom(field.FieldType))
                {
                    continue;
                }
                // Rows are numbered from 1 in field order. A field named languageField, for
                // example, gets the label key OPTIONS_LANGUAGEFIELD.
                Selectable control = Ui.Control(field.FieldType, field.Name, container.transform, rows.Count + 1, "OPTIONS_" + field.Name.ToUpperInvariant());
                // The control is created with the field's own type, so it can be stored straight
                // into the tab's field.
                field.SetValue(tab, control);
                // The lookup is by field name. A match wires the delayed click of a
                // TextMeshProMenuButton, or else a Button's onClick, to the tab method named in
                // TabClicks.
                if (TabClicks.TryGetValue(field.Name, out string click))
                {
                    Ui.Listen(control is TextMeshProMenuButton button ? button.onDelayedButtonClick : ((Button)control).onClick, tab, click);
                }
                rows.Add(control);
            }
            if (tab is OptionsMenuInputTab)
            {
                foreach (int action in InputRows)
                {
                    // The input rows continue the numbering after the reflected rows, for the
                    // actions Jump, Boost and Spray in that order.
                    rows.Add(InputRow(tab, container.transform, action, rows.Count + 1));
                }
                Serialized.Set(tab, "inputFields", container);
            }
            if (tab is OptionsMenuGameTab)
            {
                // This must run after the field loop, because GameTabParts reads the
                // languageField, applyLanguageButton and frameRateLockField values that the loop
                // assigned.
                GameTabParts(tab);
            }
            foreach (string method in methods)
            {
                // Method buttons come last. ApplyVideoSettings, for example, gets the label key
                // OPTIONS_APPLYVIDEOSETTINGS and calls the tab's method of that name.
                rows.Add(Ui.MenuButton(method, container.transform, rows.Count + 1, "OPTIONS_" + method.ToUpperInvariant(), tab, method));
            }
            // The tab fades in: its container shows when the fade ends.
            UIAnimationController animation = Ui.Animation("TabAnimation", tab.transform);
            DG.Tweening.DOTweenAnimation fade = animation.gameObject.AddComponent<DG.Tweening.DOTweenAnimation>();
            // A fade to full opacity over 0.1 s. With autoPlay and autoKill both off, the tween
            // stays in place to be started whenever the tab opens.
            fade.animationType = DG.Tweening.Core.DOTweenAnimationType.Fade;
            fade.endValueFloat = 1f;
            fade.duration = 0.1f;
            fade.autoPlay = false;
            fade.autoKill = false;
            // firstSelectable and lastSelectable are rows[0] and the last row, so every tab needs
            // at least one row; with none, rows[0] throws.
            Serialized.Set(tab, "settingsContainer", container, "tabButtonContainer", buttonContainer, "openTabButton", open,
                "optionsTabAnimation", animation, "firstSelectable", rows[0].gameObject, "lastSelectable", rows[rows.Count - 1].gameObject);
            Serialized.Fill(tab);
            return tab;
        }

        /// <summary>
        /// The game tab's parts on its own rows: the frame-rate-lock row it hides, the font of the
        /// language names, and the Apply button's label with its fonts.
        /// </summary>
        private static void GameTabParts(AOptionsMenuTab tab)
        {
            // Reads back the language control that the Tab loop stored in the tab's field.
            Component language = Serialized.Get<Component>(tab, "languageField");
            LocalizationNameFont languageFont = language.gameObject.AddComponent<LocalizationNameFont>();
            // The font component drives the language field's optionText label and uses Ui.Fonts.
            Serialized.Set(languageFont, "localizationNameText", Serialized.Get<TMPro.TextMeshProUGUI>(language, "optionText"), "gameFontType", Ui.Fonts);
            Component apply = Serialized.Get<Component>(tab, "applyLanguageButton");
            // The frame-rate-lock row is handed over as a GameObject. The Apply button's
            // localization add-on and font component are found among its children.
            Serialized.Set(tab, "frameRateLockGameObject", Serialized.Get<Component>(tab, "frameRateLockField").gameObject,
                "languageFieldLocalization", languageFont,
                "applyLanguageLocalization", apply.GetComponentInChildren<TMProLocalizationAddOn>(),
                "applyLanguageLocalizationFont", apply.GetComponentInChildren<TextMeshProMenuButtonFont>());
        }

        /// <summary>An input tab row: a button that starts rebinding its action, its label the action's keyboard key.</summary>
        private static Selectable InputRow(AOptionsMenuTab tab, Transform parent, int action, int row)
        {
            // The label key carries the action's numeric id, for example INPUT_ACTION_ followed by
            // the Jump action's number.
            TextMeshProMenuButton button = Ui.MenuButton("Action" + action, parent, row, "INPUT_ACTION_" + action);
            InputSelectionRowController controller = button.gameObject.AddComponent<InputSelectionRowController>();
            // The delayed click calls StartAttemptMappingAction on the tab, passing this row's
            // controller.
            Ui.Listen(button.onDelayedButtonClick, tab, nameof(OptionsMenuInputTab.StartAttemptMappingAction), controller);
            // The keyboard binding is given both the button's own object and a text label. The
            // gamepad binding is given only its label's object.
            Serialized.Set(controller, "inputActionId", action, "buttonImage", button.targetGraphic,
                "keyboardMouseBindingText", Ui.Label("KeyboardMouse", button.transform, null),
                "keyboardMouseBinding", button.gameObject, "gamepadBinding", Ui.Label("Gamepad", button.transform, null).gameObject);
            Serialized.Fill(controller);
            return button;
        }
    }
}
