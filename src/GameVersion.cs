/*
 * Stores a three-part game version as an asset under a fixed path and name, and formats it as
 * major.minor.revision, so 1, 2 and 345 give "1.2.345".
 */
using UnityEngine;

namespace Reptile
{
    public class GameVersion : ScriptableObject
    {
        public const string GAME_VERSION_ASSET_PATH = "Assets/AutomatedBuilds/Assets";
        public const string GAME_VERSION_ASSET_NAME = "GameVersion.asset";
        
        public int major;
        public int minor;
        public int repositoryRevision;
        
        public override string ToString()
        {
            return $"{major}.{minor}.{repositoryRevision}";
        }
    }
}
