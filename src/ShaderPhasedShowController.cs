/*
 * Drives a randomized sequence of shader parameter animations on a per-object copy of one of the
 * renderer's materials. Awake swaps the chosen material slot for a fresh copy and writes the
 * default values into it. Every later setter, tween and read goes to that copy, and OnDestroy
 * destroys it. PlayPhasedShow starts a coroutine that runs a set number of bursts: each burst
 * picks a weighted profile, reads the current material values as start points, queues tweens
 * toward random targets, runs them together through WhenAll and then waits a short pause.
 * StopShow, also called on disable, halts the component's coroutines and leaves the material at
 * whatever values it had reached.
 */
using System;
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
public class ShaderPhasedShowController : MonoBehaviour
{
    [Header("Target")]
    [SerializeField] private Renderer targetRenderer;
    /// <summary>
    /// Index into the renderer's material slots; an out-of-range value leaves runtimeMaterial null,
    /// so IsReady is false and every setter and the show do nothing.
    /// </summary>
    [SerializeField] private int materialIndex = 0;

    [Header("Defaults")]
    [SerializeField, Range(0.001f, 0.5f)] private float defaultDotSize = 0.05f;
    [SerializeField, Range(0f, 1f)] private float defaultMetallic = 1f;
    [SerializeField, Range(0f, 1f)] private float defaultSecondaryWobble = 0.35f;
    [SerializeField, Range(0f, 1f)] private float defaultDisplaceAmp = 0.2f;
    [SerializeField, Range(0f, 2f)] private float defaultFluidity = 0.6f;
    [SerializeField] private Color defaultCheckerA = new Color(0.10f, 0.10f, 0.10f, 1f);
    [SerializeField] private Color defaultCheckerB = new Color(0.80f, 0.80f, 0.80f, 1f);

    [Header("Show Settings")]
    [SerializeField] private float totalDuration = 60f;  // total seconds for whole show
    /// <summary>
    /// Min(1) covers the inspector, and CoRunShow also applies Mathf.Max(1, bursts) so a script-set
    /// zero still runs one burst.
    /// </summary>
    [SerializeField, Min(1)] private int bursts = 24;    // number of bursts
    [SerializeField] private Vector2 burstTweenDuration = new Vector2(0.35f, 1.2f); // per-burst duration range
    [SerializeField] private Vector2 interBurstPause = new Vector2(0.05f, 0.25f);    // small random pause
    /// <summary>
    /// Only the Balanced profile uses this chance, and only for the five float parameters; both
    /// checker colors tween in every burst.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float perPropertyChance = 0.85f;         // chance each param animates
    /// <summary>
    /// Any negative value uses an unseeded System.Random, so each run differs; zero or above gives
    /// the same sequence of random draws each run.
    /// </summary>
    [SerializeField] private int seed = -1;                                           // -1 = time-based

    /// <summary>
    /// IDs are resolved once and must match the shader's property names; a missing property makes
    /// GetFloat and GetColor return the defaults instead.
    /// </summary>
    private static readonly int DotSizeID = Shader.PropertyToID("_DotSize");
    private static readonly int MetallicID = Shader.PropertyToID("_Metallic");
    private static readonly int SecondaryWobbleID = Shader.PropertyToID("_SecondaryWobble");
    private static readonly int DisplaceAmpID = Shader.PropertyToID("_DisplaceAmp");
    private static readonly int FluidityID = Shader.PropertyToID("_Fluidity");
    private static readonly int CheckerAID = Shader.PropertyToID("_CheckerColorA");
    private static readonly int CheckerBID = Shader.PropertyToID("_CheckerColorB");

    [Header("Burst Profile Weights (sum doesn’t need to be 1)")]
    [SerializeField, Min(0f)] private float wBalanced = 1.0f;
    [SerializeField, Min(0f)] private float wFluidSplash = 2.5f;
    [SerializeField, Min(0f)] private float wGrainyDots = 1.2f;
    [SerializeField, Min(0f)] private float wDisplacePunch = 0.8f;

    /// <summary>
    /// Owned by this component: created in Awake, destroyed in OnDestroy, and the only material
    /// every tween writes to.
    /// </summary>
    private Material runtimeMaterial;
    /// <summary>
    /// Non-null only while a show is running; StopShow uses it to decide whether to stop
    /// coroutines, and CoRunShow clears it when it finishes.
    /// </summary>
    private Coroutine showRoutine;

