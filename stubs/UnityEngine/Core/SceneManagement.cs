// Stand-in for the Unity engine: UnityEngine.SceneManagement (scenes built by the host's registered builders).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        private readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        internal int handle => m_Handle;

        private SceneManager.SceneData Data => SceneManager.Find(m_Handle);

        public string name => Data?.Name;

        public int buildIndex => Data?.BuildIndex ?? -1;

        public bool isLoaded => Data?.IsLoaded ?? false;

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in Engine.LiveGameObjects())
            {
                if (go.transform.parent == null && go.sceneHandle == m_Handle && !go.isPrefab)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

    }

    public static class SceneManager
    {
        /// <summary>A scene that is loaded or being loaded.</summary>
        internal sealed class SceneData
        {
            public int Handle;
            public string Name;
            public string Path;
            public int BuildIndex;
            public bool IsLoaded;
        }

        /// <summary>A load or unload that finishes on a later frame.</summary>
        private sealed class PendingOperation : AsyncOperation
        {
            public SceneData Scene;
            public LoadSceneMode Mode;
            public bool Unload;
            public Action Build;

            public void Finish() => Complete();
        }

        internal const int DontDestroyOnLoadHandle = 1;

        private static readonly List<SceneData> scenes = new List<SceneData>();
        private static readonly List<PendingOperation> pending = new List<PendingOperation>();
        private static readonly SceneData dontDestroyOnLoad = new SceneData { Handle = DontDestroyOnLoadHandle, Name = "DontDestroyOnLoad", Path = "", BuildIndex = -1, IsLoaded = true };
        private static int nextHandle;
        private static int activeHandle;

        static SceneManager()
        {
            Reset();
        }

        public static event UnityAction<Scene> sceneUnloaded;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => new Scene(activeHandle);

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = Find(scene.handle);
            if (data == null || !data.IsLoaded || data == dontDestroyOnLoad)
            {
                return false;
            }
            ChangeActive(data.Handle);
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData data in scenes)
            {
                if (data.Name == name || data.Path == name)
                {
                    return new Scene(data.Handle);
                }
            }
            return default;
        }

        public static Scene GetSceneByPath(string scenePath)
        {
            foreach (SceneData data in scenes)
            {
                if (data.Path == scenePath)
                {
                    return new Scene(data.Handle);
                }
            }
            return default;
        }

        /// <summary>Loads the scene on the next frame.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

        /// <summary>Starts loading the registered scene; it is built on a later frame once allowSceneActivation is true.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Engine.TryGetSceneBuilder(sceneName, out string path, out int buildIndex, out Action build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            SceneData data = new SceneData { Handle = ++nextHandle, Name = System.IO.Path.GetFileNameWithoutExtension(path), Path = path, BuildIndex = buildIndex };
            scenes.Add(data);
            PendingOperation operation = new PendingOperation { Scene = data, Mode = mode, Build = build };
            pending.Add(operation);
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        /// <summary>Unloads the scene on the next frame: its objects are destroyed, then sceneUnloaded is raised.</summary>
        private static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData data = Find(scene.handle);
            // Unloading the last loaded scene is not refused here, and the active handle then
            // falls to 0. Unity logs an error for that case and returns null.
            if (data == null || data == dontDestroyOnLoad || !data.IsLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            PendingOperation operation = new PendingOperation { Scene = data, Unload = true };
            pending.Add(operation);
            return operation;
        }

        internal static SceneData Find(int handle)
        {
            if (handle == DontDestroyOnLoadHandle)
            {
                return dontDestroyOnLoad;
            }
            foreach (SceneData data in scenes)
            {
                if (data.Handle == handle)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>Whether objects of this scene are part of the running world.</summary>
        internal static bool IsLoaded(int handle) => Find(handle) != null;

        /// <summary>Runs the pending loads and unloads in order; a load held back by allowSceneActivation holds the ones after it.</summary>
        internal static void ProcessPending()
        {
            while (pending.Count > 0)
            {
                PendingOperation operation = pending[0];
                if (!operation.Unload && !operation.allowSceneActivation)
                {
                    operation.progress = 0.9f;
                    return;
                }
                pending.RemoveAt(0);
                if (operation.Unload)
                {
                    Unload(operation.Scene);
                }
                else
                {
                    Load(operation);
                }
                operation.Finish();
            }
        }

        private static void Load(PendingOperation operation)
        {
            SceneData data = operation.Scene;
            if (operation.Mode == LoadSceneMode.Single)
            {
                foreach (SceneData other in scenes.ToArray())
                {
                    if (other != data && other.IsLoaded)
                    {
                        Unload(other);
                    }
                }
            }
            Engine.BuildScene(data.Handle, operation.Build);
            // No sceneLoaded event is raised after a scene is built in this stub, unlike Unity,
            // which raises SceneManager.sceneLoaded for each scene it loads.
            data.IsLoaded = true;
            if (operation.Mode == LoadSceneMode.Single || Find(activeHandle) == null)
            {
                ChangeActive(data.Handle);
            }
        }

        private static void Unload(SceneData data)
        {
            foreach (GameObject root in new Scene(data.Handle).GetRootGameObjects())
            {
                root.DestroyNow();
            }
            data.IsLoaded = false;
            scenes.Remove(data);
            sceneUnloaded?.Invoke(new Scene(data.Handle));
            if (activeHandle == data.Handle)
            {
                SceneData next = scenes.Find(s => s.IsLoaded);
                ChangeActive(next?.Handle ?? 0);
            }
        }

        private static void ChangeActive(int handle)
        {
            if (handle == activeHandle)
            {
                return;
            }
            Scene previous = new Scene(activeHandle);
            activeHandle = handle;
            activeSceneChanged?.Invoke(previous, new Scene(handle));
        }

        /// <summary>Forgets every scene and starts with an empty untitled scene that new objects land in.</summary>
        internal static void Reset()
        {
            scenes.Clear();
            pending.Clear();
            sceneUnloaded = null;
            activeSceneChanged = null;
            nextHandle = DontDestroyOnLoadHandle;
            SceneData untitled = new SceneData { Handle = ++nextHandle, Name = "", Path = "", BuildIndex = -1, IsLoaded = true };
            scenes.Add(untitled);
            activeHandle = untitled.Handle;
        }

        internal static int ActiveHandle => activeHandle;
    }
}
