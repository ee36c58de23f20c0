namespace Reptile
{
    /// <summary>
    /// From the lightest shake to the heaviest.
    /// </summary>
    public enum ScreenShakeType
    {
        ULTRALIGHT,
        EXTRALIGHT,
        JUST_A_BIT_LIGHTER,
        LIGHT,
        MEDIUM,
        HEAVY
    }
}
