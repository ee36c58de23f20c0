/*
 * Named group options numbered 0 for Text through 5 for Skin.
 */
namespace Reptile
{
    public enum GroupOptions
    {
        Text, Dialogue, Credits, Character, Stage, Skin
    }
}