    // Safety clamps
    private const float DotSizeMin = 0.001f, DotSizeMax = 0.5f;
    private const float MetallicMin = 0f, MetallicMax = 1f;
    private const float WobbleMin = 0f, WobbleMax = 1f;
    private const float DisplaceMin = 0f, DisplaceMax = 1f;
    private const float FluidityMin = 0f, FluidityMax = 2f;

    private void Awake()
    {
        if (!targetRenderer)
            targetRenderer = GetComponent<Renderer>();
        if (!targetRenderer) return;

        // The modified array is assigned back because changing the returned array alone does not
        // change the renderer's materials.
        var mats = targetRenderer.sharedMaterials;
        if (materialIndex < 0 || materialIndex >= mats.Length) return;

        // Create an instance and sandbox per-object property tweaks; the other slots keep their
        // shared materials, so the only copy made is the one destroyed in OnDestroy
        var source = mats[materialIndex];
        var instance = new Material(source);
        mats[materialIndex] = instance;
        targetRenderer.sharedMaterials = mats;
        runtimeMaterial = instance;

        // Apply defaults
        ResetToDefaults();
    }

    private void OnDisable()
    {
        // Stopping here clears showRoutine and halts the tweens, so nothing keeps writing to the
        // material while the component is disabled and a later Play starts fresh.
        StopShow();
    }

    private void OnDestroy()
    {
        if (runtimeMaterial != null)
        {
            // Destroy is for play mode; outside it DestroyImmediate is used because deferred
            // destruction is not allowed in edit mode.
            if (Application.isPlaying) Destroy(runtimeMaterial);
            else DestroyImmediate(runtimeMaterial);
        }
    }

    #region Public Setters (optional manual use)
    /// <summary>
    /// Each float setter clamps to its range before writing, e.g. SetDotSize(0.9) writes 0.5;
    /// before Awake or when not ready the write is skipped.
    /// </summary>
    public void SetDotSize(float v) { v = Mathf.Clamp(v, DotSizeMin, DotSizeMax); runtimeMaterial?.SetFloat(DotSizeID, v); }
    public void SetMetallic(float v) { v = Mathf.Clamp(v, MetallicMin, MetallicMax); runtimeMaterial?.SetFloat(MetallicID, v); }
    public void SetSecondaryWobble(float v) { v = Mathf.Clamp(v, WobbleMin, WobbleMax); runtimeMaterial?.SetFloat(SecondaryWobbleID, v); }
    public void SetDisplaceAmplitude(float v) { v = Mathf.Clamp(v, DisplaceMin, DisplaceMax); runtimeMaterial?.SetFloat(DisplaceAmpID, v); }
    public void SetFluidity(float v) { v = Mathf.Clamp(v, FluidityMin, FluidityMax); runtimeMaterial?.SetFloat(FluidityID, v); }
    /// <summary>
    /// Colors are written as given, with no clamping.
    /// </summary>
    public void SetCheckerColorA(Color c) { runtimeMaterial?.SetColor(CheckerAID, c); }
    public void SetCheckerColorB(Color c) { runtimeMaterial?.SetColor(CheckerBID, c); }

    public bool IsReady => runtimeMaterial != null;
    #endregion

    #region Play / Stop
    [ContextMenu("Play Phased Show")]
    public void PlayPhasedShow()
    {
        if (!IsReady) return;
        // Stopping first means a restart never leaves two shows writing the same properties at
        // once.
        StopShow();
        showRoutine = StartCoroutine(CoRunShow());
    }

    [ContextMenu("Stop Show")]
    public void StopShow()
    {
        if (showRoutine != null)
        {
            // All of this component's coroutines are the show's: the outer routine and the
            // burst's tweens started through WhenAll and Wrap all stop here.
            StopAllCoroutines();
            showRoutine = null;
        }
    }

    [ContextMenu("Reset To Defaults")]
    public void ResetToDefaults()
    {
        SetDotSize(defaultDotSize);
        SetMetallic(defaultMetallic);
        SetSecondaryWobble(defaultSecondaryWobble);
        SetDisplaceAmplitude(defaultDisplaceAmp);
        SetFluidity(defaultFluidity);
        SetCheckerColorA(defaultCheckerA);
        SetCheckerColorB(defaultCheckerB);
    }
    #endregion

