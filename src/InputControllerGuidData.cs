/*
 * Stores controller GUID strings set on a Unity asset and turns them into a lookup from Steam
 * input type to parsed Guid. GenerateSteamInputTypesDictionary must run before
 * GetGuidForSteamInputType, since the lookup reads the dictionary it builds. Several Steam types
 * share one string: PS3 and PS4 both map to the DualShock 4 GUID, and Steam Deck maps to the Steam
 * Controller GUID.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(fileName = "InputControllerGuidData", menuName = "Reptile/Input/Input Controller Guid Data", order = 0)]
    public class InputControllerGuidData : ScriptableObject
    {
        /// <summary>
        /// add all your GUIDs to populate the dictionary with
        /// </summary>
        public string dualShock4Guid = String.Empty;
        public string dualSenseGuid = String.Empty;
        public string xbox360Guid = String.Empty;
        public string xboxOneGuid = String.Empty;
        public string steamControllerGuid = String.Empty;
        public string switchProControllerGuid = String.Empty;
        
        /// <summary>
        /// Stays null until GenerateSteamInputTypesDictionary runs, and is replaced on each call,
        /// so edits to the strings only take effect after regenerating.
        /// </summary>
        private Dictionary<ESteamInputType, Guid> steamInputTypeGuids;
        
        /// <summary>
        /// add in any other controller GUIDs you want to name and have available in here... Note that you may need to also add mappings in Rewired for these!
        /// </summary>
        public void GenerateSteamInputTypesDictionary()
        {
            steamInputTypeGuids = new Dictionary<ESteamInputType, Guid>();
            // Each string used here must be in a format new Guid(string) accepts; an empty or
            // malformed one throws FormatException and leaves the dictionary partly filled.
            steamInputTypeGuids.Add(ESteamInputType.k_ESteamInputType_PS3Controller, new Guid(dualShock4Guid));
            steamInputTypeGuids.Add(ESteamInputType.k_ESteamInputType_PS4Controller, new Guid(dualShock4Guid));
            steamInputTypeGuids.Add(ESteamInputType.k_ESteamInputType_PS5Controller, new Guid(dualSenseGuid));
            steamInputTypeGuids.Add(ESteamInputType.k_ESteamInputType_GenericXInput, new Guid(xbox360Guid));
            steamInputTypeGuids.Add(ESteamInputType.k_ESteamInputType_XBox360Controller, new Guid(xbox360Guid));
            steamInputTypeGuids.Add(ESteamInputType.k_ESteamInputType_XBoxOneController, new Guid(xboxOneGuid));
            steamInputTypeGuids.Add(ESteamInputType.k_ESteamInputType_SteamController, new Guid(steamControllerGuid));
            steamInputTypeGuids.Add(ESteamInputType.k_ESteamInputType_SwitchProController, new Guid(switchProControllerGuid));
            steamInputTypeGuids.Add(ESteamInputType.k_ESteamInputType_SteamDeckController, new Guid(steamControllerGuid));
        }

        public Guid GetGuidForSteamInputType(ESteamInputType steamInputType)
        {
            var guidValue = Guid.Empty;
            // On a miss TryGetValue sets guidValue to Guid.Empty, so a Steam type with no entry
            // gives Guid.Empty instead of throwing.
            steamInputTypeGuids.TryGetValue(steamInputType, out guidValue);
            return guidValue;
        }
    }
}
