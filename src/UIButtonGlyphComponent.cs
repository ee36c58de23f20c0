/*
 * Shows the button glyph for one input action next to a localized label and keeps that glyph
 * matched to the device the player last used. Awake caches GameInput and UIManager and draws the
 * first glyph. OnEnable subscribes to last-active-controller changes and redraws, and OnDisable
 * unsubscribes. The action id is stored on the component, so each later redraw uses the latest id.
 * Drawing is handed to UIManager, either for the current controller of any kind or for gamepads
 * only.
 */
using System;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
    public class UIButtonGlyphComponent : MonoBehaviour
    {

        #region 42649aff-cf94-4a1f-8da1-784962a2f4ca
        /// <summary>
        /// Passes the key and localizedTextComponent to UIManager. It does not touch the glyph.
        /// </summary>
        public void SetButtonTextLabel(String localizationKey)
        {
            uIManager.SetUILocalization(localizationKey, localizedTextComponent);
        }
        #endregion

        #region 22b2f0d1-9362-425a-9920-0724e37e1f56
        public void SetButtonTextGlyph(int inputActionID)
        {
            // The id is stored before drawing so later controller changes keep showing this
            // action.
            this.inputActionID = inputActionID;
            UpdateCurrentButtonGlyph(inputActionID);
        }
        #endregion

        #region 37f7730d-d77c-4299-98cb-2b1b6dd4dbbe
        public void ShowButton()
        {
            if (gameObject.activeSelf)
            {
                return;
            }

            gameObject.SetActive(true);
        }
        #endregion

        #region 25a1b7dd-d59e-466a-8c76-1cbc6a6eee85
        public void HideButton()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            gameObject.SetActive(false);
        }
        #endregion

        #region ea4f28ce-9991-461c-aea9-81efd9fc2850
        /// <summary>
        /// Runs before OnEnable, which needs the gameInput set here. Both the Awake redraw and the
        /// OnEnable redraw use the serialized inputActionID.
        /// </summary>
        private void Awake()
        {
            gameInput = Core.Instance.GameInput;
            uIManager = Core.Instance.UIManager;

            if (buttonComponent != null)
            {
                buttonComponent.interactable = true;
            }

            UpdateCurrentButtonGlyph(inputActionID);
        }
        #endregion

        #region 9d5f13ff-02f0-46c4-b319-61d3105b1c3d
        private void OnEnable()
        {
            // The subscription lasts only while the component is enabled. The immediate redraw
            // catches a controller switch made while the object was disabled.
            gameInput.ListenToLastActiveControllerChanged(OnLastActiveControllerChanged);
            UpdateCurrentButtonGlyph(inputActionID);
        }
        #endregion

        #region c74fee5b-cf34-44bd-9c55-e4b03dcd8b15
        private void OnDisable()
        {
            gameInput.StopListenToLastActiveControllerChanged(OnLastActiveControllerChanged);
        }
        #endregion

        #region 7a12571c-186d-4a03-92ea-6d9be237a848
        private void OnLastActiveControllerChanged(Int32 playerid, ControllerType controllerType)
        {
            UpdateCurrentButtonGlyph(inputActionID);
        }
        #endregion

        #region 3602c0c2-e241-462a-9fac-07128eebc0c1
        private void UpdateCurrentButtonGlyph(Int32 inputActionID)
        {
            if (showOnlyGamepadGlyph)
            {
                UpdateCurrentGamepadButtonGlyph(inputActionID);
            }
            else
            {
                UpdateCurrentInputDeviceButtonGlyph(inputActionID);
            }
        }
        #endregion

        #region 2b49f1b1-fa2a-4193-aec4-9b1924d22256
        private void UpdateCurrentGamepadButtonGlyph(Int32 inputActionID)
        {
            // Don't update the button glyph if its set for joysticks only and the current controller is keyboard
            if (!gameInput.IsPlayerControllerJoystick(playerId: 0))
            {
                return;
            }

            uIManager.ShowTextMeshProCurrentGamepadActionButtonGlyph(localizedGlyphTextComponent, inputActionID);
        }
        #endregion

        #region 432dc56d-9d36-43d6-b539-95720e5fd0d6
        private void UpdateCurrentInputDeviceButtonGlyph(Int32 inputActionID)
        {
            uIManager.ShowTextMeshProCurrentControllerActionButtonGlyph(localizedGlyphTextComponent, inputActionID);
        }
        #endregion

        /// <summary>
        /// Serialized action id, -1 until set in the Inspector or by SetButtonTextGlyph. It is
        /// passed to UIManager unchanged.
        /// </summary>
        [SerializeField, ActionIdProperty(typeof(TRInputId))]
        private int inputActionID = -1;

        [SerializeField] private UnityEngine.UI.Button buttonComponent = null;
        [SerializeField] private TextMeshProUGUI localizedGlyphTextComponent = null;
        [SerializeField] private TextMeshProUGUI localizedTextComponent = null;
        /// <summary>
        /// When true, keyboard use leaves the glyph that was last drawn for a gamepad in place.
        /// </summary>
        [SerializeField] private Boolean showOnlyGamepadGlyph = false;

        private GameInput gameInput = null;
        private UIManager uIManager = null;
    }
}