    #region Choreography
    private IEnumerator CoRunShow()
    {
        var rnd = seed < 0 ? new System.Random() : new System.Random(seed);

        // Estimate typical segment count to spread the total duration nicely
        // Average segment length with parallel tweens is roughly mean(burstTweenDuration) + pause.
        int nBursts = Mathf.Max(1, bursts);
        // With the defaults the average segment is (0.35 + 1.2) / 2 + (0.05 + 0.25) / 2 = 0.925 s,
        // 24 bursts give 22.2 s, and timeScale becomes 60 / 22.2 ≈ 2.7, so bursts run about 0.95
        // to 3.24 s.
        float avgSeg = Mathf.Lerp(burstTweenDuration.x, burstTweenDuration.y, 0.5f)
                     + Mathf.Lerp(interBurstPause.x, interBurstPause.y, 0.5f);
        float approxTotal = nBursts * avgSeg;
        // Ranges near zero would divide by almost nothing, so the scale falls back to 1 and
        // durations stay as drawn.
        float timeScale = (approxTotal > 0.01f) ? (totalDuration / approxTotal) : 1f;

        for (int i = 0; i < nBursts; i++)
        {
            // The profile is drawn first from the same generator, so it shifts every later draw in
            // this burst.
            var profile = PickProfile(rnd);

            // Segment (burst) duration & tiny pause
            float segT = Mathf.Lerp(burstTweenDuration.x, burstTweenDuration.y, (float)rnd.NextDouble()) * timeScale;
            // The pause is stretched by the same factor as the burst so their ratio holds when
            // totalDuration changes.
            float pause = Mathf.Lerp(interBurstPause.x, interBurstPause.y, (float)rnd.NextDouble()) * timeScale;

            // Collect parallel tweens for this burst
            var actions = new System.Collections.Generic.List<IEnumerator>();

            // True when this burst has tweens queued
            bool AnyActive() => actions.Count > 0;

            // Current values (for from-states)
            float curDot = GetFloat(DotSizeID, defaultDotSize);
            // Start values are read back from the material each burst, so each tween continues
            // from where the previous burst ended rather than jumping back to the defaults.
            float curMet = GetFloat(MetallicID, defaultMetallic);
            float curWob = GetFloat(SecondaryWobbleID, defaultSecondaryWobble);
            float curDisp = GetFloat(DisplaceAmpID, defaultDisplaceAmp);
            float curFlu = GetFloat(FluidityID, defaultFluidity);
            Color curA = GetColor(CheckerAID, defaultCheckerA);
            Color curB = GetColor(CheckerBID, defaultCheckerB);

            // Profiles differ in which parameters always tween (MustTweenFloat), which tween by
            // chance, and the multiplier k on segT; WhenAll waits for the longest tween, so that
            // sets the burst's length.
            switch (profile)
            {
                case BurstProfile.FluidSplash:
                    {
                        // For example segT 2.0 and a span of 0.6 give k = 1.2 s for every float
                        // tween in this burst.
                        float k = segT * RandSpan(rnd, 0.45f, 0.85f);
                        // emphasize fluidity + metallic punch, sometimes wobble/displace
                        MustTweenFloat(actions, DotSizeID, curDot, RandomRangeClamped(rnd, 0.30f, 0.50f), k, EaseOutInSmooth);
                        MustTweenFloat(actions, MetallicID, curMet, RandomRangeClamped(rnd, 0f, 0.25f), k, EaseInOutFast);
                        MustTweenFloat(actions, FluidityID, curFlu, RandomRangeClamped(rnd, 1.3f, 2f), k, EaseInOutFast);
                        if (rnd.NextDouble() < 0.6) actions.Add(TweenFloat(SecondaryWobbleID, curWob, RandomRangeClamped(rnd, 0.4f, 1f), k, EaseOvershootTiny));
                        if (rnd.NextDouble() < 0.6) actions.Add(TweenFloat(DisplaceAmpID, curDisp, RandomRangeClamped(rnd, 0.2f, 0.9f), k, EaseOutPunchy));
                        var ca = RandomNiceColor(rnd, 0.45f, 1f);
                        var cb = RandomNiceColor(rnd, 0.55f, 1f);
                        // Each color gets its own 0.8 to 1.2 factor on k, so a color can finish
                        // before or after the float tweens and may extend the burst.
                        actions.Add(TweenColor(CheckerAID, curA, ca, k * RandSpan(rnd, 0.8f, 1.2f), EaseInOutFast));
                        actions.Add(TweenColor(CheckerBID, curB, cb, k * RandSpan(rnd, 0.8f, 1.2f), EaseInOutFast));
                        // tighter pause
                        pause *= 0.7f;
                        break;
                    }

                case BurstProfile.GrainyDots:
                    {
                        // The upper factor of 1.1 lets these tweens run slightly longer than segT.
                        float k = segT * RandSpan(rnd, 0.6f, 1.1f);
                        // make dots feel active: dot size + metallic + some fluidity/wobble
                        MustTweenFloat(actions, DotSizeID, curDot, RandomRangeClamped(rnd, 0.20f, 0.50f), k, EaseOutInSmooth);
                        if (rnd.NextDouble() < 0.9) actions.Add(TweenFloat(MetallicID, curMet, RandomRangeClamped(rnd, 0.00f, 0.40f), k, EaseInOutFast));
                        if (rnd.NextDouble() < 0.7) actions.Add(TweenFloat(FluidityID, curFlu, RandomRangeClamped(rnd, 0.8f, 1.6f), k, EaseInOutFast));
                        if (rnd.NextDouble() < 0.5) actions.Add(TweenFloat(SecondaryWobbleID, curWob, RandomRangeClamped(rnd, 0.2f, 0.9f), k, EaseOvershootTiny));
                        var ca = RandomNiceColor(rnd, 0.25f, 0.9f);
                        var cb = RandomNiceColor(rnd, 0.15f, 0.8f);
                        actions.Add(TweenColor(CheckerAID, curA, ca, k, EaseInOutFast));
                        actions.Add(TweenColor(CheckerBID, curB, cb, k, EaseInOutFast));
                        break;
                    }

                case BurstProfile.DisplacePunch:
                    {
                        float k = segT * RandSpan(rnd, 0.5f, 0.9f);
                        // Displacement always tweens here, to the high end of its range (0.6 to
                        // 1), while fluidity, metallic and dot size each depend on a chance.
                        MustTweenFloat(actions, DisplaceAmpID, curDisp, RandomRangeClamped(rnd, 0.6f, 1f), k, EaseOutPunchy);
                        if (rnd.NextDouble() < 0.7) actions.Add(TweenFloat(FluidityID, curFlu, RandomRangeClamped(rnd, 1.0f, 2f), k, EaseInOutFast));
                        if (rnd.NextDouble() < 0.7) actions.Add(TweenFloat(MetallicID, curMet, RandomRangeClamped(rnd, 0.0f, 0.5f), k, EaseInOutFast));
                        if (rnd.NextDouble() < 0.6) actions.Add(TweenFloat(DotSizeID, curDot, RandomRangeClamped(rnd, 0.15f, 0.45f), k, EaseOutInSmooth));
                        var ca = RandomNiceColor(rnd, 0.35f, 1f);
                        var cb = RandomNiceColor(rnd, 0.35f, 1f);
                        actions.Add(TweenColor(CheckerAID, curA, ca, k, EaseInOutFast));
                        actions.Add(TweenColor(CheckerBID, curB, cb, k, EaseInOutFast));
                        break;
                    }

                case BurstProfile.Balanced:
                // Default catches any profile value not handled above and treats it as Balanced.
                default:
                    {
                        // Animate each parameter with perPropertyChance
                        float k = segT;
                        // Each property rolls its own chance, and a target is drawn only when the
                        // roll passes, so later draws in the burst depend on earlier outcomes.
                        if (rnd.NextDouble() < perPropertyChance)
                            actions.Add(TweenFloat(DotSizeID, curDot, RandomRangeClamped(rnd, 0.05f, 0.40f), k, EaseOutInSmooth));
                        if (rnd.NextDouble() < perPropertyChance)
                            actions.Add(TweenFloat(MetallicID, curMet, RandomRangeClamped(rnd, 0f, 1f), k, EaseInOutFast));
                        if (rnd.NextDouble() < perPropertyChance)
                            actions.Add(TweenFloat(SecondaryWobbleID, curWob, RandomRangeClamped(rnd, 0.1f, 0.9f), k, EaseOvershootTiny));
                        if (rnd.NextDouble() < perPropertyChance)
                            actions.Add(TweenFloat(DisplaceAmpID, curDisp, RandomRangeClamped(rnd, 0f, 1f), k, EaseOutPunchy));
                        if (rnd.NextDouble() < perPropertyChance)
                            actions.Add(TweenFloat(FluidityID, curFlu, RandomRangeClamped(rnd, 0.4f, 1.8f), k, EaseInOutFast));

                        var ca = RandomNiceColor(rnd, 0.2f, 0.95f);
                        var cb = RandomNiceColor(rnd, 0.2f, 0.95f);
                        // Both colors are added in this branch regardless of perPropertyChance, as
                        // in every profile.
                        actions.Add(TweenColor(CheckerAID, curA, ca, k, EaseInOutFast));
                        actions.Add(TweenColor(CheckerBID, curB, cb, k, EaseInOutFast));
                        break;
                    }
            }

            // Run this burst’s tweens in parallel and wait
            if (AnyActive())
                yield return StartCoroutine(WhenAll(actions));

            // Tiny random pause between bursts to keep it lively
            if (pause > 0f) yield return new WaitForSeconds(pause);
        }

        // Clearing the handle on natural completion makes a later StopShow do nothing instead of
        // stopping other coroutines.
        showRoutine = null;
    }

