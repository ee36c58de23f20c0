/*
 * Defines assets, created from the editor menu, that hold each platform's settings. One holds the
 * button sprite data, a reference to a language set, and a default controller GUID and controller
 * type. The other holds the languages the platform offers, with arrays of their display names and
 * apply texts.
 */
using Rewired;
using TMPro;
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(fileName = "PlatformData", menuName = "Reptile/Platform/Platform data", order = 0)]
    public class PlatformData : ScriptableObject
    {
        [Tooltip("Assign the platform dependant button sprite data here")]
        public ButtonSpriteData buttonSpriteData = null;

        public PlatformLanguages languageData = null;
        public string defaultControllerGuid;
        public ControllerType defaultControllerType = ControllerType.Joystick;
    }

    [CreateAssetMenu(fileName = "PlatformLanguages", menuName = "Reptile/Platform/Platform languages", order = 1)]
    public class PlatformLanguages : ScriptableObject
    {
        [Tooltip("Set the languages that are available on this platform")]
        public SystemLanguage[] availableLanguages = null;
        public string[] availableLanguagesNames = null;
        public string[] availableLanguagesApplyText = null;
    }
}
