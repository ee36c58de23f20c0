/*
 * Wraps Rewired players to resolve each player's current controller, its GUID, its control maps
 * and joystick vibration, and to report last-active-controller changes. Player 0 is served from
 * the player passed to the constructor, and other ids are looked up through RewiredUtility. Most
 * queries prefer the player's last active controller and fall back to a first-assigned one chosen
 * by controller type or by the platform default type. Listener registration merges all subscribers
 * into one private event, while Rewired receives at most one OnLastActiveControllerChanged hook
 * per player id, tracked in listeningForPlayers. Dispose unhooks those Rewired hooks and clears
 * every subscriber.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Reptile
{
    public class RewiredControllerHandler : IDisposable
    {
        /// <summary>
        /// Returned by the id lookups when no controller or player matches.
        /// </summary>
        private const int NO_PLAYER_ID = -1;

        private const int LEFT_VIBRATION_MOTOR_INDEX = 0;
        private const int RIGHT_VIBRATION_MOTOR_INDEX = 1;

        public delegate void GameInputLastActiveControllerChangedDelegate(int playerid, ControllerType controllerType);

        /// <summary>
        /// Shared by every player being listened to, so each subscriber hears changes from all of
        /// those players, not only the one it registered with.
        /// </summary>
        private event GameInputLastActiveControllerChangedDelegate OnGameInputLastActiveControllerChanged;

        /// <summary>
        /// Player ids whose Rewired helper currently holds the OnLastActiveControllerChanged hook,
        /// so the hook is added once per player.
        /// </summary>
        private List<int> listeningForPlayers = new List<int>();

        private Rewired.Player firstRewiredPlayer;
        private IRewiredControllerGuidHandler rewiredControllerGuidHandler;
        private APlatform platform ;

        public RewiredControllerHandler(Rewired.Player firstRewiredPlayer, IRewiredControllerGuidHandler rewiredControllerGuidHandler, APlatform platform)
        {
            this.firstRewiredPlayer = firstRewiredPlayer;
            this.rewiredControllerGuidHandler = rewiredControllerGuidHandler;
            this.platform = platform;
        }

        public void Dispose()
        {
            // Runs before the list is cleared, because DisposeControllerListeners walks
            // listeningForPlayers to find which Rewired players to unhook.
            DisposeControllerListeners();
            listeningForPlayers.Clear();
            listeningForPlayers = null;
            firstRewiredPlayer = null;
        }

        public bool IsAnyJoystickConnected()
        {
            if (!ReInput.isReady) return false;
            return ReInput.controllers.joystickCount > 0;
        }

        /// <summary>
        /// Three outcomes: Guid.Empty when the player can't be resolved, the GUID handler's default
        /// when the player has no controller of this type, otherwise the handler's GUID for the
        /// resolved controller.
        /// </summary>
        public Guid GetPlayerCurrentControllerTypeGuid(ControllerType controllerType, int playerId = 0)
        {
            var rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return Guid.Empty;
            var rewiredController = GetPlayerCurrentControllerByType(controllerType, playerId);
            if (rewiredController == null) return rewiredControllerGuidHandler.GetDefaultControllerGuid();
            return rewiredControllerGuidHandler.GetControllerGuid(rewiredController);
        }

        public Controller GetPlayerCurrentController(int playerId = 0)
        {
            var controller = GetPlayerLastActiveController(playerId);
            // With no last active controller yet (for example before any input), falls back to the
            // first assigned controller for the platform's default type.
            if (controller == null) controller = GetPlayerFirstAssignedController(playerId);
            return controller;
        }

        public int GetPlayerCurrentControllerId(ControllerType controllerType, int playerId = 0)
        {
            var controller = GetPlayerCurrentControllerByType(controllerType, playerId);
            // Returns NO_PLAYER_ID (-1) here as the no-controller value.
            if (controller == null) return NO_PLAYER_ID;
            return controller.id;
        }

        public Controller GetPlayerCurrentControllerByType(ControllerType controllerType, int playerId = 0)
        {
            var controller = GetPlayerLastActiveControllerByType(controllerType, playerId);
            if (controller == null) controller = GetPlayerFirstAssignedControllerByType(controllerType, playerId);
            return controller;
        }

        public Controller GetPlayerLastActiveController(int playerId = 0)
        {
            var rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return null;

            return rewiredPlayer.controllers.GetLastActiveController();
        }

        public Controller GetPlayerFirstAssignedController(int playerId = 0)
        {
            var rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return null;
            // A platform whose default type is Joystick gets the player's first joystick; any
            // other default, mouse included, gets the keyboard.
            if(this.platform.PlatformDefaultControllerType == ControllerType.Joystick) return GetPlayerFirstJoystickController(rewiredPlayer);
            return GetPlayerKeyboardController(rewiredPlayer);
        }

        public Controller GetPlayerLastActiveControllerByType(ControllerType controllerType, int playerId = 0)
        {
            var rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return null;

            return rewiredPlayer.controllers.GetLastActiveController(controllerType);
        }

        public Controller GetPlayerFirstAssignedControllerByType(ControllerType controllerType, int playerId = 0)
        {
            var rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return null;

            // Types outside Joystick, Keyboard and Mouse fall through and return null.
            switch (controllerType)
            {
                case ControllerType.Joystick:
                    return GetPlayerFirstJoystickController(rewiredPlayer);

                case ControllerType.Keyboard:
                    return GetPlayerKeyboardController(rewiredPlayer);

                case ControllerType.Mouse:
                    return GetPlayerMouseController(rewiredPlayer);
            }

            return null;
        }

        public Joystick GetPlayerCurrentJoystick(int playerId = 0)
        {
            var rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return null;

            // Skips the lookup when the player owns no joysticks.
            if (rewiredPlayer.controllers.joystickCount <= 0) return null;

            var controller = GetPlayerCurrentControllerByType(ControllerType.Joystick, playerId);

            if (controller == null) return null;

            // Matches by id to return the player's own Joystick object; a controller id not among
            // the player's joysticks ends in null.
            foreach (var joystick in rewiredPlayer.controllers.Joysticks)
            {
                if (joystick.id == controller.id)
                {
                    return joystick;
                }
            }

            return null;
        }

        public void AddListenerForLastActiveControllerChanged(
            GameInputLastActiveControllerChangedDelegate playerActiveControllerChangedDelegate, int playerId = 0)
        {
            var rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return;

            // Silently does nothing when the player id can't be resolved, so no subscription is
            // made.
            AddLastActiveControllerChangedListener(playerActiveControllerChangedDelegate, rewiredPlayer);
        }

        public void RemoveListenerForLastActiveControllerChanged(
            GameInputLastActiveControllerChangedDelegate playerActiveControllerChangedDelegate, int playerId = 0)
        {
            var rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return;

            RemoveLastActiveControllerChangedListener(playerActiveControllerChangedDelegate, rewiredPlayer);
        }

        public IEnumerable<Rewired.ControllerMap> GetAllPlayerControllerMaps(int playerId = 0)
        {
            var rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return null;

            return rewiredPlayer.controllers.maps.GetAllMaps();
        }

        public Rewired.ControllerMap GetControllerMap(int controllerMapCategoryId, Controller controller, int playerId = 0)
        {
            var rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return null;

            return rewiredPlayer.controllers.maps.GetFirstMapInCategory(controller, controllerMapCategoryId);
        }

        public Rewired.ControllerMap GetControllerMapByType(int controllerMapCategoryId, Controller controller,
            ControllerType controllerType, int playerId = 0)
        {
            var rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return null;

            // Looks up by type and controller.id rather than by the controller object, so
            // controller must be non-null.
            return rewiredPlayer.controllers.maps.GetFirstMapInCategory(controllerType, controller.id,
                controllerMapCategoryId);
        }

        public Rewired.Player.ControllerHelper GetPlayerControllerHelper(int playerId = 0)
        {
            var rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return null;
            return rewiredPlayer.controllers;
        }

        /// <summary>
        /// Returns the ID of the Rewired Player this Controller is assigned to. Returns -1 if the Controller is not assigned to any Player.
        /// </summary>
        public int GetAssignedPlayerIDForController(Controller controller)
        {
            int playerCount = ReInput.players.allPlayerCount;
            var allPlayers = ReInput.players.AllPlayers;
            // Returns the first player whose controllers contain this one, scanning in AllPlayers
            // order.
            for (int i = 0; i < playerCount; i++)
            {
                if (allPlayers[i].controllers.ContainsController(controller)) return allPlayers[i].id;
            }

            return NO_PLAYER_ID;
        }

        public void SetVibrationOnJoystick(Joystick joystick, float leftMotor, float rightMotor, float duration)
        {
            if (joystick == null) return;
            if (!joystick.supportsVibration) return;

            // Motor 0 takes the left value and motor 1 the right; a single-motor joystick gets
            // only the left value and motors beyond the second are left alone.
            if (joystick.vibrationMotorCount > 0)
            {
                joystick.SetVibration(LEFT_VIBRATION_MOTOR_INDEX, leftMotor, duration);
            }

            if (joystick.vibrationMotorCount > 1)
            {
                joystick.SetVibration(RIGHT_VIBRATION_MOTOR_INDEX, rightMotor, duration);
            }
        }

        public void SetVibrationOnCurrentJoystick(float leftMotor, float rightMotor, float duration, int playerId = 0)
        {
            var joystick = GetPlayerCurrentJoystick(playerId);
            if (joystick == null) return;
            SetVibrationOnJoystick(joystick, leftMotor, rightMotor, duration);
        }

        public void StopVibrationOnCurrentJoystick(int playerId = 0)
        {
            var joystick = GetPlayerCurrentJoystick(playerId);
            if (joystick == null) return;
            StopVibrationOnJoystick(joystick);
        }

        public void StopVibrationOnJoystick(Joystick joystick)
        {
            if (joystick == null) return;
            if (!joystick.supportsVibration) return;
            joystick.StopVibration();
        }

        private void DisposeControllerListeners()
        {
            // Unhooks Rewired for every tracked player first, then removes each subscriber one by
            // one from the private event.
            for (int i = 0; i < listeningForPlayers.Count; i++)
            {
                DisposeControllerListenerForPlayer(listeningForPlayers[i]);
            }

            if (OnGameInputLastActiveControllerChanged == null) return;
            // Works on a copied invocation list, so removing entries from the event inside the
            // loop does not disturb the iteration.
            var invocations = OnGameInputLastActiveControllerChanged.GetInvocationList();
            for (int i = 0; i < invocations.Length; i++)
            {
                OnGameInputLastActiveControllerChanged -= invocations[i] as GameInputLastActiveControllerChangedDelegate;
            }
        }

        private void DisposeControllerListenerForPlayer(int playerId)
        {
            var rewiredPlayer = GetRewiredPlayer(playerId);
            if (rewiredPlayer == null) return;
            rewiredPlayer.controllers.RemoveLastActiveControllerChangedDelegate(OnLastActiveControllerChanged);
        }

        private Controller GetPlayerFirstJoystickController(Rewired.Player rewiredPlayer)
        {
            if (rewiredPlayer == null) return null;
            if (rewiredPlayer.controllers.joystickCount > 0)
            {
                return rewiredPlayer.controllers.Joysticks[0];
            }

            return null;
        }

        private Controller GetPlayerKeyboardController(Rewired.Player rewiredPlayer)
        {
            if (rewiredPlayer == null) return null;
            // The mouse lookup below checks the same nativeKeyboardSupport flag; when it is false
            // the keyboard case returns null.
            if (!ReInput.configuration.nativeKeyboardSupport) return null;
            return rewiredPlayer.controllers.Keyboard;
        }

        private Controller GetPlayerMouseController(Rewired.Player rewiredPlayer)
        {
            if (rewiredPlayer == null) return null;
            if (!ReInput.configuration.nativeKeyboardSupport) return null;
            return rewiredPlayer.controllers.Mouse;
        }

        private GameObject FindSelectableInPointerEnterGameObject(PlayerPointerEventData pointerData)
        {
            GameObject selectableObject = null;

            // Chooses the object to select: pointerEnter when it or any child carries a
            // Selectable, else its direct parent if that has one, else null. A null pointerEnter
            // also yields null, which clears the selection.
            if (pointerData != null)
            {
                if (pointerData.pointerEnter != null)
                {
                    if (pointerData.pointerEnter.GetComponentInChildren<Selectable>())
                    {
                        selectableObject = pointerData.pointerEnter;
                    }
                    else
                    {
                        Transform parent = pointerData.pointerEnter.transform.parent;
                        if (parent != null)
                        {
                            Selectable parentSelectable = parent.GetComponent<Selectable>();
                            if (parentSelectable != null)
                            {
                                selectableObject = parentSelectable.gameObject;
                            }
                        }

                    }
                }
                else
                {
                    selectableObject = pointerData.pointerEnter;
                }
            }

            return selectableObject;
        }

        private void OnLastActiveControllerChanged(Rewired.Player rewiredPlayer, Controller controller)
        {
            if (rewiredPlayer == null || controller == null) return;
            // Subscribers are told first; the UI selection work below only runs when input
            // switches to the mouse while something is selected.
            if (OnGameInputLastActiveControllerChanged != null)
                OnGameInputLastActiveControllerChanged(rewiredPlayer.id, controller.type);

            EventSystem eventSystem = EventSystem.current;
            if (controller.type == ControllerType.Mouse &&
                eventSystem != null &&
                eventSystem.currentSelectedGameObject != null)
            {
                PlayerPointerEventData tempPointerData = null;
                // Calls the input module's non-public GetPointerData by reflection; Invoke writes
                // out and ref results back into the arguments array, which is why element 3 is
                // read after the call.
                MethodInfo method = typeof(RewiredPointerInputModule).GetMethod("GetPointerData", BindingFlags.NonPublic | BindingFlags.Instance);
                object[] arguments = new object[] { 9999999, 0, -1, tempPointerData, false, PointerEventType.Mouse };
                method.Invoke(eventSystem.currentInputModule, arguments);
                tempPointerData = (PlayerPointerEventData)arguments[3];
                GameObject selectableObject = FindSelectableInPointerEnterGameObject(tempPointerData);
                // Selects what the mouse is over, or nothing, so a selection left over from
                // gamepad or keyboard navigation does not stay highlighted.
                eventSystem.SetSelectedGameObject(selectableObject, tempPointerData);
            }
        }

        private void AddLastActiveControllerChangedListener(
            GameInputLastActiveControllerChangedDelegate playerActiveControllerChangedDelegate, Rewired.Player rewiredPlayer)
        {
            if (playerActiveControllerChangedDelegate == null || rewiredPlayer == null) return;
            // The subscriber is added even if the player already has a Rewired hook; the list
            // check below only stops a second Rewired hook for the same player.
            OnGameInputLastActiveControllerChanged += playerActiveControllerChangedDelegate;
            if (listeningForPlayers.Contains(rewiredPlayer.id)) return;
            rewiredPlayer.controllers.AddLastActiveControllerChangedDelegate(OnLastActiveControllerChanged);
            listeningForPlayers.Add(rewiredPlayer.id);
        }

        private void RemoveLastActiveControllerChangedListener(
            GameInputLastActiveControllerChangedDelegate playerActiveControllerChangedDelegate, Rewired.Player rewiredPlayer)
        {
            if (playerActiveControllerChangedDelegate == null || rewiredPlayer == null) return;
            OnGameInputLastActiveControllerChanged -= playerActiveControllerChangedDelegate;
            if (!listeningForPlayers.Contains(rewiredPlayer.id)) return;
            // Keeps the Rewired hook while any subscriber remains, from any player; it is only
            // removed once the shared event is empty.
            if (OnGameInputLastActiveControllerChanged != null) return;
            rewiredPlayer.controllers.RemoveLastActiveControllerChangedDelegate(OnLastActiveControllerChanged);
            listeningForPlayers.Remove(rewiredPlayer.id);
        }

        private Rewired.Player GetRewiredPlayer(int playerId = 0)
        {
            // Player 0 always uses the cached player from the constructor and never goes through
            // RewiredUtility.
            if (playerId == 0) return firstRewiredPlayer;
            return RewiredUtility.GetRewiredPlayerByPlayerId(playerId);
        }
    }
}
