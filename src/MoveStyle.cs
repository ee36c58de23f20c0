namespace Reptile
{
    /// <summary>
    /// ON_FOOT to SPECIAL_SKATEBOARD are 0 to 4: they index the move style textures and give the
    /// sound collections MoveStyle_0 to MoveStyle_4 (8 + value). ON_GROUND is ON_FOOT. The values
    /// are listed in ascending order (NONE, being -1, last) and each first name is the one
    /// ToString gives, which the texture names are built from.
    /// </summary>
    public enum MoveStyle
    {
        ON_FOOT = 0,
        ON_GROUND = 0,
        BMX = 1,
        SKATEBOARD = 2,
        INLINE = 3,
        SPECIAL_SKATEBOARD = 4,
        NONE = -1
    }
}
