/*
 * Project asset holding the scene paths that BaseModule reduces to bare scene names for the core,
 * intro, main menu and credits scenes.
 */
using System;
using UnityEngine;

namespace Reptile 
{
    [CreateAssetMenu(fileName = "SceneLibrary", menuName = "Reptile/Scenes/Scene Library")]
    public class SceneLibrary : ScriptableObject
    {
        [SceneInspector][SerializeField] public string coreScenePath = string.Empty;
        [SceneInspector][SerializeField] public string introScenePath = string.Empty;
        [SceneInspector][SerializeField] public string mainMenuScenePath = string.Empty;
        [SceneInspector][SerializeField] public string creditsScenePath = string.Empty;
        [SceneInspector][SerializeField] public string bootstrapScenePath = string.Empty;
    }

    /// <summary>
    /// Marker attribute with no members; it only tags the path fields.
    /// </summary>
    public class SceneInspector : Attribute 
    {

    }
}