    /// <summary>
    /// Walks cumulative weight bands in enum order; negative weights count as zero and an all-zero
    /// total falls back to FluidSplash. With defaults, a pick of 1.7 fails Balanced (&lt; 1.0),
    /// becomes 0.7 and lands in FluidSplash (&lt; 2.5).
    /// </summary>
    private BurstProfile PickProfile(System.Random r)
    {
        float a = Mathf.Max(0f, wBalanced);
        float b = Mathf.Max(0f, wFluidSplash);
        float c = Mathf.Max(0f, wGrainyDots);
        float d = Mathf.Max(0f, wDisplacePunch);
        float total = a + b + c + d;
        if (total <= 0f) return BurstProfile.FluidSplash;
        float pick = (float)(r.NextDouble() * total);

        if (pick < a) return BurstProfile.Balanced;
        pick -= a;
        if (pick < b) return BurstProfile.FluidSplash;
        pick -= b;
        if (pick < c) return BurstProfile.GrainyDots;
        pick -= c;
        // DisplacePunch takes the last band and also any pick that float rounding leaves at or
        // above the sum of the others.
        return BurstProfile.DisplacePunch;
    }
    #endregion

    #region Tween Helpers
    /// <summary>
    /// Adds the tween with no chance roll, marking the parameters a profile always animates.
    /// </summary>
    private void MustTweenFloat(System.Collections.Generic.List<IEnumerator> actions, int id, float from, float to, float dur, Func<float, float> ease)
    {
        actions.Add(TweenFloat(id, from, to, dur, ease));
    }

