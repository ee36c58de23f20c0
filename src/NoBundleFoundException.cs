using System;

namespace Reptile
{
    /// <summary>
    /// This Exception should be used when someone tries to use a scene's content which is delivered via an assetbundle, but the assetbundle
    /// has not been loaded yet.
    /// Make sure all asset bundles are loaded at the beginning of the scene transition phase.
    /// </summary>
    public class NoBundleFoundException : Exception
    {
        /// <summary>
        /// Kept so ToString can repeat the bundle name; the base message already carries the same
        /// text.
        /// </summary>
        private string assetBundleName = string.Empty;

        public NoBundleFoundException(string assetBundleName) : base("Could not find asset bundle with name: " + assetBundleName + ", make sure it is loaded before using it")
        {
            this.assetBundleName = assetBundleName;
        }

        /// <summary>
        /// Same wording as the base message, with the stack trace added. The trace is empty if the
        /// exception is built but never thrown.
        /// </summary>
        public override string ToString()
        {
            return "Could not find asset bundle with name: " + this.assetBundleName + ", make sure it is loaded before using it \n" + this.StackTrace;
        }
    }
}
