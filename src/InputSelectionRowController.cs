/*
 * Drives one row of a control-rebinding menu for a single input action. It holds the Rewired
 * ActionElementMap bound to gamepad, keyboard and mouse, and shows them as a gamepad glyph and a
 * keyboard/mouse label. Awake caches the UI manager, mapping handler and localizer from Core. The
 * maps are either pulled from the mapping handler by the Refresh…ActionElementMap methods or
 * pushed in by a caller through the Update and Remove methods, and conflict flags are set from
 * outside. The display only changes when a Refresh… display method is then called: the conflicted
 * text takes priority over the binding, and a missing binding shows "???".
 */
using System.Collections.Generic;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
    public class InputSelectionRowController : MonoBehaviour
    {
        public int InputActionId { get { return inputActionId; } }
        public bool IsMovementAxis { get { return isMovementAxis; } }
        public Pole AxisContribution { get { return axisContribution; } }
        /// <summary>
        /// Each category id property returns -1 when no map is held for that device, which lets
        /// callers tell an absent binding from a real category.
        /// </summary>
        public int GamepadControllerMapCategoryId { get { return (gamepadActionElementMap == null) ? -1 : gamepadActionElementMap.controllerMap.categoryId; } }
        public int KeyboardControllerMapCategoryId { get { return (keyboardActionElementMap == null) ? -1 : keyboardActionElementMap.controllerMap.categoryId; } }
        public int MouseControllerMapCategoryId { get { return (mouseActionElementMap == null) ? -1 : mouseActionElementMap.controllerMap.categoryId; } }
        
        public bool HasGamepadBinding { get { return gamepadActionElementMap != null; } }
        public bool HasKeyboardBinding { get { return keyboardActionElementMap != null; } }
        public bool HasMouseBinding { get { return mouseActionElementMap != null; } }
        /// <summary>
        /// A keyboard/mouse conflict also counts as a gamepad conflict for callers.
        /// RefreshGamepadButtonGlyph, however, checks only the gamepad flag before drawing the
        /// conflicted text.
        /// </summary>
        public bool IsGamepadConflicted { get { return isGamepadConflicted || isKeyboardMouseConflicted; } }
        public bool IsKeyboardMouseConflicted { get { return isKeyboardMouseConflicted; } }

        private const string UNKNOWN_BINDING = "???";
        private const string CONFLICTED_LOCALIZATION_KEY = "INPUT_CONFLICTED";
        private const string WAITING_LOCALIZATION_KEY = "INPUT_WAITING";

        [SerializeField]
        private GameObject gamepadBinding = null;

        [SerializeField]
        private GameObject keyboardMouseBinding = null;
        
        [SerializeField]
	    private TextMeshProUGUI gamepadButtonGlyph = null;

        [SerializeField]
	    private TextMeshProUGUI keyboardMouseBindingText = null;

        [SerializeField]
        private Image buttonImage = null;

        [SerializeField, ActionIdProperty(typeof(TRInputId))]
        private int inputActionId;

        /// <summary>
        /// Used only for movement-axis rows, to pick the keyboard element that drives this action
        /// in the given direction.
        /// </summary>
        [SerializeField]
        private Pole axisContribution;

        [SerializeField]
        private bool isMovementAxis;

        private UIManager uIManager;
        private GameInput gameInput;
		private RewiredMappingHandler mappingHandler;
        private ActionElementMap gamepadActionElementMap;
        private ActionElementMap keyboardActionElementMap;
        private ActionElementMap mouseActionElementMap;
        private IGameTextLocalizer localizer;
        private bool isGamepadConflicted;
        private bool isKeyboardMouseConflicted;

        public void ShowGamepadBinding()
        {
            // Movement-axis rows never show a gamepad binding, so the call does nothing for them.
            if(isMovementAxis)
            {
                return;
            }

            gamepadBinding.SetActive(true);
        }

        public void HideGamepadBinding()
        {
            gamepadBinding.SetActive(false);
        }

        public void ShowKeyboardMouseBinding()
        {
            keyboardMouseBinding.SetActive(true);
        }

        public void HideKeyboardMouseBinding()
        {
            keyboardMouseBinding.SetActive(false);
        }

        public void RefreshGamepadButtonGlyph()
        {
            if(isGamepadConflicted)
            {
                ShowGamepadBindingConflicted();
                return;
            }

            if(gamepadActionElementMap == null)
            {
                gamepadButtonGlyph.text = UNKNOWN_BINDING;
                return;
            }

            // The glyph is drawn by the UI manager from the action id. The stored map only decides
            // whether a glyph is shown at all.
            uIManager.ShowTextMeshProCurrentGamepadActionButtonGlyph(gamepadButtonGlyph, inputActionId);
        }

        public void ShowAttemptMappingKeyboardMouseActionBinding()
        {
            // Shows the localized waiting prompt while a new key or mouse input is awaited. The
            // matching Stop method restores the binding or conflict text by refreshing.
            keyboardMouseBindingText.text = localizer.GetUserInterfaceText(WAITING_LOCALIZATION_KEY);
        }

        public void StopShowingAttemptMappingKeyboardMouseActionBinding()
        {
            RefreshKeyboardMouseBinding();
        }

        public void RefreshKeyboardMouseBinding()
        {
            if(isKeyboardMouseConflicted)
            {
                ShowKeyboardMouseBindingConflicted();
                return;
            }

            // A keyboard binding is preferred over a mouse binding for the label.
            var keyboardMouseActionElementMap = GetKeyboardMouseActionElementMap();

            if(keyboardMouseActionElementMap == null)
            {
                keyboardMouseBindingText.text = UNKNOWN_BINDING;
                return;
            }

            // The element's identifier name is shown as it is, not localized.
            keyboardMouseBindingText.text = keyboardMouseActionElementMap.elementIdentifierName;
        }

        public void ShowAttemptMappingGamepadActionBinding()
        {
            gamepadButtonGlyph.text = localizer.GetUserInterfaceText(WAITING_LOCALIZATION_KEY);
        }

        public void StopShowingAttemptMappingGamepadActionBinding()
        {
            RefreshGamepadButtonGlyph();
        }

        public ActionElementMap GetKeyboardActionElementMap()
        {
            return keyboardActionElementMap;
        }

        public ActionElementMap GetMouseActionElementMap()
        {
            return mouseActionElementMap;
        }

        public ActionElementMap GetGamepadActionElementMap()
        {
            return gamepadActionElementMap;
        }

        public void RefreshGamepadActionElementMap()
        {
            // Asks the mapping handler for this action's joystick element map. The result may be
            // null, which RefreshGamepadButtonGlyph shows as "???".
            gamepadActionElementMap = mappingHandler.GetCurrentControllerActionElementMap(inputActionId, ControllerType.Joystick);
        }

        public void RefreshKeyboardMouseActionElementMap()
        {
            // Fetches the maps for all controllers at once, then takes the first keyboard entry
            // and the first mouse entry. For movement-axis rows the keyboard entry must also match
            // axisContribution, since one axis action has a separate key for each direction. Each
            // field becomes null when nothing matches.
            var elementMapsForThisAction = mappingHandler.GetAllControllersActionElementMaps(inputActionId);

            if(isMovementAxis)
            {
                keyboardActionElementMap = GetControllerTypeAxisActionElementMap(elementMapsForThisAction, ControllerType.Keyboard, axisContribution);
            }
            else
            {
                keyboardActionElementMap = GetControllerTypeActionElementMap(elementMapsForThisAction, ControllerType.Keyboard);
            }
            
            mouseActionElementMap = GetControllerTypeActionElementMap(elementMapsForThisAction, ControllerType.Mouse);
        }

        /// <summary>
        /// The Update, Remove and SetConflictedState methods only change stored state. The matching
        /// Refresh display method must run afterwards for the row to show it.
        /// </summary>
        public void UpdateGamepadBinding(ActionElementMap actionElementMap)
        {
            gamepadActionElementMap = actionElementMap;
        }

        public void UpdateKeyboardBinding(ActionElementMap actionElementMap)
        {
            keyboardActionElementMap = actionElementMap;
        }

        public void UpdateMouseBinding(ActionElementMap actionElementMap)
        {
            mouseActionElementMap = actionElementMap;
        }

        public void RemoveGamepadBinding()
        {
            gamepadActionElementMap = null;
        }

        public void RemoveKeyboardBinding()
        {
            keyboardActionElementMap = null;
        }

        public void RemoveMouseBinding()
        {
            mouseActionElementMap = null;
        }

        public void SetGamepadConflictedState(bool isConflicted)
        {
            isGamepadConflicted = isConflicted;
        }
        
        public void SetKeyboardMouseConflictedState(bool isConflicted)
        {
            isKeyboardMouseConflicted = isConflicted;
        }

        public void DisableRaycastTarget()
        {
            // Clearing raycastTarget stops this row's image from receiving pointer events.
            buttonImage.raycastTarget = false;
        }

        public void EnableRaycastTarget()
        {
            buttonImage.raycastTarget = true;
        }

        /// <summary>
        /// Returns the gamepad category when a gamepad map exists, and otherwise the keyboard/mouse
        /// category. With no binding of any kind, the result falls through to the mouse property
        /// and is -1.
        /// </summary>
        public int GetBindableControllerMapCategoryId()
        {
            if(gamepadActionElementMap == null)
            {
                return GetControllerMapCategoryId(ControllerType.Keyboard);
            }
            else
            {
                return GamepadControllerMapCategoryId;
            }
        }

        /// <summary>
        /// Any type other than Joystick is treated as keyboard/mouse: the keyboard category when a
        /// keyboard map exists, and otherwise the mouse category, even when Mouse was passed.
        /// </summary>
        public int GetControllerMapCategoryId(ControllerType controllerType)
        {
            if(controllerType == ControllerType.Joystick)
            {
                return GamepadControllerMapCategoryId;
            }
            else if(keyboardActionElementMap == null)
            {
                return MouseControllerMapCategoryId;
            }
            else
            {
                return KeyboardControllerMapCategoryId;
            }
        }

        protected void Awake()
        {
            uIManager = Core.Instance.UIManager;
            gameInput = Core.Instance.GameInput;
            mappingHandler = gameInput.RewiredMappingHandler;
            localizer = Core.Instance.Localizer;
        }

        protected void OnDestroy()
        {
        }

        private ActionElementMap GetControllerTypeActionElementMap(List<ActionElementMap> elementMapsForThisAction, ControllerType controllerType)
		{
			// List.Find returns the first match, or null when none matches.
			return elementMapsForThisAction.Find(x => x.controllerMap.controllerType == controllerType);
		}

        private ActionElementMap GetControllerTypeAxisActionElementMap(List<ActionElementMap> elementMapsForThisAction, ControllerType controllerType, Pole axisContribution)
		{
			return elementMapsForThisAction.Find(x => x.controllerMap.controllerType == controllerType && x.axisContribution == axisContribution);
		}

        private ActionElementMap GetKeyboardMouseActionElementMap()
        {
            if (keyboardActionElementMap == null)
            {
                return mouseActionElementMap;
            }
            
            return keyboardActionElementMap;
        }

        private void ShowGamepadBindingConflicted()
        {
            gamepadButtonGlyph.text = localizer.GetUserInterfaceText(CONFLICTED_LOCALIZATION_KEY);
        }

        private void ShowKeyboardMouseBindingConflicted()
        {
            keyboardMouseBindingText.text = localizer.GetUserInterfaceText(CONFLICTED_LOCALIZATION_KEY);
        }
    }
}
