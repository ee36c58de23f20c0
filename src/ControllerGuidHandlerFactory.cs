namespace Reptile
{
    public static class ControllerGuidHandlerFactory
    {
        /// <summary>
        /// Creates a new handler on every call. GameInput owns it and disposes it in Dispose.
        /// </summary>
        public static IRewiredControllerGuidHandler CreateRewiredControllerGuidHandler(
            InputControllerGuidData inputControllerGuidData, APlatform platform)
        {
            // Currently we always use the steam guid handler.
            return new SteamControllerGuidHandler(inputControllerGuidData, platform);
        }
    }
}
