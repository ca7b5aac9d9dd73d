// A stand-in for the Unity engine (not Unity's own code): shaders, materials, renderers, meshes,
// cameras, animators, physics bodies, audio and canvases. It keeps the values written to them and
// draws, simulates and plays nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// One id per property name.
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        /// <summary>
        /// Any name gives a new shader in this stub, unlike Unity, where Shader.Find returns null
        /// for a name that no shader has.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        /// Shaders are art that the stand-in does not load, so a shader declares no property.
        public int FindPropertyIndex(string propertyName) => -1;
    }

    /// Float, colour and texture values by property id, for materials and property blocks.
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public bool isEmpty => values.Count == 0;
        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int id, float value) => values[id] = value;
        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(int id, Color value) => values[id] = value;
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int id, Texture value) => values[id] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => values.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => values.TryGetValue(id, out var v) && v is Color c ? c : default;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            if (other != null) foreach (var kv in other.values) values[kv.Key] = kv.Value;
        }
    }

    public class Material : Object
    {
        readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; name = shader?.name; }

        /// A copy with the same shader and values.
        public Material(Material source) : this(source.shader)
        {
            name = source.name;
            properties.CopyFrom(source.properties);
        }

        public void SetFloat(string name, float value) => properties.SetFloat(name, value);
        public void SetFloat(int id, float value) => properties.SetFloat(id, value);
        public float GetFloat(string name) => properties.GetFloat(name);
        public float GetFloat(int id) => properties.GetFloat(id);
        public void SetColor(string name, Color value) => properties.SetColor(name, value);
        public void SetColor(int id, Color value) => properties.SetColor(id, value);
        public Color GetColor(string name) => properties.GetColor(name);
        public Color GetColor(int id) => properties.GetColor(id);
        public void SetTexture(string name, Texture value) => properties.SetTexture(name, value);

        /// True for a property that holds a value (the shader itself declares none here).
        public bool HasProperty(int id) => properties.values.ContainsKey(id);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] shared = new Material[0];
        MaterialPropertyBlock block;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set => shared = (Material[])value.Clone(); }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        public Material sharedMaterial { get => shared.FirstOrDefault(); set => shared = new[] { value }; }
        /// <summary>
        /// Here material and materials return the shared materials themselves. Unity's getters give
        /// the renderer its own copy instead, so in this stub a write reaches every renderer that
        /// shares the material.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }

        /// Copies this renderer's block (empty when it has none) into the given one.
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(block);

        /// Stores a copy; null or an empty block clears it.
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null || properties.isEmpty) { block = null; return; }
            block = new MaterialPropertyBlock();
            block.CopyFrom(properties);
        }

        public bool HasPropertyBlock() => block != null;

        internal override Component Copy()
        {
            var copy = (Renderer)base.Copy();
            copy.shared = (Material[])shared.Clone();
            copy.block = null;
            copy.SetPropertyBlock(block);
            return copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float time = 5f, startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = { Vector3.zero, new Vector3(0, 0, 1) };
        public Color startColor = Color.white, endColor = Color.white;
        public float widthMultiplier = 1f;
        public bool useWorldSpace = true;

        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class Mesh : Object
    {
        readonly List<Vector3> verts = new List<Vector3>(), norms = new List<Vector3>();
        readonly List<Vector2> uvs = new List<Vector2>();
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices { get => verts.ToArray(); set => SetVertices(value.ToList()); }
        public Vector3[] normals { get => norms.ToArray(); set => SetNormals(value.ToList()); }
        public Vector2[] uv { get => uvs.ToArray(); set => SetUVs(0, value.ToList()); }
        public int vertexCount => verts.Count;

        /// Every submesh's triangles in one list; setting it leaves one submesh.
        public int[] triangles
        {
            get => subMeshes.SelectMany(t => t).ToArray();
            set { subMeshes = new List<int[]>(); SetTriangles(value, 0); }
        }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); subMeshes.RemoveRange(value, subMeshes.Count - value); }
        }

        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();

        /// 16-bit indices reach vertex 65535 at most.
        public UnityEngine.Rendering.IndexFormat indexFormat;

        /// Under 16-bit indices a list that names a higher vertex is refused with an error.
        public void SetTriangles(IEnumerable<int> triangles, int submesh)
        {
            int[] indices = triangles.ToArray();
            if (indexFormat == UnityEngine.Rendering.IndexFormat.UInt16 && indices.Any(i => i > 65535))
            {
                Debug.LogError($"Mesh {name}: an index is past 65535 under 16-bit indices");
                return;
            }
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            subMeshes[submesh] = indices;
        }

        public void SetVertices(List<Vector3> inVertices) { verts.Clear(); verts.AddRange(inVertices); }
        public void SetNormals(List<Vector3> inNormals) { norms.Clear(); norms.AddRange(inNormals); }
        /// <summary>
        /// The channel is ignored: every channel overwrites the one list that uv reads, unlike
        /// Unity, which keeps separate UV channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> inUvs) { uvs.Clear(); uvs.AddRange(inUvs); }

        public void Clear()
        {
            verts.Clear(); norms.Clear(); uvs.Clear();
            subMeshes = new List<int[]> { new int[0] };
        }

        /// Bounds serve culling, which the stand-in does not do.
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class MeshCollider : Component
    {
        public Mesh sharedMesh;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// The first enabled camera tagged MainCamera.
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));
    }

    /// Records the state that Play asks for; the animation clips are art that is not rebuilt.
    public class Animator : Behaviour
    {
        string state = "";
        public void Play(string stateName) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state);
    }

    public struct AnimatorStateInfo
    {
        readonly string state;
        internal AnimatorStateInfo(string state) { this.state = state; }
        public bool IsName(string name) => state == name;
    }

    public class Animation : Behaviour { }

    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public RigidbodyConstraints constraints;
    }

    /// <summary>
    /// An empty class in this stub; Unity's ParticleSystem also plays, stops and emits particles,
    /// and none of that happens here.
    /// </summary>
    public class ParticleSystem : Component { }

    /// A clip of silent samples: the song is art that is not part of the sources.
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }

        /// <summary>
        /// The channel count and the stream flag are dropped here, while Unity's clip keeps its
        /// channel count in a channels property.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public static class AudioSettings
    {
        public static double dspTime { get; internal set; }
    }

    /// Keeps a play position that the host's frames advance; it makes no sound.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        double position; // in samples
        double scheduledAt = -1;
        bool playing;

        public bool isPlaying => playing;
        public int timeSamples { get => (int)position; set => position = value; }
        public float time { get => clip ? (float)(position / clip.frequency) : 0f; set => position = clip ? (double)value * clip.frequency : 0; }

        public void Play() { playing = true; scheduledAt = -1; }
        public void Stop() { playing = false; scheduledAt = -1; position = 0; }

        /// Starts when AudioSettings.dspTime reaches the given time.
        public void PlayScheduled(double time) => scheduledAt = time;

        internal void Advance(float deltaTime)
        {
            if (!enabled || !clip) return;
            double seconds = deltaTime;
            if (!playing && scheduledAt >= 0 && AudioSettings.dspTime >= scheduledAt)
            {
                seconds = AudioSettings.dspTime - scheduledAt;
                Play();
            }
            if (!playing) return;
            position += seconds * clip.frequency;
            if (position >= clip.samples) { position = clip.samples; playing = false; }
        }
    }

    public enum RenderMode { ScreenSpaceOverlay }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
