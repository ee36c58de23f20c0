namespace Reptile
{
    /// <summary>
    /// Engine layer numbers that stop movers: 9 holds player colliders, 25 street life and 17
    /// enemies, as the transform mover tests them.
    /// </summary>
    public enum Layers
    {
        PLAYERCOL = 9,
        IK_TARGET = 17,
        TERRAIN_TRICKABLE = 25
    }
}
