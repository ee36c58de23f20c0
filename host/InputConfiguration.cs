/*
 * Builds, in code, the input manager data the engine expects from a prefab. Create registers every
 * action from the action constants, one map category per ControllerMapID and a single player. It
 * then adds a keyboard, a mouse and a joystick default map for each category. Small helpers turn
 * (action, key or element, pole) triples into element assignments: sticks, mouse axes and the
 * wheel become full axes, and everything else becomes buttons. Any binding the map rejects throws,
 * so a bad triple fails while the data is being built rather than later.
 */
using System;
using System.Reflection;
using Reptile;
using Rewired;
using Rewired.Data;
using UnityEngine;
using Action = RewiredConsts.Action;
using ControllerMap = Rewired.ControllerMap;

namespace Host
{
    /// <summary>
    /// The project's Rewired input manager, which the engine would load from its prefab: the
    /// actions, the map categories and the default keyboard, mouse and joystick maps.
    /// </summary>
    public static class InputConfiguration
    {
        /// <summary>
        /// These are element indices on the joystick layout. Elements 0 to 3 are the sticks' axes,
        /// and Elements treats every higher index as a button.
        /// </summary>
        private const int LeftStickX = 0, LeftStickY = 1, RightStickX = 2, RightStickY = 3;
        private const int ButtonA = 4, ButtonB = 5, ButtonX = 6, ButtonY = 7;
        private const int LeftBumper = 8, RightBumper = 9, LeftTrigger = 10, RightTrigger = 11;
        private const int Back = 12, Start = 13, LeftStickButton = 15, RightStickButton = 16;
        private const int DPadUp = 17, DPadRight = 18, DPadDown = 19, DPadLeft = 20;
        /// <summary>
        /// These are mouse element indices. Elements treats 0 to 2 (X, Y and wheel) as axes and 3
        /// as a button.
        /// </summary>
        private const int MouseX = 0, MouseY = 1, MouseWheel = 2, LeftMouseButton = 3;

        /// <summary>
        /// The prefab GameInput instantiates: an object with the input manager holding <see cref="Create"/>.
        /// </summary>
        public static GameObject CreateInputManagerPrefab()
        {
            return Engine.CreatePrefab(() =>
            {
                GameObject gameObject = new GameObject("Rewired Input Manager");
                // Each copy of the prefab builds its own UserData when the factory runs.
                gameObject.AddComponent<InputManager>().userData = Create();
                return gameObject;
            });
        }

