namespace Reptile
{
    /// <summary>
    /// The map categories the game switches between as whole sets (BaseModule). Constants rather
    /// than an enum, since GameInput.EnableControllerMap takes the id as an int.
    /// </summary>
    public static class ControllerMap
    {
        public const int GlobalMap = (int)ControllerMapID.Global;
        public const int Menu = (int)ControllerMapID.UI;
        public const int InGame = (int)ControllerMapID.InGame;
        public const int Graffiti = (int)ControllerMapID.Graffiti;
    }
}
