/*
 * Shrinks every eligible rendered object in the scene into a focal point, holds it there, blows it
 * back out past its start and lets it settle home, while glowing its emission, steering the main
 * camera and flashing a temporary URP post-processing volume. Start gathers the renderers once
 * into `_items`, so anything spawned later is not part of the effect. Trigger starts the RunEffect
 * coroutine, which first freezes animators, animations, rigidbodies and optionally other scripts,
 * then runs four timed phases and finally gives back everything it took over. `_isRunning` guards
 * against overlapping runs and tells OnDestroy whether there is state to give back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class SceneImplodeExplode : MonoBehaviour
{
    [Header("Trigger")]
    public bool triggerNow = false;
    public bool playOnStart = false;

    [Header("Targets & Scope")]
    public Transform focalPoint;
    /// <summary>
    /// Inactive objects are found with this on, but a renderer whose own `enabled` is false is
    /// still skipped.
    /// </summary>
    public bool includeInactiveObjects = false;
    public LayerMask excludedLayers;
    /// <summary>
    /// Disables every MonoBehaviour under each item and under the camera for the run, except
    /// instances of this class.
    /// </summary>
    public bool overrideOtherScripts = false;

    [Header("Timing")]
    public float implodeDuration = 1.2f;
    public float holdDuration = 0.15f;
    public float explodeDuration = 1.0f;
    public float settleDuration = 0.6f;

    [Header("Motion & Scale")]
    [Range(0f, 1f)]
    public float minScaleFactor = 0.03f;
    /// <summary>
    /// World units beyond the start position along the item's direction from the focal point. Each
    /// item adds `rand * explodeRandomness`, so rand 0.4 gives 0.5 + 0.4 × 0.35 = 0.64.
    /// </summary>
    public float explodeOvershoot = 0.5f;
    public float explodeRandomness = 0.35f;

    [Header("Glow (Emission)")]
    public Color emissionBaseColor = Color.white;
    /// <summary>
    /// MapGlow multiplies the glow curve value by this, and the product scales `emissionBaseColor`.
    /// </summary>
    public float peakEmissionIntensity = 8.0f;

    [Header("Curves (time normalized 0..1)")]
    public AnimationCurve implodeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public AnimationCurve explodeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    /// <summary>
    /// Sampled by MapGlow on a fixed schedule: 0–0.7 while imploding, 0.7–0.9 while holding,
    /// 0.9–0.99 while exploding, 0.99–1.0 while settling.
    /// </summary>
    public AnimationCurve glowCurve = new AnimationCurve(
        new Keyframe(0f, 0f), new Keyframe(0.6f, 0.9f), new Keyframe(0.8f, 1f), new Keyframe(1f, 0.2f)
    );

    [Header("Main Camera Suck-In (optional)")]
    public bool affectMainCamera = true;
    public float cameraRollDegrees = 180f;
    /// <summary>
    /// Zero or less leaves the field of view untouched in the implode, hold and explode phases.
    /// </summary>
    public float cameraPeakFOV = 85f;
    /// <summary>
    /// How far short of the focal point the camera stops: 10 units away with 0.5 puts the peak 9.5
    /// units along the line.
    /// </summary>
    public float cameraPeakOffset = 0.5f;
    [Range(0f, 1f)]
    public float cameraLookAtStrength = 1f;
    /// <summary>
    /// Fed implode progress directly and explode progress reversed, so the camera goes out and
    /// comes back along the same path.
    /// </summary>
    public AnimationCurve cameraPathCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    /// <summary>
    /// The roll and FOV curves are sampled through NormalizedWholeTimeline, so they see 0–0.7
    /// during implode and 0.9–1.0 during explode, never the range between.
    /// </summary>
    public AnimationCurve cameraRollCurve = new AnimationCurve(
        new Keyframe(0f, 0f), new Keyframe(0.6f, 1f), new Keyframe(1f, 0f)
    );
    public AnimationCurve cameraFOVCurve = new AnimationCurve(
        new Keyframe(0f, 0f), new Keyframe(0.6f, 1f), new Keyframe(1f, 0f)
    );

    [Header("Temporary Overrides (optional)")]
    public bool overrideAnimators = true;
    public bool overrideRigidbodies = true;

    // --- camera flash (post-processing) ---

    [Header("Camera Flash (URP PostFX)")]
    [Tooltip("Enable a post-processing flash on the camera (Bloom + Post-Exposure spike).")]
    public bool enableCameraFlash = true;

    /// <summary>
    /// Sampled with the elapsed share of the whole effect, all four phases together.
    /// </summary>
    [Tooltip("Overall strength of the flash Volume weight (0..1 over the peak).")]
    public AnimationCurve flashWeightCurve = new AnimationCurve(
        new Keyframe(0f, 0f), new Keyframe(0.6f, 0.3f), new Keyframe(0.78f, 1f), new Keyframe(0.9f, 0.6f), new Keyframe(1f, 0f)
    );
    [Tooltip("Bloom intensity at flash peak.")]
    public float flashBloomIntensity = 12.0f;
    [Tooltip("Bloom threshold (lower catches more highlights).")]
    public float flashBloomThreshold = 0.7f;
    [Tooltip("Bloom scatter (0..1). Higher looks softer/wider.")]
    [Range(0f, 1f)]
    public float flashBloomScatter = 0.7f;

    [Tooltip("Post-Exposure spike at the very peak (acts like +EV).")]
    public float flashPostExposureEV = 2.5f;

    [Tooltip("Extra on-peak whiteout push (curve 0..1 across whole effect).")]
    public AnimationCurve flashWhiteoutCurve = new AnimationCurve(
        new Keyframe(0f, 0f), new Keyframe(0.75f, 0f), new Keyframe(0.82f, 1f), new Keyframe(0.9f, 0f), new Keyframe(1f, 0f)
    );

    // runtime-only
    private Volume _flashVolume;
    private VolumeProfile _flashProfile;
    private Bloom _fxBloom;
    private ColorAdjustments _fxColor;

    /// <summary>
    /// Set on the coroutine's first step and cleared only after everything is restored at its end.
    /// </summary>
    private bool _isRunning = false;
    private Camera _cam;
    private Transform _camTransform;
    /// <summary>
    /// Captured by SetupCameraAndBlocks and written back by RestoreCameraAndBlocks; they also
    /// anchor the camera path.
    /// </summary>
    private Vector3 _camStartPos;
    private Quaternion _camStartRot;
    private float _camStartFOV;
    /// <summary>
    /// Parallel lists: index i of the bool list holds the enabled state of behaviour i before it
    /// was disabled.
    /// </summary>
    private List<Behaviour> _camBlockedBehaviours;
    private List<bool> _camBlockedBehavioursEnabled;
    private Animator _camAnimator;
    private bool _camAnimatorEnabled;
    /// <summary>
    /// Parallel arrays for non-Cinemachine camera scripts, filled only when overrideOtherScripts is
    /// on.
    /// </summary>
    private MonoBehaviour[] _camBehaviours;
    private bool[] _camBehaviourEnabled;

    /// <summary>
    /// Kept sorted by hierarchy depth, shallowest first.
    /// </summary>
    private readonly List<Item> _items = new List<Item>();

    void Start()
    {
        // Collection must run before Trigger, since the coroutine only walks `_items`.
        CollectSceneItems();
        if (playOnStart) Trigger();
    }

    void Update()
    {
        if (triggerNow && !_isRunning)
        {
            triggerNow = false;
            Trigger();
        }

        if (Input.GetKeyDown(KeyCode.Space) && !_isRunning)
        {
            Trigger();
        }
    }

    /// A run cut short by destroying the component still gives back what it took over.
    void OnDestroy()
    {
        if (!_isRunning) return;
        ApplyOverrides(false);
        RestoreCameraAndBlocks();
        TeardownFlashVolume();
    }

    public void Trigger()
    {
        // StartCoroutine runs RunEffect up to its first yield right away, so `_isRunning` is
        // already true when this returns and a second call in the same frame is ignored.
        if (_isRunning) return;
        StartCoroutine(RunEffect());
    }

    void CollectSceneItems()
    {
        // Cleared so collecting again never duplicates items.
        _items.Clear();

        // Collect Renderers in scene
        var renderers = FindObjectsOfType<Renderer>(includeInactiveObjects);

        // The direction to each object is taken from the focal position at collection time;
        // RunEffect reads the focal position again when it starts.
        Vector3 focal = focalPoint != null ? focalPoint.position : Vector3.zero;

        foreach (var r in renderers)
        {
            if (r == null) continue;
            if (!r.enabled) continue;

            // Layer excluded?
            if ((excludedLayers.value & (1 << r.gameObject.layer)) != 0) continue;

            // Scope: if focalPoint set, skip the focal point itself and its children
            var t = r.transform;
            if (focalPoint != null && (t == focalPoint || t.IsChildOf(focalPoint)))
                continue;

            // Objects under an ancestor named "MAtom" or "FAtom", the object itself included, keep
            // their position and only scale and glow.
            bool scaleOnly = IsUnderNamedAncestor(t, "MAtom") || IsUnderNamedAncestor(t, "FAtom");

            // Unique direction from focal to this object
            Vector3 dir = (t.position - focal);
            // An object sitting on the focal point gets Vector3.up, so the explode still pushes it
            // somewhere.
            Vector3 dirNorm = dir.sqrMagnitude > 1e-8f ? dir.normalized : Vector3.up;

            // `rand` is drawn once here, so the overshoot is the same in the explode, the settle
            // start and the settle frames.
            var item = new Item
            {
                t = t,
                r = r,
                startPos = t.position,
                startScale = t.localScale,
                dirFromFocal = dirNorm,
                rand = Random.value,
                mpb = new MaterialPropertyBlock(),
                scaleOnly = scaleOnly
            };

            if (overrideAnimators)
            {
                // `GetComponentsInChildren` also returns the object's own components, so a
                // parent's item and a child's item can hold the same component; ApplyOverrides
                // orders its restore for that.
                item.animators = t.GetComponentsInChildren<Animator>(true);
                item.animatorEnabled = new bool[item.animators.Length];
                item.animations = t.GetComponentsInChildren<Animation>(true);
                item.animationEnabled = new bool[item.animations.Length];
            }

            if (overrideRigidbodies)
            {
                item.rigidbodies = t.GetComponentsInChildren<Rigidbody>(true);
                item.rbWasKinematic = new bool[item.rigidbodies.Length];
                item.rbConstraints = new RigidbodyConstraints[item.rigidbodies.Length];
            }

            if (overrideOtherScripts)
            {
                var all = t.GetComponentsInChildren<MonoBehaviour>(true);
                var others = new List<MonoBehaviour>(all.Length);
                for (int i = 0; i < all.Length; i++)
                {
                    var mb = all[i];
                    if (mb == null) continue;
                    // Skipping this and every other SceneImplodeExplode keeps the effect from
                    // disabling itself or its peers.
                    if (mb == this) continue;
                    if (mb is SceneImplodeExplode) continue;
                    others.Add(mb);
                }
                item.otherBehaviours = others.ToArray();
                item.otherEnabled = new bool[item.otherBehaviours.Length];
            }

            _items.Add(item);
        }

        // Parents come first, so moving a parent never shifts a child that was already placed.
        _items.Sort((a, b) => Depth(a.t).CompareTo(Depth(b.t)));
    }

    /// <summary>
    /// Counts ancestors: a root object has depth 0, and its child has depth 1.
    /// </summary>
    static int Depth(Transform t)
    {
        int depth = 0;
        for (var cur = t.parent; cur != null; cur = cur.parent) depth++;
        return depth;
    }

    IEnumerator RunEffect()
    {
        _isRunning = true;
        // Objects destroyed since they were collected have nothing left to move or restore.
        _items.RemoveAll(it => it.t == null);

        // Basic timing normalization
        float total = Mathf.Max(1e-04f, implodeDuration + holdDuration + explodeDuration + settleDuration);

        // Read once, so moving the focal point during a run has no effect until the next run.
        Vector3 focal = focalPoint != null ? focalPoint.position : Vector3.zero;

        // Apply overrides
        SetupCameraAndBlocks();
        SetupFlashVolume();
        // Animators, physics and other scripts are frozen before the first write so they cannot
        // override the positions and scales set each frame.
        ApplyOverrides(true);

        // Phase 1: IMPLODE
        float elapsedWhole = 0f;
        // `t` is time inside the current phase; `elapsedWhole` runs across all phases for the
        // flash timeline.
        float t = 0f;
        while (t < implodeDuration)
        {
            float u = implodeDuration <= 0f ? 1f : Mathf.Clamp01(t / implodeDuration);
            float e = implodeCurve.Evaluate(u);

            for (int i = 0; i < _items.Count; i++)
            {
                var it = _items[i];

                // Position → pull toward focal
                if (!it.scaleOnly)
                {
                    // Positions are world space and items are sorted parents first, so a child is
                    // placed after its parent has moved.
                    it.t.position = Vector3.Lerp(it.startPos, focal, e);
                }

                // Scale interpolate to min
                float s = Mathf.Lerp(1f, minScaleFactor, e);
                it.t.localScale = it.startScale * s;

                // Glow ramps
                float glow = MapGlow(u * 0.7f);
                DriveEmission(it, glow);
            }

            UpdateCameraDuringPhase(u, focal, true);
            DriveFlash(elapsedWhole / total, phaseNormalized: u, isImplode: true);

            // Time advances after the frame is drawn, so the first frame samples u = 0 and the
            // last usually stops short of 1; the snapshot after the loop fills that gap.
            t += Time.deltaTime;
            elapsedWhole += Time.deltaTime;
            yield return null;
        }

        // Ensure final snapshot at imploded
        for (int i = 0; i < _items.Count; i++)
        {
            var it = _items[i];
            if (!it.scaleOnly) it.t.position = focal;
            it.t.localScale = it.startScale * minScaleFactor;
            DriveEmission(it, MapGlow(0.7f));
        }

        UpdateCameraDuringPhase(1f, focal, true);
        DriveFlash(elapsedWhole / total, phaseNormalized: 1f, isImplode: true);

        // Phase 2: HOLD
        if (holdDuration > 0f)
        {
            t = 0f;
            while (t < holdDuration)
            {
                float u = Mathf.Clamp01(t / Mathf.Max(holdDuration, 1e-04f));
                // subtle glow plateau at 0.9
                float glow = Mathf.Lerp(0.7f, 0.9f, u);
                for (int i = 0; i < _items.Count; i++)
                    DriveEmission(_items[i], MapGlow(glow));

                // Works from the camera's current pose, which the implode snapshot left at the
                // peak.
                UpdateCameraDuringHold(u, focal);
                DriveFlash(elapsedWhole / total, phaseNormalized: u, isImplode: false);

                t += Time.deltaTime;
                elapsedWhole += Time.deltaTime;
                yield return null;
            }
        }

        // Phase 3: EXPLODE
        t = 0f;
        while (t < explodeDuration)
        {
            float u = explodeDuration <= 0f ? 1f : Mathf.Clamp01(t / explodeDuration);
            float e = explodeCurve.Evaluate(u);

            for (int i = 0; i < _items.Count; i++)
            {
                var it = _items[i];
                // Position → outward overshoot back to start
                if (!it.scaleOnly)
                {
                    // Example: start (2,0,0), focal at the origin, direction (1,0,0) and overshoot
                    // 0.64 give an end at (2.64,0,0), which the settle later pulls back to
                    // (2,0,0).
                    float overshoot = explodeOvershoot + it.rand * explodeRandomness;
                    Vector3 endPos = it.startPos + it.dirFromFocal * overshoot;
                    it.t.position = Vector3.Lerp(focal, endPos, e);
                }

                // Scale back to original
                float s = Mathf.Lerp(minScaleFactor, 1f, e);
                it.t.localScale = it.startScale * s;

                // Glow mostly remains hot
                float glow = MapGlow(0.9f + 0.09f * u);
                DriveEmission(it, glow);
            }

            // Passing false makes the camera path run from the peak back toward the start.
            UpdateCameraDuringPhase(u, focal, false);
            DriveFlash(elapsedWhole / total, phaseNormalized: u, isImplode: false);

            t += Time.deltaTime;
            elapsedWhole += Time.deltaTime;
            yield return null;
        }

        // Start of settle: fully at end pose but will settle to zero overshoot
        for (int i = 0; i < _items.Count; i++)
        {
            var it = _items[i];
            if (!it.scaleOnly)
            {
                float overshoot = explodeOvershoot + it.rand * explodeRandomness;
                it.t.position = it.startPos + it.dirFromFocal * overshoot;
            }
            // Scale is set exactly to the start here, so the settle phase only has to move
            // positions.
            it.t.localScale = it.startScale;
        }

        // Phase 4: SETTLE
        if (settleDuration > 0f)
        {
            t = 0f;
            while (t < settleDuration)
            {
                float u = Mathf.Clamp01(t / settleDuration);

                for (int i = 0; i < _items.Count; i++)
                {
                    var it = _items[i];
                    if (!it.scaleOnly)
                    {
                        float overshoot = explodeOvershoot + it.rand * explodeRandomness;
                        Vector3 atEnd = it.startPos + it.dirFromFocal * overshoot;
                        // Linear, with no curve: halfway through the settle an item sits midway
                        // between its overshoot point and its start.
                        it.t.position = Vector3.Lerp(atEnd, it.startPos, u);
                    }

                    // Emission from hot glow toward neutral
                    DriveEmission(it, MapGlow(Mathf.Lerp(0.99f, 1.0f, u)));
                }

                // Each call closes part of the remaining gap, so the camera slows as it nears its
                // start; RestoreCameraAndBlocks then sets the exact start pose.
                UpdateCameraReturn(u);
                DriveFlash(elapsedWhole / total, phaseNormalized: u, isImplode: false);

                t += Time.deltaTime;
                elapsedWhole += Time.deltaTime;
                yield return null;
            }

            // End exactly at original pose
            for (int i = 0; i < _items.Count; i++)
            {
                var it = _items[i];
                if (!it.scaleOnly)
                {
                    it.t.position = it.startPos;
                }
                it.t.localScale = it.startScale;
                RestoreEmission(it);
            }
        }
        else
        {
            // If no settle, the items go back to their start and their emission is restored now
            for (int i = 0; i < _items.Count; i++)
            {
                var it = _items[i];
                if (!it.scaleOnly) it.t.position = it.startPos;
                RestoreEmission(it);
            }

            UpdateCameraReturn(1f);
        }

        // Restore overrides
        ApplyOverrides(false);
        RestoreCameraAndBlocks();
        TeardownFlashVolume();

        _isRunning = false;
    }

    static bool IsUnderNamedAncestor(Transform t, string ancestorName)
    {
        // Begins at `t` itself and walks up to the root, with an exact, case-sensitive name match.
        for (var cur = t; cur != null; cur = cur.parent)
            if (cur.name == ancestorName) return true;
        return false;
    }

    float MapGlow(float tNormalizedOverall)
    {
        // Input is clamped and negative curve output is floored at 0; with defaults, 0.6 maps to
        // 0.9 × 8 = 7.2.
        float curveVal = Mathf.Max(0f, glowCurve.Evaluate(Mathf.Clamp01(tNormalizedOverall)));
        return curveVal * peakEmissionIntensity;
    }

    void DriveEmission(Item it, float intensity)
    {
        if (it == null || it.r == null) return;
        // Reading the renderer's current block first keeps any other property values it carries;
        // only `_EmissionColor` is replaced.
        it.r.GetPropertyBlock(it.mpb);
        it.mpb.SetColor("_EmissionColor", emissionBaseColor * intensity);
        it.r.SetPropertyBlock(it.mpb);
    }

    void RestoreEmission(Item it)
    {
        if (it == null || it.r == null) return;

        // Hands null to the renderer in place of the block DriveEmission wrote.
        it.r.SetPropertyBlock(null);
    }

    /// <summary>
    /// This must be called with true before false. The saved-state arrays are filled only on the
    /// true pass, and the false pass writes them back in reverse item order, so a component that
    /// a parent's item and its child's item both hold ends with the state saved first.
    /// </summary>
    void ApplyOverrides(bool enableOverrides)
    {
        for (int n = 0; n < _items.Count; n++)
        {
            // Three items are visited 0,1,2 when applying and 2,1,0 when restoring.
            var it = _items[enableOverrides ? n : _items.Count - 1 - n];

            if (overrideAnimators)
            {
                // `?.Length` on a null array gives null, and `j < null` is false, so an item
                // collected with this override off skips the loop.
                for (int j = 0; j < it.animators?.Length; j++)
                {
                    // A component destroyed since collection compares equal to null and is
                    // skipped.
                    if (it.animators[j] == null) continue;
                    if (enableOverrides)
                    {
                        it.animatorEnabled[j] = it.animators[j].enabled;
                        it.animators[j].enabled = false;
                    }
                    else
                    {
                        it.animators[j].enabled = it.animatorEnabled[j];
                    }
                }
                for (int j = 0; j < it.animations?.Length; j++)
                {
                    if (it.animations[j] == null) continue;
                    if (enableOverrides)
                    {
                        it.animationEnabled[j] = it.animations[j].enabled;
                        it.animations[j].enabled = false;
                    }
                    else
                    {
                        it.animations[j].enabled = it.animationEnabled[j];
                    }
                }
            }

            if (overrideRigidbodies)
            {
                for (int j = 0; j < it.rigidbodies?.Length; j++)
                {
                    var rb = it.rigidbodies[j];
                    if (rb == null) continue;
                    if (enableOverrides)
                    {
                        it.rbWasKinematic[j] = rb.isKinematic;
                        it.rbConstraints[j] = rb.constraints;
                        rb.isKinematic = true;
                        // Kinematic with FreezeAll stops physics from moving the body while its
                        // transform is written directly.
                        rb.constraints = RigidbodyConstraints.FreezeAll;
                    }
                    else
                    {
                        rb.isKinematic = it.rbWasKinematic[j];
                        rb.constraints = it.rbConstraints[j];
                    }
                }
            }

            if (overrideOtherScripts)
            {
                for (int j = 0; j < it.otherBehaviours?.Length; j++)
                {
                    var bh = it.otherBehaviours[j];
                    if (bh == null) continue;
                    if (enableOverrides)
                    {
                        it.otherEnabled[j] = bh.enabled;
                        bh.enabled = false;
                    }
                    else
                    {
                        bh.enabled = it.otherEnabled[j];
                    }
                }
            }
        }
    }

    // --- camera ---

    void SetupCameraAndBlocks()
    {
        // Camera.main is the first enabled camera tagged MainCamera; without one, all camera work
        // and the flash are skipped for this run.
        _cam = affectMainCamera ? Camera.main : null;
        if (_cam == null) return;

        _camTransform = _cam.transform;
        _camStartPos = _camTransform.position;
        _camStartRot = _camTransform.rotation;
        _camStartFOV = _cam.fieldOfView;

        // Block any camera-path/Cinemachine scripts on camera (children) only
        _camBlockedBehaviours = new List<Behaviour>();
        _camBlockedBehavioursEnabled = new List<bool>();
        // Includes the camera's own object as well as its children.
        var cinMatches = _camTransform.GetComponentsInChildren<Behaviour>(true);
        for (int i = 0; i < cinMatches.Length; i++)
        {
            var b = cinMatches[i];
            if (b == null) continue;

            // Only target Cinemachine types to avoid breaking unrelated logic
            string typeName = b.GetType().Name;
            // Matching by type name needs no compile-time reference to the Cinemachine types.
            if (typeName == "CinemachineCamera" ||
                typeName == "CinemachineSplineDolly" ||
                typeName == "CinemachineSplineDollyLookAtTargets")
            {
                _camBlockedBehaviours.Add(b);
                _camBlockedBehavioursEnabled.Add(b.enabled);
                b.enabled = false;
            }
        }


        if (overrideAnimators)
        {
            // Only the first Animator found is frozen and restored.
            _camAnimator = _camTransform.GetComponentInChildren<Animator>(true);
            if (_camAnimator != null)
            {
                _camAnimatorEnabled = _camAnimator.enabled;
                _camAnimator.enabled = false;
            }
        }

        // Block other scripts on camera (children) to prevent interference with our path
        if (overrideOtherScripts)
        {
            var all = _camTransform.GetComponentsInChildren<MonoBehaviour>(true);
            var list = new List<MonoBehaviour>(all.Length);
            var enabled = new List<bool>(all.Length);
            for (int i = 0; i < all.Length; i++)
            {
                var mb = all[i];
                if (mb == null) continue;
                if (mb == this) continue;
                if (mb is SceneImplodeExplode) continue;
                // Skips behaviours already saved in the Cinemachine list; saving one twice would
                // record it as disabled, and restoring this list last would leave it off.
                bool already = false;
                for (int j = 0; j < _camBlockedBehaviours.Count; j++)
                {
                    if (ReferenceEquals(_camBlockedBehaviours[j], mb))
                    {
                        already = true;
                        break;
                    }
                }
                if (already) continue;
                list.Add(mb);
                enabled.Add(mb.enabled);
                mb.enabled = false;
            }
            _camBehaviours = list.ToArray();
            _camBehaviourEnabled = enabled.ToArray();
        }
    }

    void RestoreCameraAndBlocks()
    {
        if (_cam != null)
        {
            // Runs only if a camera was found this run, so a run without one leaves the camera
            // alone.
            _camTransform.position = _camStartPos;
            _camTransform.rotation = _camStartRot;
            _cam.fieldOfView = _camStartFOV;

            if (_camBlockedBehaviours != null)
            {
                for (int i = 0; i < _camBlockedBehaviours.Count; i++)
                {
                    var b = _camBlockedBehaviours[i];
                    if (b != null) b.enabled = _camBlockedBehavioursEnabled[i];
                }
            }
            if (_camAnimator != null) _camAnimator.enabled = _camAnimatorEnabled;
            if (_camBehaviours != null)
            {
                for (int i = 0; i < _camBehaviours.Length; i++)
                {
                    var b = _camBehaviours[i];
                    if (b != null) b.enabled = _camBehaviourEnabled[i];
                }
            }
        }
    }

    void UpdateCameraDuringPhase(float uPhase, Vector3 focal, bool implodePhase)
    {
        if (!affectMainCamera || _cam == null) return;

        // Normalize to 0..1 within this phase
        // (Phases pass u_implode [0..1] and u_explode [0..1] currently.) The explode phase runs
        // the path backwards, from the peak to the start.
        float path = cameraPathCurve.Evaluate(Mathf.Clamp01(implodePhase ? uPhase : 1f - uPhase));

        // Towards focal: move a bit toward focal and then back out again (loop in phase window)
        // Compute a midpath target offset along the line from start to focal.
        Vector3 toFocal = focal - _camStartPos;
        // Line from the saved start position, so the path stays the same while the camera moves.
        float dist = toFocal.magnitude;
        // A camera that starts on the focal point moves along its own forward axis.
        Vector3 dir = dist > 1e-4f ? (toFocal / dist) : _camTransform.forward;
        // If the offset is larger than the distance, Max returns 0 and the peak equals the start.
        Vector3 peakPos = _camStartPos + dir * Mathf.Max(0f, dist - cameraPeakOffset);

        // Base position lerping from start toward peak for 'implode' and from peak back to start for 'explode'
        Vector3 pos = Vector3.Lerp(_camStartPos, peakPos, path);

        // Orientation: aim towards focal, roll around forward path a bit
        Quaternion lookAt = Quaternion.LookRotation((focal - pos).normalized, Vector3.up);
        // At path 0 the rotation equals the start rotation, so the look-at blends in only as the
        // camera moves.
        Quaternion rot = Quaternion.Slerp(_camStartRot, lookAt, cameraLookAtStrength * path);

        // Roll by rolling around forward axis
        float roll = cameraRollDegrees * cameraRollCurve.Evaluate(NormalizedWholeTimeline(implodePhase, uPhase));
        // Roll is applied about the camera's own forward axis after the look-at, so it spins the
        // view without changing where it points.
        rot = Quaternion.AngleAxis(roll, rot * Vector3.forward) * rot;

        // FOV
        float fov = _camStartFOV;
        if (cameraPeakFOV > 0f)
        {
            float fovU = cameraFOVCurve.Evaluate(NormalizedWholeTimeline(implodePhase, uPhase));
            // With the defaults, the roll and FOV curves peak at 0.6, inside the implode, and
            // return to 0 at the end of the explode.
            fov = Mathf.Lerp(_camStartFOV, cameraPeakFOV, fovU);
        }

        _camTransform.position = pos;
        _camTransform.rotation = rot;
        _cam.fieldOfView = fov;
    }

    void UpdateCameraDuringHold(float uHold, Vector3 focal)
    {
        if (!affectMainCamera || _cam == null) return;

        // Slight hold: subtle breathe/roll/look variation
        Vector3 pos = _camTransform.position;
        Quaternion lookAt = Quaternion.LookRotation((focal - pos).normalized, Vector3.up);
        // The blend factor depends on frame time: at 60 fps with strength 1 it is 0.5 × (1/60) ×
        // 30 = 0.25 of the remaining turn per frame.
        Quaternion rot = Quaternion.Slerp(_camTransform.rotation, lookAt, cameraLookAtStrength * 0.5f * Time.deltaTime * 30f);
        // Built from the rotation left by the last frame, so each frame's roll adds onto earlier
        // ones instead of replacing them; the amplitude is 8 percent of cameraRollDegrees.
        rot = Quaternion.AngleAxis(cameraRollDegrees * 0.08f * Mathf.Sin(Time.time * 4f), rot * Vector3.forward) * rot;
        _camTransform.rotation = rot;
        if (cameraPeakFOV > 0f)
        {
            // Closes a quarter of the remaining FOV gap each frame, whatever the frame time.
            _cam.fieldOfView = Mathf.Lerp(_cam.fieldOfView, cameraPeakFOV, 0.25f);
        }
    }

    void UpdateCameraReturn(float uReturn)
    {
        if (!affectMainCamera || _cam == null) return;
        float u = Mathf.Clamp01(uReturn);

        // With u = 0.1 the camera covers 10 percent of what is left; at u = 1 it lands exactly on
        // the start values.
        _camTransform.position = Vector3.Lerp(_camTransform.position, _camStartPos, u);
        _camTransform.rotation = Quaternion.Slerp(_camTransform.rotation, _camStartRot, u);
        _cam.fieldOfView = Mathf.Lerp(_cam.fieldOfView, _camStartFOV, u);
    }

    float NormalizedWholeTimeline(bool implodePhase, float uPhase)
    {
        // Converts phase u [0..1] to a 'whole-time-like' scalar for rolls/FOV curves.
        if (implodePhase) return Mathf.Clamp01(uPhase * 0.7f);         // eases to ~0.7 during implode
        // Hold frames never come here; explode u = 0.5 maps to 0.95.
        return Mathf.Clamp01(0.9f + 0.1f * uPhase);                     // continues to 1.0 over explode
    }

    // -------- Flash helpers --------
    void SetupFlashVolume()
    {
        // The volume is global, but it is created only when the main camera was found.
        if (!enableCameraFlash || _cam == null) return;

        // Create a temporary global Volume so it always applies
        var go = new GameObject("[Temp] SceneImplodeExplode_FlashVolume");
        // Hidden and never saved, so TeardownFlashVolume is the only thing that removes it.
        go.hideFlags = HideFlags.HideAndDontSave;

        _flashVolume = go.AddComponent<Volume>();
        _flashVolume.isGlobal = true;
        // A high priority lets it win over the scene's lower-priority volumes; weight 0 keeps it
        // invisible until DriveFlash runs.
        _flashVolume.priority = 999f;
        _flashVolume.weight = 0f;

        // An in-memory profile, destroyed in teardown along with the volume.
        _flashProfile = ScriptableObject.CreateInstance<VolumeProfile>();

        // Bloom
        _fxBloom = _flashProfile.Add<Bloom>(true);
        _fxBloom.active = true;
        _fxBloom.intensity.overrideState = true;
        _fxBloom.threshold.overrideState = true;
        _fxBloom.scatter.overrideState = true;
        _fxBloom.intensity.value = 0f;
        _fxBloom.threshold.value = flashBloomThreshold;
        _fxBloom.scatter.value = flashBloomScatter;

        // Color Adjustments (Post-Exposure)
        _fxColor = _flashProfile.Add<ColorAdjustments>(true);
        _fxColor.active = true;
        _fxColor.postExposure.overrideState = true;
        _fxColor.postExposure.value = 0f;

        _flashVolume.profile = _flashProfile;
    }

    void DriveFlash(float wholeTimelineU, float phaseNormalized, bool isImplode)
    {
        if (!enableCameraFlash || _flashVolume == null) return;

        // With the default curve the weight reaches 1 at 0.78 of the whole timeline.
        float weight = Mathf.Clamp01(flashWeightCurve.Evaluate(wholeTimelineU));
        _flashVolume.weight = weight;

        // Bloom “big bright glow”
        if (_fxBloom != null)
        {
            // Intensity is scaled by the weight before the volume's own weight blends it in:
            // weight 0.5 with 12 gives 6.
            float bloom = Mathf.Lerp(0f, flashBloomIntensity, weight);
            _fxBloom.intensity.value = bloom;
            // Threshold and scatter are rewritten each frame, so inspector changes during a run
            // take effect.
            _fxBloom.threshold.value = flashBloomThreshold;
            _fxBloom.scatter.value = flashBloomScatter;
        }

        // Post-exposure whiteout push around the peak
        float whiteoutK = Mathf.Clamp01(flashWhiteoutCurve.Evaluate(wholeTimelineU));
        float postExp = flashPostExposureEV * whiteoutK; // pure EV
        if (_fxColor != null)
            _fxColor.postExposure.value = postExp;
    }

    void TeardownFlashVolume()
    {
        if (_flashVolume != null)
        {
            _flashVolume.weight = 0f;
            // Fully dispose the temporary volume
            if (Application.isPlaying)
                Destroy(_flashVolume.gameObject);
            else
                DestroyImmediate(_flashVolume.gameObject);
        }
        if (_flashProfile != null)
        {
            if (Application.isPlaying)
                Destroy(_flashProfile);
            else
                DestroyImmediate(_flashProfile);
        }
        // Nulling the fields makes DriveFlash return early and makes a second teardown do nothing.
        _flashVolume = null;
        _flashProfile = null;
        _fxBloom = null;
        _fxColor = null;
    }

    /// <summary>
    /// One record per collected renderer. Each saved-state array shares its indices with the
    /// component array beside it and is null when its override was off at collection.
    /// </summary>
    class Item
    {
        public Transform t;
        public Renderer r;

        /// <summary>
        /// Captured in Start, so every run ends with objects at these positions and scales, not
        /// wherever they were when triggered.
        /// </summary>
        public Vector3 startPos;
        public Vector3 startScale;
        public Vector3 dirFromFocal;
        /// <summary>
        /// In the range 0 to 1; it scales explodeRandomness for this item.
        /// </summary>
        public float rand;

        /// <summary>
        /// Created once per item and reused every frame DriveEmission runs.
        /// </summary>
        public MaterialPropertyBlock mpb;

        public bool scaleOnly;

        // saved temp states
        public Animator[] animators;
        public bool[] animatorEnabled;
        public Animation[] animations;
        public bool[] animationEnabled;

        public Rigidbody[] rigidbodies;
        public bool[] rbWasKinematic;
        public RigidbodyConstraints[] rbConstraints;

        public MonoBehaviour[] otherBehaviours;
        public bool[] otherEnabled;

    }
}