        /// <summary>
        /// The input manager's data. Every action of RewiredConsts.Action, one player, and per
        /// category one map for each controller type; joystick maps start disabled (GameInput
        /// enables the categories in use when a pad connects).
        /// </summary>
        public static UserData Create()
        {
            // The order below matters only within each list: actions, then categories, then
            // layouts, then the default maps.
            UserData data = ScriptableObject.CreateInstance<UserData>();
            foreach (FieldInfo field in typeof(Action).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // Actions are read from public static const fields. GetRawConstantValue throws for
                // any field that is not a constant, and each constant's value becomes the action
                // id.
                data.actions.Add(new InputAction((int)field.GetRawConstantValue(), field.Name));
            }
            foreach (ControllerMapID category in Enum.GetValues(typeof(ControllerMapID)))
            {
                // The category id is the enum value. Only InGame passes true for the third
                // argument.
                data.mapCategories.Add(new InputMapCategory((int)category, category.ToString(), category == ControllerMapID.InGame));
            }
            // Layout id 0 is the one every map below is created with.
            data.joystickLayouts.Add(new InputLayout(0, "Default"));
            data.playerNames.Add("Player0");

            // Every category gets a keyboard, a mouse and a joystick map, even when the mouse map
            // has no bindings.
            Keyboard(data, ControllerMapID.Global,
                (Action.Pause, KeyCode.Escape, Pole.Positive),
                (Action.Pause2, KeyCode.Tab, Pole.Positive));
            // Without bindings this adds an empty, enabled mouse map for Global.
            Mouse(data, ControllerMapID.Global);
            // Start and Back on a pad mirror Escape and Tab on the keyboard.
            Joystick(data, ControllerMapID.Global,
                (Action.Pause, Start, Pole.Positive),
                (Action.Pause2, Back, Pole.Positive));

            // One key may drive several actions. Return here raises UISubmit, AcceptMenu and
            // DanceHold together, and Escape both cancel actions.
            Keyboard(data, ControllerMapID.UI,
                (Action.UIHorizontal, KeyCode.RightArrow, Pole.Positive),
                (Action.UIHorizontal, KeyCode.LeftArrow, Pole.Negative),
                (Action.UIHorizontal, KeyCode.D, Pole.Positive),
                (Action.UIHorizontal, KeyCode.A, Pole.Negative),
                (Action.UIVertical, KeyCode.UpArrow, Pole.Positive),
                (Action.UIVertical, KeyCode.DownArrow, Pole.Negative),
                (Action.UIVertical, KeyCode.W, Pole.Positive),
                (Action.UIVertical, KeyCode.S, Pole.Negative),
                (Action.UISubmit, KeyCode.Return, Pole.Positive),
                (Action.AcceptMenu, KeyCode.Return, Pole.Positive),
                (Action.DanceHold, KeyCode.Return, Pole.Positive),
                (Action.UICancelOrBack, KeyCode.Escape, Pole.Positive),
                (Action.UICancelOrBack, KeyCode.Backspace, Pole.Positive),
                (Action.CancelMenu, KeyCode.Escape, Pole.Positive),
                (Action.CancelMenu, KeyCode.Backspace, Pole.Positive),
                (Action.MenuLeft, KeyCode.Q, Pole.Positive),
                (Action.MenuRight, KeyCode.E, Pole.Positive),
                (Action.MenuOption1, KeyCode.Alpha1, Pole.Positive),
                (Action.MenuOption2, KeyCode.Alpha2, Pole.Positive),
                (Action.MenuOption3, KeyCode.Alpha3, Pole.Positive),
                (Action.MenuOption4, KeyCode.Alpha4, Pole.Positive),
                (Action.SkipSequence, KeyCode.LeftShift, Pole.Positive),
                (Action.SkipSequenceHold, KeyCode.Space, Pole.Positive),
                (Action.PauseZoom, KeyCode.Z, Pole.Positive),
                (Action.PauseZoom, KeyCode.X, Pole.Negative));
            // The pause menu's map turns with the mouse while its right button drags it.
            Mouse(data, ControllerMapID.UI,
                (Action.PauseZoom, MouseWheel, Pole.Positive),
                (Action.PauseRotateY, MouseX, Pole.Positive),
                (Action.PauseRotateX, MouseY, Pole.Positive));
            // On the pad, the stick feeds UIHorizontal and UIVertical as full axes, so the pole
            // given with it is ignored. The D-pad keeps its poles as buttons.
            Joystick(data, ControllerMapID.UI,
                (Action.UIHorizontal, LeftStickX, Pole.Positive),
                (Action.UIHorizontal, DPadRight, Pole.Positive),
                (Action.UIHorizontal, DPadLeft, Pole.Negative),
                (Action.UIVertical, LeftStickY, Pole.Positive),
                (Action.UIVertical, DPadUp, Pole.Positive),
                (Action.UIVertical, DPadDown, Pole.Negative),
                (Action.UISubmit, ButtonA, Pole.Positive),
                (Action.AcceptMenu, ButtonA, Pole.Positive),
                (Action.DanceHold, ButtonA, Pole.Positive),
                (Action.UICancelOrBack, ButtonB, Pole.Positive),
                (Action.CancelMenu, ButtonB, Pole.Positive),
                (Action.MenuLeft, LeftBumper, Pole.Positive),
                (Action.MenuRight, RightBumper, Pole.Positive),
                (Action.MenuOption1, ButtonX, Pole.Positive),
                (Action.MenuOption2, ButtonY, Pole.Positive),
                (Action.MenuOption3, LeftTrigger, Pole.Positive),
                (Action.MenuOption4, RightTrigger, Pole.Positive),
                (Action.SkipSequence, ButtonX, Pole.Positive),
                (Action.SkipSequenceHold, ButtonY, Pole.Positive),
                (Action.PauseZoom, RightTrigger, Pole.Positive),
                (Action.PauseZoom, LeftTrigger, Pole.Negative),
                (Action.PauseRotateY, RightStickX, Pole.Positive),
                (Action.PauseRotateX, RightStickY, Pole.Positive));

            // Keyboard movement splits each axis into two keys, D for positive and A for negative
            // horizontal, because keys bind as single poles.
            Keyboard(data, ControllerMapID.InGame,
                (Action.MoveHorizontal, KeyCode.D, Pole.Positive),
                (Action.MoveHorizontal, KeyCode.A, Pole.Negative),
                (Action.MoveVertical, KeyCode.W, Pole.Positive),
                (Action.MoveVertical, KeyCode.S, Pole.Negative),
                (Action.Jump, KeyCode.Space, Pole.Positive),
                (Action.Boost, KeyCode.LeftShift, Pole.Positive),
                (Action.Slide, KeyCode.LeftControl, Pole.Positive),
                (Action.Spray, KeyCode.F, Pole.Positive),
                (Action.Trick1, KeyCode.Q, Pole.Positive),
                (Action.Trick2, KeyCode.E, Pole.Positive),
                (Action.Trick3, KeyCode.R, Pole.Positive),
                (Action.SwitchStyle, KeyCode.C, Pole.Positive),
                (Action.Walk, KeyCode.LeftAlt, Pole.Positive),
                (Action.Dance, KeyCode.G, Pole.Positive),
                (Action.PhoneUp, KeyCode.UpArrow, Pole.Positive),
                (Action.PhoneDown, KeyCode.DownArrow, Pole.Positive),
                (Action.PhoneLeft, KeyCode.LeftArrow, Pole.Positive),
                (Action.PhoneRight, KeyCode.RightArrow, Pole.Positive));
            Mouse(data, ControllerMapID.InGame,
                (Action.LookHorizontal, MouseX, Pole.Positive),
                (Action.LookVertical, MouseY, Pole.Positive),
                (Action.Spray, LeftMouseButton, Pole.Positive));
            // The triggers (10 and 11) are above RightStickY, so Spray and Boost bind as buttons,
            // not axes.
            Joystick(data, ControllerMapID.InGame,
                (Action.MoveHorizontal, LeftStickX, Pole.Positive),
                (Action.MoveVertical, LeftStickY, Pole.Positive),
                (Action.LookHorizontal, RightStickX, Pole.Positive),
                (Action.LookVertical, RightStickY, Pole.Positive),
                (Action.Jump, ButtonA, Pole.Positive),
                (Action.Trick1, ButtonX, Pole.Positive),
                (Action.Trick2, ButtonY, Pole.Positive),
                (Action.Trick3, ButtonB, Pole.Positive),
                (Action.Spray, LeftTrigger, Pole.Positive),
                (Action.Boost, RightTrigger, Pole.Positive),
                (Action.SwitchStyle, LeftBumper, Pole.Positive),
                (Action.Slide, RightBumper, Pole.Positive),
                (Action.Walk, LeftStickButton, Pole.Positive),
                (Action.Dance, RightStickButton, Pole.Positive),
                (Action.PhoneUp, DPadUp, Pole.Positive),
                (Action.PhoneRight, DPadRight, Pole.Positive),
                (Action.PhoneDown, DPadDown, Pole.Positive),
                (Action.PhoneLeft, DPadLeft, Pole.Positive));

            // Debug scrolling splits one action across PageUp (positive) and PageDown (negative).
            Keyboard(data, ControllerMapID.Debug,
                (Action.DebugMenuScroll, KeyCode.PageUp, Pole.Positive),
                (Action.DebugMenuScroll, KeyCode.PageDown, Pole.Negative),
                (Action.DebugMenuScrollToTop, KeyCode.Home, Pole.Positive),
                (Action.DebugMenuScrollToBottom, KeyCode.End, Pole.Positive),
                (Action.DevLoadNextSceneBundle, KeyCode.F5, Pole.Positive));
            Mouse(data, ControllerMapID.Debug);
            // RightStickY binds as a full axis, so the single binding covers both scroll
            // directions.
            Joystick(data, ControllerMapID.Debug,
                (Action.DebugMenuScroll, RightStickY, Pole.Positive));

            Keyboard(data, ControllerMapID.Graffiti,
                (Action.MoveHorizontal, KeyCode.D, Pole.Positive),
                (Action.MoveHorizontal, KeyCode.A, Pole.Negative),
                (Action.MoveVertical, KeyCode.W, Pole.Positive),
                (Action.MoveVertical, KeyCode.S, Pole.Negative),
                (Action.GraffitiCancel, KeyCode.Escape, Pole.Positive));
            Mouse(data, ControllerMapID.Graffiti,
                (Action.LookHorizontal, MouseX, Pole.Positive),
                (Action.LookVertical, MouseY, Pole.Positive));
            Joystick(data, ControllerMapID.Graffiti,
                (Action.MoveHorizontal, LeftStickX, Pole.Positive),
                (Action.MoveVertical, LeftStickY, Pole.Positive),
                (Action.LookHorizontal, RightStickX, Pole.Positive),
                (Action.LookVertical, RightStickY, Pole.Positive),
                (Action.GraffitiCancel, ButtonB, Pole.Positive));

            // CancelBinding uses Escape on keyboard and Back on a pad.
            Keyboard(data, ControllerMapID.Remapping,
                (Action.CancelBinding, KeyCode.Escape, Pole.Positive));
            Mouse(data, ControllerMapID.Remapping);
            Joystick(data, ControllerMapID.Remapping,
                (Action.CancelBinding, Back, Pole.Positive));

            Keyboard(data, ControllerMapID.PhotoAlbum,
                (Action.PhotoView, KeyCode.Space, Pole.Positive),
                (Action.PhotoBack, KeyCode.Z, Pole.Positive),
                (Action.PhotoDelete, KeyCode.Delete, Pole.Positive));
            Mouse(data, ControllerMapID.PhotoAlbum);
            Joystick(data, ControllerMapID.PhotoAlbum,
                (Action.PhotoView, ButtonY, Pole.Positive),
                (Action.PhotoBack, Back, Pole.Positive),
                (Action.PhotoDelete, ButtonX, Pole.Positive));
            return data;
        }

