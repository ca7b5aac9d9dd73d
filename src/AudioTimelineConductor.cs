using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives events and tweens from the audio playback position rather than frame time, so they stay
/// in sync with the music.
/// </summary>
public class AudioTimelineConductor : MonoBehaviour
{
    [Header("Audio")]
    public AudioSource audioSource;
    public bool playOnStart = true;
    [Tooltip("Use PlayScheduled for tight sync.")]
    public bool useScheduledStart = true;
    [Tooltip("Seconds from now when scheduled play starts.")]
    public double scheduledLeadTime = 0.1;   // small lead for stability

    [Header("Timing")]
    [Tooltip("Max lateness (s) an event can still be considered 'on time' within one frame step.")]
    public double eventEpsilon = 0.02;
    private double _prevTime = 0.0;

    // Internal schedule
    private struct TimedEvent
    {
        public double time;        // absolute song time
        public Action action;      // what to do
        public bool once;
        public bool fired;
    }

    private struct TimedTween
    {
        public double start;
        public double duration;
        public AnimationCurve curve;
        public Action<float> onValue; // set property [0..1]
        public bool started;
        public bool completed;
    }

    private readonly List<TimedEvent> _events = new List<TimedEvent>();
    private readonly List<TimedTween> _tweens = new List<TimedTween>();

    // -------------------- Public API --------------------

    /// Add a one-time callback at an absolute song time (seconds).
    public void AddEvent(double atSeconds, Action action, bool once = true)
    {
        _events.Add(new TimedEvent { time = atSeconds, action = action, once = once });
        // Keeps the lists ordered by time; the update loops scan every entry, so the order only
        // affects the firing order within a frame.
        _events.Sort((a, b) => a.time.CompareTo(b.time));
    }

    /// Add a tween with a curve over [start, start+duration]. onValue receives 0..1 over time.
    public void AddTween(double startSeconds, double durationSeconds, AnimationCurve curve, Action<float> onValue)
    {
        _tweens.Add(new TimedTween
        {
            start = startSeconds,
            duration = Math.Max(0.0001, durationSeconds),
            curve = curve ?? LinearCurve,
            onValue = onValue
        });
        _tweens.Sort((a, b) => a.start.CompareTo(b.start));
    }

    /// Clear everything (e.g., on new run).
    public void ClearAll()
    {
        _events.Clear();
        _tweens.Clear();
    }

    /// Reset fired flags if you need to re-run a song take.
    public void ResetFlags()
    {
        for (int i = 0; i < _events.Count; i++)
        {
            var e = _events[i];
            e.fired = false; _events[i] = e;
        }
        for (int i = 0; i < _tweens.Count; i++)
        {
            var t = _tweens[i];
            t.started = false; t.completed = false; _tweens[i] = t;
        }
    }

    /// Utility: quick linear curve accessor
    static public AnimationCurve LinearCurve => AnimationCurve.Linear(0, 0, 1, 1);

    // -------------------- Unity lifecycle --------------------

    void Awake()
    {
        if (!audioSource) audioSource = GetComponent<AudioSource>();
    }

    void Start()
    {
        if (audioSource && playOnStart && audioSource.clip)
        {
            if (useScheduledStart)
            {
                double now = AudioSettings.dspTime;
                // Enforces a lead of at least 10 ms even when scheduledLeadTime is zero or
                // negative.
                double tStart = now + Math.Max(0.01, scheduledLeadTime);
                // Align audio to DSP timeline
                audioSource.PlayScheduled(tStart);
            }
            else
            {
                audioSource.Play();
            }
        }
        _prevTime = GetSongTime();
    }

    void Update()
    {
        if (!audioSource || !audioSource.clip) return;

        double songTime = GetSongTime();
        // The 1 ms tolerance keeps tiny jitter in the sample position from being treated as a
        // loop.
        bool wrapped = (songTime + 1e-3) < _prevTime;  // looping or manual seek

        // A forward jump over 0.5 s is treated as a seek, so once-only events fire again.
        if (wrapped || Mathf.Abs((float)(songTime - _prevTime)) > 0.5f)
        {
            // Hard jump detected: reset flags so events can fire again
            ResetFlags();
        }

        // --- Fire discrete events whose time was reached this frame ---
        for (int i = 0; i < _events.Count; i++)
        {
            var e = _events[i];

            // The windows of two frames overlap by twice eventEpsilon, so a repeating event that
            // fired last frame and is still inside this frame's window waits for the next pass.
            if (e.fired && (e.once || e.time > _prevTime - eventEpsilon)) continue;

            bool forward = (e.time > _prevTime - eventEpsilon) && (e.time <= songTime + eventEpsilon);
            // After a loop, catches events between the old position and the clip end as well as
            // events from the start up to the new position.
            bool backAfterWrap = wrapped && (e.time <= songTime + eventEpsilon || e.time > (_prevTime - eventEpsilon));

            if (forward || backAfterWrap)
            {
                try { e.action?.Invoke(); } catch (Exception ex) { Debug.LogException(ex); }
                e.fired = true;
                _events[i] = e;
            }
        }

        // --- Advance tweens based on absolute time (independent of frame rate) ---
        for (int i = 0; i < _tweens.Count; i++)
        {
            var tw = _tweens[i];
            if (tw.completed) continue;

            if (wrapped)
            {
                // On a wrap, allow tween to restart
                tw.started = false; tw.completed = false;
            }

            double tEnd = tw.start + tw.duration;

            // After a wrap, a tween that was running when the playhead left gets its final value;
            // tweens the playhead did not cross keep theirs.
            bool runningAtWrap = wrapped && _prevTime >= tw.start && _prevTime <= tEnd;
            if (songTime >= tw.start && songTime <= tEnd || runningAtWrap)
            {
                // Start/continue tween
                tw.started = true;
                float u = Mathf.Clamp01((float)((songTime - tw.start) / tw.duration));
                float v = tw.curve.Evaluate(runningAtWrap ? 1f : u);
                try { tw.onValue?.Invoke(v); } catch (Exception ex) { Debug.LogException(ex); }

                if (u >= 1f) tw.completed = true;
                _tweens[i] = tw;
            }
            else if (songTime > tEnd)
            {
                // Tween window was skipped or ended between frames: finish it instantly
                try { tw.onValue?.Invoke(tw.curve.Evaluate(1)); } catch (Exception ex) { Debug.LogException(ex); }
                tw.started = true; tw.completed = true; _tweens[i] = tw;
            }
        }

        _prevTime = songTime;
    }

    // -------------------- Helpers --------------------

    double GetSongTime()
    {
        if (!audioSource || !audioSource.clip) return 0.0;
        // timeSamples is converted to seconds with the clip's sample rate; this stays exact where
        // time in float seconds would drift.
        return (double)audioSource.timeSamples / audioSource.clip.frequency;
    }
}
