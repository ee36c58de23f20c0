using System;
using Rewired;

namespace Reptile
{
    /// <summary>
    /// Gives the GUID that identifies a controller's family, for its saved maps and button glyphs.
    /// </summary>
    public interface IRewiredControllerGuidHandler : IDisposable
    {
        Guid GetControllerGuid(Controller controller);

        /// <summary>
        /// The GUID used when the player has no controller of the asked type.
        /// </summary>
        Guid GetDefaultControllerGuid();
    }
}
