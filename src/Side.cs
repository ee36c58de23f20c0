namespace Reptile
{
    /// <summary>
    /// The eight directions on a graffiti spot's plane, going round from UP to the left: 0 up, 1
    /// up-left, 2 left, 3 down-left, 4 down, 5 down-right, 6 right, 7 up-right. The graffiti
    /// game casts its candidate index to Side and the slash animations are named after these
    /// names. MAX counts them.
    /// </summary>
    public enum Side
    {
        NONE = -1,
        UP,
        UP_LEFT,
        LEFT,
        DOWN_LEFT,
        DOWN,
        DOWN_RIGHT,
        RIGHT,
        UP_RIGHT,
        MAX
    }
}
