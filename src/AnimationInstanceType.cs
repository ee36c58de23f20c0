namespace Reptile
{
    /// <summary>
    /// 0 is reserved; 1 to 4 are the instanced animation sets, each loaded from the asset of its
    /// name.
    /// </summary>
    public enum AnimationInstanceType
    {
        NONE = 0,
        INSTANCE_1 = 1,
        INSTANCE_2 = 2,
        INSTANCE_3 = 3,
        INSTANCE_4 = 4
    }
}
