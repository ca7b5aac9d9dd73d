// A stand-in for the Unity engine (not Unity's own code): the host's frame loop, clocks, input,
// logging and screen. Host is the stand-in's own entry: the example and the tests play a scene
// through it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        /// Empties the scene and sets the clocks, input and random state back to the start.
        public static void Reset()
        {
            foreach (var go in scene.ToArray()) go.destroyed = true;
            scene.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            axes.Clear();
            keysDown.Clear();
            Time.time = Time.deltaTime = 0f;
            Time.frameCount = 0;
            AudioSettings.dspTime = 0;
            Random.InitState(Environment.TickCount);
        }

        /// Sets the value that Input.GetAxis returns for this axis until it is set again.
        public static void SetAxis(string axis, float value) => axes[axis] = value;

        /// Input.GetKeyDown answers true for this key during the next frame only.
        public static void PressKey(KeyCode key) => keysDown.Add(key);

        /// Plays frames of deltaTime seconds until the given time has passed.
        public static void Run(float seconds, float deltaTime = 1f / 30f)
        {
            for (int i = 0, n = (int)Math.Round(seconds / deltaTime); i < n; i++) Frame(deltaTime);
        }

        /// One frame: clocks and audio advance; Start, Update, coroutines, LateUpdate; then the
        /// destroys asked for during the frame.
        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            AudioSettings.dspTime += deltaTime;
            foreach (var source in Object.FindObjectsOfType<AudioSource>()) source.Advance(deltaTime);

            var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (var mb in behaviours)
                if (!mb.started && mb.isActiveAndEnabled && !mb.destroyed) { mb.started = true; mb.Message("Start"); }
            Send(behaviours, "Update");
            foreach (var co in coroutines.ToArray())
                if (!co.owner.destroyed) co.Resume();
            coroutines.RemoveAll(co => co.done || co.owner.destroyed);
            Send(behaviours, "LateUpdate");

            // A Destroy asked for by an OnDestroy is done in the same pass.
            while (pendingDestroys.Count > 0)
            {
                var batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (var obj in batch) Object.DestroyImmediate(obj);
            }
            keysDown.Clear();
        }

        // A per-frame message reaches the started behaviours that are still enabled and active.
        static void Send(MonoBehaviour[] behaviours, string message)
        {
            foreach (var mb in behaviours)
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) mb.Message(message);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { None = 0, Space = 32 }

    public static class Input
    {
        public static float GetAxis(string axisName) => Host.axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static bool GetKeyDown(KeyCode key) => Host.keysDown.Contains(key);
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        /// The stand-in only plays scenes; it has no edit mode.
        public static bool isPlaying => true;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void Log(string message, string stackTrace, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? message : $"{type}: {message}");
            logMessageReceived?.Invoke(message, stackTrace, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message, Object context = null) => Application.Log(message?.ToString() ?? "Null", "", LogType.Log);
        public static void LogWarning(object message, Object context = null) => Application.Log(message?.ToString(), "", LogType.Warning);
        public static void LogError(object message, Object context = null) => Application.Log(message?.ToString(), "", LogType.Error);
        public static void LogException(Exception exception, Object context = null) =>
            Application.Log($"{exception.GetType().Name}: {exception.Message}", exception.StackTrace, LogType.Exception);
    }
}
