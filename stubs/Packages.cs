// A stand-in for the Unity engine (not Unity's own code): the Unity packages that the show's scripts use
// (URP volumes, UI, TextMeshPro, Cinemachine, Splines, Mathematics). The types keep the values
// written to them and draw nothing; splines evaluate a smooth curve through their knots.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum IndexFormat { UInt16, UInt32 }

    public abstract class VolumeParameter
    {
        public bool overrideState;
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        public T value;
        public VolumeParameter(T value) { this.value = value; }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;

        internal void SetAllOverridesTo(bool state)
        {
            foreach (var field in GetType().GetFields())
                if (field.GetValue(this) is VolumeParameter p) p.overrideState = state;
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            var component = CreateInstance<T>();
            component.SetAllOverridesTo(overrides);
            // A type the profile already holds is appended a second time here, and TryGet only
            // ever returns the first, while URP's Add throws for a duplicate.
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float priority;
        public float weight = 1f;
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Bloom : VolumeComponent
    {
        public VolumeParameter<float> intensity = new VolumeParameter<float>(0f);
        public VolumeParameter<float> threshold = new VolumeParameter<float>(0.9f);
        public VolumeParameter<float> scatter = new VolumeParameter<float>(0.7f);
    }

    public class ColorAdjustments : VolumeComponent
    {
        public VolumeParameter<float> postExposure = new VolumeParameter<float>(0f);
    }

    public class LensDistortion : VolumeComponent
    {
        public VolumeParameter<float> intensity = new VolumeParameter<float>(0f);
        public VolumeParameter<Vector2> center = new VolumeParameter<Vector2>(new Vector2(0.5f, 0.5f));
        public VolumeParameter<float> scale = new VolumeParameter<float>(1f);
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class CanvasScaler : MonoBehaviour { }
    public class GraphicRaycaster : MonoBehaviour { }
}

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public enum TextAlignmentOptions { Left = 513, Center = 514 }

    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;
        public VertexGradient(Color topLeft, Color topRight, Color bottomLeft, Color bottomRight)
        {
            this.topLeft = topLeft; this.topRight = topRight; this.bottomLeft = bottomLeft; this.bottomRight = bottomRight;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
        public TextAlignmentOptions alignment = TextAlignmentOptions.Left;
        public bool enableWordWrapping, enableVertexGradient;
        public float fontSize = 36f, outlineWidth;
        public TMP_FontAsset font;
        public VertexGradient colorGradient;
        public Color outlineColor = Color.black;
    }
}

namespace Unity.Cinemachine
{
    /// <summary>
    /// This brain moves no camera, while Cinemachine's brain makes the camera with the highest
    /// priority live.
    /// </summary>
    public class CinemachineBrain : MonoBehaviour { }

    public class CinemachineCamera : MonoBehaviour
    {
        public int Priority;
    }
}

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float d) => new float3(a.x * d, a.y * d, a.z * d);
        public static float3 operator *(float d, float3 a) => a * d;
    }
}

namespace UnityEngine.Splines
{
    using Unity.Mathematics;

    /// A curve through knot positions (Catmull-Rom, evenly timed per segment); its up is world up.
    public class Spline
    {
        readonly List<float3> knots;
        public Spline(IEnumerable<float3> knotPositions) { knots = knotPositions.ToList(); }
        public int Count => knots.Count;

        internal float3 Knot(int i) =>
            i < 0 ? 2f * knots[0] - knots[1] :
            i >= knots.Count ? 2f * knots[knots.Count - 1] - knots[knots.Count - 2] : knots[i];
    }

    public class SplineContainer : MonoBehaviour
    {
        public Spline Spline { get; set; }
    }

    public static class SplineUtility
    {
        /// The point at t in 0..1, the tangent (the derivative by t) and the up vector.
        public static bool Evaluate(this Spline spline, float t, out float3 position, out float3 tangent, out float3 upVector)
        {
            upVector = new float3(0, 1, 0);
            position = tangent = default;
            if (spline == null || spline.Count == 0) return false;
            if (spline.Count == 1) { position = spline.Knot(0); return true; }

            int segments = spline.Count - 1;
            float u = Mathf.Clamp01(t) * segments;
            int i = Math.Min((int)u, segments - 1);
            float s = u - i;
            float3 p0 = spline.Knot(i - 1), p1 = spline.Knot(i), p2 = spline.Knot(i + 1), p3 = spline.Knot(i + 2);
            float3 a = 2f * p1, b = p2 - p0, c = 2f * p0 - 5f * p1 + 4f * p2 - p3, d = 3f * (p1 - p2) + p3 - p0;
            position = 0.5f * (a + b * s + c * (s * s) + d * (s * s * s));
            tangent = 0.5f * segments * (b + c * (2f * s) + d * (3f * s * s));
            return true;
        }
    }
}