    /// <summary>
    /// Only the target is clamped to the property's range; with LerpUnclamped an easing curve that
    /// exceeds 1 moves the value briefly past the target before the final write.
    /// </summary>
    private IEnumerator TweenFloat(int id, float from, float to, float duration, Func<float, float> ease)
    {
        if (!runtimeMaterial) yield break;
        // The floor avoids dividing by zero when a zero duration is passed; such a tween finishes
        // after its first frame.
        duration = Mathf.Max(0.0001f, duration);

        if (id == DotSizeID) to = Mathf.Clamp(to, DotSizeMin, DotSizeMax);
        else if (id == MetallicID) to = Mathf.Clamp(to, MetallicMin, MetallicMax);
        else if (id == SecondaryWobbleID) to = Mathf.Clamp(to, WobbleMin, WobbleMax);
        else if (id == DisplaceAmpID) to = Mathf.Clamp(to, DisplaceMin, DisplaceMax);
        else if (id == FluidityID) to = Mathf.Clamp(to, FluidityMin, FluidityMax);

        float t = 0f;
        // Progress accumulates Time.deltaTime, so tweens follow scaled game time and each step is
        // written once per frame.
        while (t < duration)
        {
            t += Time.deltaTime;
            float nt = Mathf.Clamp01(t / duration);
            float e = ease(nt);
            float val = Mathf.LerpUnclamped(from, to, e);
            runtimeMaterial.SetFloat(id, val);
            yield return null;
        }
        // The final write puts the exact target in place even when the last eased step fell short
        // or overshot.
        runtimeMaterial.SetFloat(id, to);
    }