        private static void Keyboard(UserData data, ControllerMapID category, params (int action, KeyCode key, Pole pole)[] bindings)
        {
            // Created with the category's id and layout 0. Unlike the mouse and joystick maps, its
            // enabled flag is not set here.
            KeyboardMap map = new KeyboardMap(category.ToInt(), 0);
            foreach ((int action, KeyCode key, Pole pole) in bindings)
            {
                Add(map, ElementAssignment.KeyboardKeyAssignment(key, ModifierKeyFlags.None, action, pole));
            }
            // Every map for every category lands in the same defaultMaps list.
            data.defaultMaps.Add(map);
        }

        private static void Mouse(UserData data, ControllerMapID category, params (int action, int element, Pole pole)[] bindings)
        {
            // Mouse maps start enabled.
            data.defaultMaps.Add(Elements(new MouseMap(category.ToInt(), 0), true, bindings));
        }

        private static void Joystick(UserData data, ControllerMapID category, params (int action, int element, Pole pole)[] bindings)
        {
            // Joystick maps start disabled; the summary above says GameInput enables the
            // categories in use when a pad connects.
            data.defaultMaps.Add(Elements(new JoystickMap(category.ToInt(), 0), false, bindings));
        }

        /// <summary>Sticks, mouse movement and the wheel bind as full axes; everything else as buttons.</summary>
        private static ControllerMap Elements(ControllerMap map, bool enabled, (int action, int element, Pole pole)[] bindings)
        {
            map.enabled = enabled;
            foreach ((int action, int element, Pole pole) in bindings)
            {
                // The cut-off depends on the map type. On a mouse, 0 to 2 count as axes; on a
                // joystick, 0 to 3 do. So the same index 2 is an axis on both, but index 3 is a
                // button only on the mouse.
                bool axis = map.controllerType == ControllerType.Mouse ? element <= MouseWheel : element <= RightStickY;
                // Full-axis assignments carry no pole, so the pole matters only for button
                // assignments.
                Add(map, axis ? ElementAssignment.FullAxisAssignment(element, action, false) : ElementAssignment.ButtonAssignment(element, action, pole));
            }
            return map;
        }

        private static void Add(ControllerMap map, ElementAssignment assignment)
        {
            // A false result means the map could not create the assignment, so building stops with
            // the offending action's id.
            if (!map.CreateElementMap(assignment))
            {
                throw new InvalidOperationException("No such element for action " + assignment.actionId);
            }
        }
    }
}
