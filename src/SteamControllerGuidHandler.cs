/*
 * Supplies controller GUIDs from Steam Input by mapping each Rewired controller id, used as a
 * Steam gamepad index, to its Steam input type and then to a GUID from InputControllerGuidData.
 * The constructor builds the GUID dictionary, subscribes Update to Core.OnUpdate and does one
 * refresh so lookups work before the first update. Every update runs a Steam Input frame, refills
 * the handle buffer and rebuilds the index-to-type map.
 */
using System;
using System.Collections.Generic;
using Steamworks;

namespace Reptile
{
    public class SteamControllerGuidHandler : RewiredControllerGuidHandler
    {
        private int nSteamControllersConnected;
        private Dictionary<int, ESteamInputType> steamInputTypesByGamepadIndex;
        private InputHandle_t[] cachedSteamInputHandles;

        public SteamControllerGuidHandler(InputControllerGuidData inputControllerGuidData, APlatform platform) : base(
            inputControllerGuidData, platform)
        {
            cachedSteamInputHandles = new InputHandle_t[Constants.STEAM_INPUT_MAX_CONTROLLERS];
            steamInputTypesByGamepadIndex = new Dictionary<int, ESteamInputType>();
            // Must run before any GUID lookup, because GetGuidForSteamInputType reads the
            // dictionary this builds.
            inputControllerGuidData.GenerateSteamInputTypesDictionary();
            Core.OnUpdate += Update;
            RunSteamInputFrame();
            CacheConnectedSteamInputControllers();
            CacheSteamInputTypesByGamepadIndex();
        }

        public override void Dispose()
        {
            Core.OnUpdate -= Update;
        }

        public void Update()
        {
            RunSteamInputFrame();
            CacheConnectedSteamInputControllers();
            CacheSteamInputTypesByGamepadIndex();
        }

        public override Guid GetControllerGuid(Rewired.Controller controller)
        {
            return GetGuidForCurrentSteamController(controller);
        }

        private Guid GetGuidForCurrentSteamController(Rewired.Controller controller)
        {
            // With no Steam controllers connected, the base class's GUID logic is used.
            if (nSteamControllersConnected <= 0) return base.GetControllerGuid(controller);
            var steamInputType = ESteamInputType.k_ESteamInputType_GenericXInput;
            // A controller id missing from the map falls back to GenericXInput, which resolves to
            // the Xbox 360 GUID; for example id 2 with no Steam entry gets xbox360Guid.
            if (!steamInputTypesByGamepadIndex.TryGetValue(controller.id, out steamInputType))
                steamInputType = ESteamInputType.k_ESteamInputType_GenericXInput;
            return inputControllerGuidData.GetGuidForSteamInputType(steamInputType);
        }
        
        private void RunSteamInputFrame()
        {
            SteamInput.RunFrame();
        }

        private void CacheConnectedSteamInputControllers()
        {
            // Clears the buffer first so handles from a previous frame don't linger past the new
            // connected count.
            Array.Clear(cachedSteamInputHandles, 0, cachedSteamInputHandles.Length);
            nSteamControllersConnected = SteamInput.GetConnectedControllers(cachedSteamInputHandles);
        }

        private void CacheSteamInputTypesByGamepadIndex()
        {
            steamInputTypesByGamepadIndex.Clear();
            for (int i = 0; i < cachedSteamInputHandles.Length; i++)
            {
                int gamePadIndex = SteamInput.GetGamepadIndexForController(cachedSteamInputHandles[i]);
                // Handles with a negative gamepad index are skipped; Add throws if two handles
                // report the same index.
                if (gamePadIndex < 0) continue;
                var steamInputType = SteamInput.GetInputTypeForHandle(cachedSteamInputHandles[i]);
                steamInputTypesByGamepadIndex.Add(gamePadIndex, steamInputType);
            }
        }
    }
}