    /// <summary>
    /// Same frame loop as TweenFloat, but color targets are not clamped.
    /// </summary>
    private IEnumerator TweenColor(int id, Color from, Color to, float duration, Func<float, float> ease)
    {
        if (!runtimeMaterial) yield break;
        duration = Mathf.Max(0.0001f, duration);

        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            float nt = Mathf.Clamp01(t / duration);
            float e = ease(nt);
            var col = Color.LerpUnclamped(from, to, e);
            runtimeMaterial.SetColor(id, col);
            yield return null;
        }
        runtimeMaterial.SetColor(id, to);
    }

    // Run a set of tween coroutines in parallel and wait for all
    private IEnumerator WhenAll(System.Collections.Generic.List<IEnumerator> coroutines)
    {
        if (coroutines == null || coroutines.Count == 0) yield break;

        // The counter is captured by each completion callback, so it reaches the list's count only
        // after every wrapped tween has ended.
        int finished = 0;
        foreach (var co in coroutines)
        {
            // Every tween starts as its own coroutine in the same frame, which is what makes the
            // burst's parameters move together.
            StartCoroutine(Wrap(co, () => finished++));
        }
        while (finished < coroutines.Count) yield return null;
    }

    /// <summary>
    /// Waits for the nested coroutine to finish and then runs the callback, turning a plain tween
    /// into one that reports completion.
    /// </summary>
    private IEnumerator Wrap(IEnumerator co, System.Action onDone)
    {
        yield return StartCoroutine(co);
        onDone?.Invoke();
    }
    #endregion

    #region Easing Library
    // cubic ease-in-out
    private static float EaseInOutFast(float x) => (x < 0.5f) ? (4f * x * x * x) : (1f - Mathf.Pow(-2f * x + 2f, 3f) / 2f);

    // very slight overshoot + settle
    private static float EaseOvershootTiny(float x)
    {
        // small overshoot towards the end
        var o = EaseInOutFast(x);
        // SmoothStep toward 1.05 instead of 1 is the source of the overshoot: at x = 1 this
        // returns 1.05.
        var settle = Mathf.SmoothStep(0f, 1.05f, x);
        // Blending 15% of it gives 0.85 × 1 + 0.15 × 1.05 = 1.0075 at x = 1, a slight push past
        // the target before TweenFloat writes the exact value.
        return Mathf.Lerp(o, settle, 0.15f);
    }

    // punchy out (quick accel at start, settle)
    private static float EaseOutPunchy(float x)
    {
        float a = 1f - (1f - x) * (1f - x); // easeOutQuad
        float b = x * x * (3f - 2f * x);    // smoothstep
        // At x = 0.5 the ease-out part is 0.75 and smoothstep is 0.5, so the blend gives 0.75 +
        // 0.35 × (0.5 − 0.75) = 0.6625, ahead of linear.
        return Mathf.Lerp(a, b, 0.35f);
    }

    /// <summary>
    /// Rises quickly, flattens around the midpoint, then speeds up again: x = 0.25 gives 0.5 × (1 −
    /// 0.125) = 0.4375, and x = 0.5 gives exactly 0.5.
    /// </summary>
    private static float EaseOutInSmooth(float x)
    {
        // out-in smooth for size
        if (x < 0.5f) return 0.5f * (1f - Mathf.Pow(1f - (x * 2f), 3f));
        return 0.5f + 0.5f * Mathf.Pow((x - 0.5f) * 2f, 3f);
    }
    #endregion

    #region Utils
    private float GetFloat(int id, float fallback)
    {
        // Falls back when there is no runtime material or the shader lacks the property, so a
        // burst can start from the defaults.
        if (!runtimeMaterial || !runtimeMaterial.HasProperty(id)) return fallback;
        return runtimeMaterial.GetFloat(id);
    }
    private Color GetColor(int id, Color fallback)
    {
        if (!runtimeMaterial || !runtimeMaterial.HasProperty(id)) return fallback;
        return runtimeMaterial.GetColor(id);
    }

    /// <summary>
    /// NextDouble is in [0, 1), so the result lies in [min, max); the bounds come from the callers.
    /// </summary>
    private static float RandomRangeClamped(System.Random r, float min, float max)
        => Mathf.Lerp(min, max, (float)r.NextDouble());

    private static float RandSpan(System.Random r, float minMul, float maxMul)
        => Mathf.Lerp(minMul, maxMul, (float)r.NextDouble());

    /// <summary>
    /// Hue covers the whole wheel, saturation stays between 0.5 and 1, and brightness is limited to
    /// the caller's range.
    /// </summary>
    private static Color RandomNiceColor(System.Random r, float minV = 0.2f, float maxV = 1f)
    {
        float h = (float)r.NextDouble();
        float s = Mathf.Lerp(0.5f, 1f, (float)r.NextDouble());
        float v = Mathf.Lerp(minV, maxV, (float)r.NextDouble());
        return Color.HSVToRGB(h, s, v, true);
    }
    #endregion

    /// <summary>
    /// PickProfile's bands follow this order: Balanced, FluidSplash, GrainyDots, DisplacePunch.
    /// </summary>
    private enum BurstProfile { Balanced, FluidSplash, GrainyDots, DisplacePunch }
}
