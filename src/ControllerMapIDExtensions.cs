namespace Reptile
{
    public static class ControllerMapIDExtensions
    {
        /// <summary>
        /// The category id, for GameInput's map calls that take ints.
        /// </summary>
        public static int ToInt(this ControllerMapID controllerMapID)
        {
            return (int)controllerMapID;
        }
    }
}
