using System.Collections;

namespace Reptile
{
    /// <summary>
    /// Loads one kind of the user's save data at login.
    /// </summary>
    public interface IUserSaveDataLoader
    {
        bool IsSuccess { get; }

        void ResetLoader();
        IEnumerator LoadSaveDataASync();
    }
}
