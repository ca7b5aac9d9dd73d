/*
 * Pushes surface-shader parameters (colour, texture, fluid motion, checker and dot-grid overlays)
 * onto this object's renderer through a MaterialPropertyBlock rather than editing the material
 * asset. Serialized fields hold the values; the public properties clamp to the inspector ranges
 * and then call Apply, which copies every field into the block. Apply does nothing before Awake
 * has cached the renderer and block, or while lockEditorValues is set. In play mode Update sets
 * metallic from MusicController each frame, grows the dot size toward a fixed target over
 * growDurationSeconds, and reapplies.
 */
using UnityEngine;

/// <summary>
/// ExecuteAlways makes Awake, OnEnable and Update run in edit mode too, which is why Update checks
/// Application.isPlaying.
/// </summary>
[DisallowMultipleComponent, ExecuteAlways, RequireComponent(typeof(Renderer))]
public class FancySurfaceShaderController : MonoBehaviour
{
    [SerializeField] private Color _color = Color.white;
    [SerializeField] private Texture _baseMap;
    [SerializeField, Range(0f, 1f)] private float _metallic = 1f;

    [SerializeField, Range(0f, 1f)] private float _smoothness = 0.95f;
    [SerializeField, Range(0f, 2f)] private float _fluidity = 0.6f;
    [SerializeField, Range(0f, 1f)] private float _displaceAmp = 0.2f;
    [SerializeField, Range(0.05f, 5f)] private float _noiseScale = 1.2f;
    [SerializeField, Range(0f, 5f)] private float _noiseSpeed = 1f;
    [SerializeField, Range(0f, 1f)] private float _secondaryWobble = 0.35f;
    [SerializeField, Range(0f, 1f)] private float _alpha = 1f;

    // Flat base layer under the fluid (RGB)
    [SerializeField] private Color _surfaceColor = Color.white;

    // XY checker overlay (applied on top of base)
    [SerializeField] private bool _checkerEnabled = false;
    [SerializeField, Range(0.1f, 100f)] private float _checkerScale = 10f;
    [SerializeField, Range(0f, 1f)] private float _checkerBlend = 1f;
    [SerializeField] private Color _checkerColorA = new Color(0.1f, 0.1f, 0.1f, 1f);
    [SerializeField] private Color _checkerColorB = new Color(0.8f, 0.8f, 0.8f, 1f);

    // Dot Grid overlay
    [SerializeField] private bool _dotEnabled = false;
    [SerializeField, Range(1f, 200f)] private float _dotDensity = 40f; // grid cells per UV unit
    [SerializeField, Range(0.001f, 0.5f)] private float _dotSize = 0.05f; // max UV distance masked
    [SerializeField, Range(0f, 5f)] private float _dotGlow = 1f; // brightness multiplier

    [Header("Dot Growth")]
    [SerializeField] private bool autoGrowDots = true;
    [SerializeField] private float growDurationSeconds = 40f; // how long to reach target size
    /// <summary>
    /// Size the growth lerp starts from; captured in Awake, OnEnable and RestartDotGrowth.
    /// </summary>
    private float _dotStartSize;
    /// <summary>
    /// Equals the top of the _dotSize range, so a fully grown dot sits at the clamp limit.
    /// </summary>
    private float _dotTargetSize = 0.5f;
    /// <summary>
    /// Seconds since growth last restarted; divided by growDurationSeconds to give the lerp
    /// fraction.
    /// </summary>
    private float _dotGrowthElapsed;

    private Renderer _renderer;
    private MaterialPropertyBlock _mpb;

    /// <summary>
    /// Names are hashed once for the class; the shader must use these exact property names for the
    /// values to take effect.
    /// </summary>
    static readonly int _ColorID = Shader.PropertyToID("_Color");
    static readonly int _BaseMapID = Shader.PropertyToID("_BaseMap");
    static readonly int _MetallicID = Shader.PropertyToID("_Metallic");

    static readonly int _SmoothnessID = Shader.PropertyToID("_Smoothness");
    static readonly int _FluidityID = Shader.PropertyToID("_Fluidity");
    static readonly int _DisplaceAmpID = Shader.PropertyToID("_DisplaceAmp");
    static readonly int _NoiseScaleID = Shader.PropertyToID("_NoiseScale");
    static readonly int _NoiseSpeedID = Shader.PropertyToID("_NoiseSpeed");
    static readonly int _SecondaryWobbleID = Shader.PropertyToID("_SecondaryWobble");
    static readonly int _AlphaID = Shader.PropertyToID("_Alpha");

    // Surface and checker IDs
    static readonly int _SurfaceColorID = Shader.PropertyToID("_SurfaceColor");
    static readonly int _CheckerToggleID = Shader.PropertyToID("_CheckerToggle");
    static readonly int _CheckerScaleID = Shader.PropertyToID("_CheckerScale");
    static readonly int _CheckerBlendID = Shader.PropertyToID("_CheckerBlend");
    static readonly int _CheckerColorAID = Shader.PropertyToID("_CheckerColorA");
    static readonly int _CheckerColorBID = Shader.PropertyToID("_CheckerColorB");

