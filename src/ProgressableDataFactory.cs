using System;
using System.Collections.Generic;

/*
    This factory is used in order to generate progressable data based on the Progressable
    enum type. This is a form of type safety in order to mitigate the possability that
    someone can make a mistake and treat a data object as one of another type instead of
    the type signified.
*/
namespace Reptile
{
    /// <summary>
    /// Maps each ProgressableType to a constructor for its data class. A type with no entry makes
    /// Create throw KeyNotFoundException.
    /// </summary>
    public static class ProgressableDataFactory
    {
        static Dictionary<ProgressableType, Func<ProgressableData>> progressableTypes =
            new Dictionary<ProgressableType, Func<ProgressableData>>();
        static bool isInitialized = false;

        static void Init()
        {
            progressableTypes.Add(ProgressableType.GRAFFITI_SPOT_PROGRESS,
                () => { return new GraffitiSpotProgress(); });
            progressableTypes.Add(ProgressableType.ENCOUNTER_PROGRESS, () => { return new EncounterProgress(); });
            progressableTypes.Add(ProgressableType.NPC_PROGRESS, () => { return new NPCProgress(); });
            progressableTypes.Add(ProgressableType.OBJECT_PROGRESS, () => { return new ObjectProgress(); });
            progressableTypes.Add(ProgressableType.STAGE_TRANSITION_PROGRESS,
                () => { return new StageTransitionProgress(); });
            progressableTypes.Add(ProgressableType.COLLECTABLE_PROGRESS, () => { return new CollectableProgress(); });
            progressableTypes.Add(ProgressableType.PHOTO_PROGRESS, () => { return new PhotoObjectProgress(); });

            isInitialized = true;
        }

        public static ProgressableData Create(ProgressableType type)
        {
            // The map is filled on the first Create. Init must run only once, because Add throws
            // on a duplicate key.
            if (!isInitialized)
            {
                Init();
            }

            // Each call returns a new instance with default field values.
            return progressableTypes[type].Invoke();
        }
    }
}
