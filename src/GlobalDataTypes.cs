/*
 * Gathers shared enums for audio sources, booster and graffiti events, camera zone modes, crews,
 * dance styles, junk props, and graffiti size and state. Several declare aliases that share a
 * value with another member, so the two names compare equal and a switch can't list both.
 */
using UnityEngine.SceneManagement;

namespace Reptile
{
    /// <summary>
    /// Values are not sequential: UI is 2, Gameplay 3 and Voices 5. UISfx and GameplaySfx are
    /// aliases for 2 and 3, so converting 3 to a string may give either name.
    /// </summary>
    public enum AudioSourceID
    {
        Gameplay = 3,
        UI = 2,
        Voices = 5,
        GameplaySfx = Gameplay,
        UISfx = UI
    }
    public enum BoosterEvent
    {
        BOOSTERS_PICKEDUP,
        BOOSTERS_GREEN_PICKEDUP,
        BOOSTERS_RED_PICKEDUP,
        BOOSTERS_COMBO_PICKEDUP,
        /// <summary>
        /// COUNT is 4, the number of booster events before it.
        /// </summary>
        COUNT
    }
    public enum CameraZoneMode
    {
        NORMAL,
        FIXED,
        PLANE_LIMITED,
        RETURN,
        ROTATEAROUND,
        FIXED_ANGLE
    }

    public enum Crew
    {
        /// <summary>
        /// NONE is 0, so a default Crew value is NONE; ROGUE is 7.
        /// </summary>
        NONE = 0,
        PLAYERS,
        FRANKS,
        ROBOTS,
        MEDUSAS,
        SAMURAIS,
        FUTURES,
        ROGUE
    }

    public enum DanceStyles
    {
        /// <summary>
        /// NONE is -1, so TOPROCK is 0 and MAX is 6, the number of styles; a default DanceStyles
        /// value is TOPROCK, not NONE.
        /// </summary>
        NONE = -1,
        TOPROCK,
        POPPING,
        HOUSEDANCE,
        BREAKING,
        HIPHOP,
        LOCKING,
        MAX
    }
    public enum DynamicJunk
    {
        SprayCap,
        SprayingCan
    }

    public enum GraffitiEvent
    {
        GRAFFITISPOT_CLAIMED = 0,
        /// <summary>
        /// The size events equal 1 plus the matching GraffitiSize value, for example L (2) and
        /// L_CLAIMED (3).
        /// </summary>
        GRAFFITISPOT_S_CLAIMED,
        GRAFFITISPOT_M_CLAIMED,
        GRAFFITISPOT_L_CLAIMED,
        GRAFFITISPOT_XL_CLAIMED,
        GRAFFITISPOT_NONE_CLAIMED,
        /// <summary>
        /// The crew events follow Crew order, each equal to 5 plus the Crew value, for example
        /// ROBOTS (3) and ROBOTS_CLAIMED (8).
        /// </summary>
        GRAFFITISPOT_PLAYERS_CLAIMED,
        GRAFFITISPOT_FRANKS_CLAIMED,
        GRAFFITISPOT_ROBOTS_CLAIMED,
        GRAFFITISPOT_MEDUSAS_CLAIMED,
        GRAFFITISPOT_SAMURAIS_CLAIMED,
        GRAFFITISPOT_FUTURES_CLAIMED,
        GRAFFITISPOT_ROGUES_CLAIMED,
        /// <summary>
        /// COUNT is 13 and comes before the COMPLETE alias, so it counts only the distinct events.
        /// </summary>
        COUNT,
        // A claimed spot is a completed graffiti; its stats also count it by size and crew.
        COMPLETE = GRAFFITISPOT_CLAIMED
    }
    public enum GraffitiSize
    {
        S = 0,
        M,
        L,
        XL,
        // The small tag, which has no target sequence.
        SML = S
    }
    public enum GraffitiState
    {
        /// <summary>
        /// NONE is -1, so a default GraffitiState is PAINTING (0), which START, STARTED and
        /// PROGRESS also equal.
        /// </summary>
        NONE = -1,
        PAINTING,
        PAINTING_COMPLETE,
        FINISHED,
        CANCEL,
        // The enemies' spots name the painting state START, STARTED or PROGRESS.
        START = PAINTING,
        STARTED = PAINTING,
        PROGRESS = PAINTING
    }
}