    // Dot grid IDs
    static readonly int _DotToggleID = Shader.PropertyToID("_DotToggle");
    static readonly int _DotDensityID = Shader.PropertyToID("_DotDensity");
    static readonly int _DotSizeID = Shader.PropertyToID("_DotSize");
    static readonly int _DotGlowID = Shader.PropertyToID("_DotGlow");

    /// <summary>
    /// When true, Apply returns at once, so setters and Update still change fields but never reach
    /// the renderer.
    /// </summary>
    [SerializeField] private bool lockEditorValues = false; // prevents code overwriting inspector


    // ---------- Runtime-safe API (properties) ----------
    // Everything goes through these setters so OnValidate doesn’t hide changes and edit-mode displays update live.

    public Color ColorTint { get => _color; set { _color = value; Apply(); } }
    public Texture BaseMap { get => _baseMap; set { _baseMap = value; Apply(); } }
    /// <summary>
    /// Clamp ranges repeat the Range attributes so code callers get the inspector limits; for
    /// example, Metallic = 1.4f stores 1.
    /// </summary>
    public float Metallic { get => _metallic; set { _metallic = Mathf.Clamp01(value); Apply(); } }
    public float Smoothness { get => _smoothness; set { _smoothness = Mathf.Clamp01(value); Apply(); } }
    public float Fluidity { get => _fluidity; set { _fluidity = Mathf.Clamp(value, 0f, 2f); Apply(); } }
    public float DisplaceAmp { get => _displaceAmp; set { _displaceAmp = Mathf.Clamp01(value); Apply(); } }
    public float NoiseScale { get => _noiseScale; set { _noiseScale = Mathf.Clamp(value, 0.05f, 5f); Apply(); } }
    public float NoiseSpeed { get => _noiseSpeed; set { _noiseSpeed = Mathf.Clamp(value, 0f, 5f); Apply(); } }
    public float SecondaryWobble { get => _secondaryWobble; set { _secondaryWobble = Mathf.Clamp01(value); Apply(); } }
    public float Alpha { get => _alpha; set { _alpha = Mathf.Clamp01(value); Apply(); } }

    // Base surface color
    public Color SurfaceColor { get => _surfaceColor; set { _surfaceColor = value; Apply(); } }

    // Checker overlay
    public bool CheckerEnabled { get => _checkerEnabled; set { _checkerEnabled = value; Apply(); } }
    public float CheckerScale { get => _checkerScale; set { _checkerScale = Mathf.Clamp(value, 0.1f, 100f); Apply(); } }
    public float CheckerBlend { get => _checkerBlend; set { _checkerBlend = Mathf.Clamp01(value); Apply(); } }
    public Color CheckerColorA { get => _checkerColorA; set { _checkerColorA = value; Apply(); } }
    public Color CheckerColorB { get => _checkerColorB; set { _checkerColorB = value; Apply(); } }

    // Dot grid
    public bool DotEnabled { get => _dotEnabled; set { _dotEnabled = value; Apply(); } }
    public float DotDensity { get => _dotDensity; set { _dotDensity = Mathf.Clamp(value, 1f, 200f); Apply(); } }
    public float DotSize { get => _dotSize; set { _dotSize = Mathf.Clamp(value, 0.001f, 0.5f); Apply(); } }
    public float DotGlow { get => _dotGlow; set { _dotGlow = Mathf.Clamp(value, 0f, 5f); Apply(); } }


    private void Awake()
    {
        _renderer = GetComponent<Renderer>();
        _mpb = new MaterialPropertyBlock();
        // Lets the first growth run start from the serialized size.
        _dotStartSize = _dotSize;
        Apply();
    }

    private void OnEnable()
    {
        // reset growth whenever re-enabled
        _dotGrowthElapsed = 0f;
        // Growth restarts from the current size over the full duration, so a disable and enable
        // partway through continues upward instead of jumping back.
        _dotStartSize = _dotSize;
        Apply();
    }

    /// <summary>
    /// Passing each field back through its setter clamps out-of-range serialized values. Each
    /// setter also calls Apply, and the final call covers colours, texture and toggles. When this
    /// runs before Awake, _renderer is null and every Apply returns early.
    /// </summary>
    private void OnValidate()
    {
        Metallic = _metallic;
        Smoothness = _smoothness;
        Fluidity = _fluidity;
        DisplaceAmp = _displaceAmp;
        NoiseScale = _noiseScale;
        NoiseSpeed = _noiseSpeed;
        SecondaryWobble = _secondaryWobble;
        Alpha = _alpha;

        CheckerScale = _checkerScale;
        CheckerBlend = _checkerBlend;

        DotDensity = _dotDensity;
        DotSize = _dotSize;
        DotGlow = _dotGlow;

        Apply();
    }

