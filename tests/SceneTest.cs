using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The stand-in's scene is global, so test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Each test starts on an empty scene and sees the logs written while it runs.
public abstract class SceneTest : IDisposable
{
    protected readonly List<string> logs = new List<string>();

    protected SceneTest()
    {
        Host.Reset();
        Application.logMessageReceived += OnLog;
    }

    public void Dispose() => Application.logMessageReceived -= OnLog;

    void OnLog(string message, string stackTrace, LogType type) => logs.Add($"{type}: {message}");

    /// Adds a script as a scene does: the object stays inactive while the fields are set.
    protected static T Spawn<T>(string name, Action<T> setup = null, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        var component = go.GetComponent<T>() ?? go.AddComponent<T>();
        setup?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    /// Sets a serialized private field, as the inspector does.
    protected static void SetField(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    protected static AudioSource PlayingMusic(float atSeconds = 0f)
    {
        var source = Spawn<AudioSource>("Music", s => s.clip = AudioClip.Create("song", 44100 * 150, 2, 44100, false));
        source.gameObject.AddComponent<MusicController>();
        source.Play();
        source.time = atSeconds;
        return source;
    }

    protected static Mesh Quad(params int[][] subMeshes)
    {
        var mesh = new Mesh
        {
            vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0) },
            normals = new[] { Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward },
            uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) },
        };
        for (int i = 0; i < subMeshes.Length; i++) mesh.SetTriangles(subMeshes[i], i);
        return mesh;
    }

    protected static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
}
