/*
 * Adds an editor Create-menu asset that holds the name of the stage to start from, empty by
 * default.
 */
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(fileName = "GameParameters", menuName = "Reptile/GameSetup/GameParameters", order = 53)]
    public class GameParameters : ScriptableObject
    {
        public string startFromStage = string.Empty;
    }
}
