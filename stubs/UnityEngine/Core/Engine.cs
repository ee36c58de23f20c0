// Stand-in for the Unity engine: the host-facing calls real Unity lacks (frame step, scene builders, data paths, reset).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// What the host calls to play the engine's part: it registers how each scene is built, sets the
    /// data paths, starts the first scene and runs one frame per <see cref="Step"/>.
    /// </summary>
    public static class Engine
    {
        private struct SceneEntry
        {
            public string Path;
            public int BuildIndex;
            public Action Build;
        }

        private struct PendingDestroy
        {
            public Object Target;
            public float Time;
        }

        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<SceneEntry> sceneEntries = new List<SceneEntry>();
        private static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
        private static int targetScene = -1;
        private static bool buildingPrefab;
        private static bool inFrame;
        private static bool shutDown;

        /// <summary>Whether Debug output is written to the console (it always reaches Application.logMessageReceived).</summary>
        public static bool LogToConsole { get; set; } = true;

        /// <summary>True once Application.Quit ran; the host then stops calling Step.</summary>
        public static bool QuitRequested => Application.quitRequested;

        public static int ExitCode => Application.exitCode;

        /// <summary>Starts a fresh world: no objects, scenes, coroutines or registered builders; time at zero; settings back to their defaults.</summary>
        public static void Reset()
        {
            // The old world is torn down as a scene unload would, so its behaviours get OnDisable and OnDestroy.
            if (!shutDown)
            {
                foreach (GameObject go in LiveGameObjects())
                {
                    if (go.transform.parent == null)
                    {
                        go.DestroyNow();
                    }
                }
            }
            foreach (GameObject go in gameObjects)
            {
                go.isDestroyed = true;
                foreach (Component component in go.components)
                {
                    component.isDestroyed = true;
                }
            }
            gameObjects.Clear();
            sceneEntries.Clear();
            destroys.Clear();
            targetScene = -1;
            buildingPrefab = false;
            inFrame = false;
            shutDown = false;
            Lifecycle.Reset();
            PhysicsWorld.Reset();
            Coroutines.Reset();
            Time.Reset();
            Application.Reset();
            Screen.Reset();
            SceneManager.Reset();
        }

        /// <summary>Sets Application.persistentDataPath and streamingAssetsPath; the screen takes the mode and resolution kept there.</summary>
        public static void SetDataPaths(string persistentDataPath, string streamingAssetsPath)
        {
            Application.persistentDataPath = persistentDataPath;
            Application.streamingAssetsPath = streamingAssetsPath;
            Screen.Load();
        }

        /// <summary>Sets the system language and the display's resolutions.</summary>
        public static void SetPlayerSettings(SystemLanguage systemLanguage, params Resolution[] resolutions)
        {
            Application.systemLanguage = systemLanguage;
            if (resolutions.Length > 0)
            {
                Screen.resolutions = resolutions;
            }
        }

        /// <summary>
        /// Registers how a scene is built (its path, e.g. "Assets/Scenes/core.unity", or a plain name;
        /// the scene's name is the file name). The build index is the order of registration. When the
        /// scene loads, the objects the builder creates land in it and get Awake/OnEnable once it returns.
        /// </summary>
        public static void RegisterScene(string scenePath, Action build)
        {
            sceneEntries.RemoveAll(e => e.Path == scenePath);
            sceneEntries.Add(new SceneEntry { Path = scenePath, BuildIndex = sceneEntries.Count, Build = build });
        }

        /// <summary>Loads the first scene at once (Single), before the first frame, as the engine does at start.</summary>
        public static void Start(string sceneName)
        {
            SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
            SceneManager.ProcessPending();
        }

        /// <summary>
        /// Runs the build as the engine loads serialized objects: the objects and assets it creates get
        /// Awake and OnEnable only after it returns, once their fields are set.
        /// </summary>
        public static T Build<T>(Func<T> build)
        {
            T result = default;
            Lifecycle.Hold(() => result = build());
            return result;
        }

        /// <summary>
        /// Builds a prefab: an object outside every scene that never gets messages or updates and is
        /// not found by Find; Instantiate makes live copies of it.
        /// </summary>
        public static GameObject CreatePrefab(Func<GameObject> build)
        {
            bool was = buildingPrefab;
            buildingPrefab = true;
            try
            {
                return Build(build);
            }
            finally
            {
                buildingPrefab = was;
            }
        }

        /// <summary>The application gains or loses focus: OnApplicationFocus to every behaviour.</summary>
        public static void SetFocus(bool focused)
        {
            Application.isFocused = focused;
            Lifecycle.SendToAll("OnApplicationFocus", focused);
        }

        /// <summary>The application is paused or resumed: OnApplicationPause to every behaviour.</summary>
        public static void SetPause(bool paused) => Lifecycle.SendToAll("OnApplicationPause", paused);

        /// <summary>
        /// Runs one frame of the given length: pending scene loads, FixedUpdate and the trigger contacts at the fixed step,
        /// Start, Update, coroutines, LateUpdate, end of frame, then the destroys that are due.
        /// </summary>
        public static void Step(float deltaTime)
        {
            if (shutDown)
            {
                return;
            }
            inFrame = true;
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            float scaled = Math.Min(deltaTime, Time.maximumDeltaTime) * Time.timeScale;
            float frameTime = Time.time + scaled;

            SceneManager.ProcessPending();
            Coroutines.Run(Coroutines.Phase.AsyncOperation);

            if (Time.fixedDeltaTime > 0f)
            {
                while (Time.fixedTime + Time.fixedDeltaTime <= frameTime)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.time = Time.fixedTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    Lifecycle.RunStarts();
                    Lifecycle.RunFrameMessage("FixedUpdate");
                    PhysicsWorld.Step();
                }
            }

            Time.time = frameTime;
            Time.deltaTime = scaled;
            Lifecycle.RunStarts();
            Lifecycle.RunFrameMessage("Update");
            Coroutines.Run(Coroutines.Phase.Update);
            Lifecycle.RunStarts();
            Lifecycle.RunFrameMessage("LateUpdate");
            TimeDriven.Tick();
            Coroutines.Run(Coroutines.Phase.EndOfFrame);
            RunDestroys();
            inFrame = false;
            if (Application.quitRequested)
            {
                ShutDown();
            }
        }

        #region Inside the engine

        /// <summary>Application.Quit: the engine shuts down at the end of the frame (at once outside a frame).</summary>
        internal static void QuitRequestedNow()
        {
            if (!inFrame)
            {
                ShutDown();
            }
        }

        /// <summary>OnApplicationQuit to every behaviour, then every object is destroyed (OnDisable, OnDestroy).</summary>
        private static void ShutDown()
        {
            if (shutDown)
            {
                return;
            }
            shutDown = true;
            Lifecycle.SendToAll("OnApplicationQuit", null);
            foreach (GameObject go in LiveGameObjects())
            {
                if (go.transform.parent == null)
                {
                    go.DestroyNow();
                }
            }
        }

        internal static void Register(GameObject go)
        {
            go.isPrefab = buildingPrefab;
            go.sceneHandle = targetScene >= 0 ? targetScene : SceneManager.ActiveHandle;
            gameObjects.Add(go);
        }

        internal static void Forget(Object o)
        {
            if (o is GameObject go)
            {
                gameObjects.Remove(go);
            }
        }

        /// <summary>The GameObjects not destroyed, prefabs excepted, in creation order.</summary>
        internal static List<GameObject> LiveGameObjects()
        {
            List<GameObject> live = new List<GameObject>(gameObjects.Count);
            foreach (GameObject go in gameObjects)
            {
                if (!go.isDestroyed && !go.isPrefab && SceneManager.IsLoaded(go.transform.root.gameObject.sceneHandle))
                {
                    live.Add(go);
                }
            }
            return live;
        }

        internal static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> live = new List<MonoBehaviour>();
            foreach (GameObject go in LiveGameObjects())
            {
                foreach (Component component in go.components)
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        live.Add(behaviour);
                    }
                }
            }
            return live;
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in LiveGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component component in go.components)
                {
                    if (type.IsInstanceOfType(component))
                    {
                        found.Add(component);
                    }
                }
            }
            return found;
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            destroys.Add(new PendingDestroy { Target = target, Time = Time.time + delay });
        }

        private static void RunDestroys()
        {
            List<PendingDestroy> due = destroys.FindAll(d => d.Time <= Time.time);
            destroys.RemoveAll(d => d.Time <= Time.time);
            foreach (PendingDestroy d in due)
            {
                if (d.Target)
                {
                    d.Target.DestroyNow();
                }
            }
        }

        internal static bool TryGetSceneBuilder(string sceneName, out string path, out int buildIndex, out Action build)
        {
            foreach (SceneEntry entry in sceneEntries)
            {
                if (entry.Path == sceneName || System.IO.Path.GetFileNameWithoutExtension(entry.Path) == sceneName)
                {
                    path = entry.Path;
                    buildIndex = entry.BuildIndex;
                    build = entry.Build;
                    return true;
                }
            }
            path = null;
            buildIndex = -1;
            build = null;
            return false;
        }

        /// <summary>Runs a scene's builder with new objects landing in that scene.</summary>
        internal static void BuildScene(int sceneHandle, Action build)
        {
            int was = targetScene;
            targetScene = sceneHandle;
            try
            {
                Lifecycle.Hold(build);
            }
            finally
            {
                targetScene = was;
            }
        }

        #endregion
    }
}
