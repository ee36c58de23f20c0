namespace Reptile
{
    /// <summary>
    /// Raised by the localizer after it switched to another language.
    /// </summary>
    public delegate void OnLanguageChangedHandler(IGameTextLocalizer localizer);
}
