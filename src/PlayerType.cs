/*
 * Tells a human player apart from racer AIs, both permanent and temporary.
 */
namespace Reptile
{
    public enum PlayerType
    {
        HUMAN,
        RACER_AI,
        TEMP_RACER_AI
    }
}
