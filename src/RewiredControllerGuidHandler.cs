/*
 * Base GUID handler: a controller's GUID is its Rewired hardware type GUID, and the fallback is
 * the platform's default controller GUID. Its methods are virtual, so derived handlers can change
 * either answer.
 */
using System;
using Rewired;

namespace Reptile
{
    public class RewiredControllerGuidHandler : IRewiredControllerGuidHandler, IDisposable
    {
        /// <summary>
        /// Protected, so derived handlers can read it.
        /// </summary>
        protected InputControllerGuidData inputControllerGuidData;

        private APlatform currentPlatform;

        public RewiredControllerGuidHandler(InputControllerGuidData inputControllerGuidData, APlatform platform)
        {
            this.inputControllerGuidData = inputControllerGuidData;
            currentPlatform = platform;
        }

        public virtual Guid GetControllerGuid(Controller controller)
        {
            return controller.hardwareTypeGuid;
        }

        public virtual Guid GetDefaultControllerGuid()
        {
            return currentPlatform.PlatformDefaultControllerGuid;
        }

        public virtual void Dispose()
        {
        }
    }
}
