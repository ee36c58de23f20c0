/*
 * Thin wrapper over Unity's SceneManager used by the setup instructions. Stages load by their enum
 * name. The coroutine load waits until the scene reports loaded and no popup or save-and-logout
 * hold remains. The async variants hand back the raw AsyncOperation for callers to poll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Reptile
{
    public class SceneLoader : MonoBehaviour
    {
        public IEnumerator LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            yield return LoadSceneRoutine(sceneName, loadSceneMode);
        }

        public IEnumerator LoadStage(Stage stage, LoadSceneMode loadSceneMode)
        {
            // A stage's scene is named after its enum value, so Stage.Prelude loads the scene
            // Prelude.
            yield return LoadScene(stage.ToString(), loadSceneMode);
        }

        public AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode loadSceneMode)
        {
            return LoadSceneAsyncRoutine(sceneName, loadSceneMode);
        }

        public AsyncOperation LoadStageASync(Stage stage, LoadSceneMode loadSceneMode)
        {
            return LoadSceneAsync(stage.ToString(), loadSceneMode);
        }

        /// <summary>
        /// SceneManager.LoadScene finishes on a later frame, so isLoaded is polled each frame along
        /// with the two hold flags.
        /// </summary>
        private IEnumerator LoadSceneRoutine(string sceneName, LoadSceneMode loadSceneMode)
        {
            SceneManager.LoadScene(sceneName, loadSceneMode);

            // wait for scene to be fully loaded
            while (!SceneManager.GetSceneByName(sceneName).isLoaded || UIPopup.waitForPopupToFinish || BaseModule.waitForSaveAndLogout)
            {
                yield return null;
            }
        }

        private AsyncOperation LoadSceneAsyncRoutine(string sceneName, LoadSceneMode loadSceneMode)
        {
            return SceneManager.LoadSceneAsync(sceneName, loadSceneMode);
        }

        /// <summary>
        /// The caller yields or polls the returned operation to wait for the unload.
        /// </summary>
        public AsyncOperation UnloadScene(string sceneName)
        {
            return SceneManager.UnloadSceneAsync(sceneName);
        }

        public void SetSceneActive(Scene scene)
        {
            SceneManager.SetActiveScene(scene);
        }
    }
}