    private void Apply()
    {
        if (lockEditorValues) return;
        if (_renderer == null) return;

        // Reading the existing block first keeps properties other code has set on this renderer;
        // only the ones below are overwritten.
        _renderer.GetPropertyBlock(_mpb);

        // core
        _mpb.SetColor(_ColorID, _color);
        // A null map is skipped, so any texture the block already holds stays in place.
        if (_baseMap != null) _mpb.SetTexture(_BaseMapID, _baseMap);
        // Values are clamped again because Update writes _metallic and _dotSize directly,
        // bypassing the setters.
        _mpb.SetFloat(_MetallicID, Mathf.Clamp01(_metallic));

        // shader params
        _mpb.SetFloat(_SmoothnessID, Mathf.Clamp01(_smoothness));
        _mpb.SetFloat(_FluidityID, Mathf.Clamp(_fluidity, 0f, 2f));
        _mpb.SetFloat(_DisplaceAmpID, Mathf.Clamp01(_displaceAmp));
        _mpb.SetFloat(_NoiseScaleID, Mathf.Clamp(_noiseScale, 0.05f, 5f));
        _mpb.SetFloat(_NoiseSpeedID, Mathf.Clamp(_noiseSpeed, 0f, 5f));
        _mpb.SetFloat(_SecondaryWobbleID, Mathf.Clamp01(_secondaryWobble));
        _mpb.SetFloat(_AlphaID, Mathf.Clamp01(_alpha));

        // surface color
        _mpb.SetColor(_SurfaceColorID, _surfaceColor);

        // checker
        _mpb.SetFloat(_CheckerToggleID, _checkerEnabled ? 1f : 0f);
        _mpb.SetFloat(_CheckerScaleID, Mathf.Clamp(_checkerScale, 0.1f, 100f));
        _mpb.SetFloat(_CheckerBlendID, Mathf.Clamp01(_checkerBlend));
        _mpb.SetColor(_CheckerColorAID, _checkerColorA);
        _mpb.SetColor(_CheckerColorBID, _checkerColorB);

        // dot grid
        _mpb.SetFloat(_DotToggleID, _dotEnabled ? 1f : 0f);
        _mpb.SetFloat(_DotDensityID, Mathf.Clamp(_dotDensity, 1f, 200f));
        _mpb.SetFloat(_DotSizeID, Mathf.Clamp(_dotSize, 0.001f, 0.5f));
        _mpb.SetFloat(_DotGlowID, Mathf.Clamp(_dotGlow, 0f, 5f));

        _renderer.SetPropertyBlock(_mpb);
    }
    private void Update()
    {
        // only update metallic while game is running
        if (!Application.isPlaying)
            return;

        // Each play-mode frame the music value, clamped to 0..1, replaces metallic from the
        // inspector or the Metallic property; with no MusicController.I it becomes 0.
        float currentMetallic = (MusicController.I != null)
            ? Mathf.Clamp01(MusicController.I.GetCurrentFreq())
            : 0f;

        _metallic = currentMetallic;

        // --- DOT GROWTH LOGIC ---
        if (autoGrowDots && _dotSize < _dotTargetSize && growDurationSeconds > 0f)
        {
            // Growth runs only while the size is below target and the duration is positive; a zero
            // duration stops growth, so the division below never uses zero.
            _dotGrowthElapsed += Time.deltaTime;
            float t = Mathf.Clamp01(_dotGrowthElapsed / growDurationSeconds);
            // Example: start 0.05, duration 40 s. After 20 s, t = 0.5 and size = 0.05 + 0.5 × 0.45
            // = 0.275; at 40 s it reaches 0.5 and the check above ends growth.
            _dotSize = Mathf.Lerp(_dotStartSize, _dotTargetSize, t);
        }

        Apply();
    }

    // Restart the dot growth: begin at the current starting size and grow to max over duration.
    public void RestartDotGrowth(float? newDurationSeconds = null)
    {
        // Negative durations become 0, which keeps Update from growing the dots.
        if (newDurationSeconds.HasValue)
            growDurationSeconds = Mathf.Max(0f, newDurationSeconds.Value);

        // Nothing is applied here; the next play-mode Update picks this up. If the size is already
        // 0.5, growth does not resume, because Update requires it to be below target.
        _dotStartSize = Mathf.Clamp(_dotSize, 0.001f, 0.5f);
        _dotGrowthElapsed = 0f;
        autoGrowDots = true;
    }

    // Cap the dot size immediately at target and stop further growth.
    public void MaxOutDots()
    {
        // Growth stays off until RestartDotGrowth sets autoGrowDots again; Apply shows the full
        // size at once, even in edit mode.
        _dotSize = _dotTargetSize;
        autoGrowDots = false;
        Apply();
    }
}
