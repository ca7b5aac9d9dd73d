/*
 * Drives AudioTimelineConductor against a 20-second stereo clip. It checks that timed events and
 * tweens follow the source's playback time, through forward skips, seeks back and loops. Each test
 * adds callbacks, runs simulated time with Host and sets source.time directly to jump within the
 * song.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ConductorTests : SceneTest
{
    readonly AudioSource source;
    readonly AudioTimelineConductor conductor;

    public ConductorTests()
    {
        // 44100 × 20 samples at 44100 Hz make a 20-second clip, long enough for the 19.5 s tween
        // below.
        source = Spawn<AudioSource>("Music", s => s.clip = AudioClip.Create("song", 44100 * 20, 2, 44100, false));
        conductor = source.gameObject.AddComponent<AudioTimelineConductor>();
        conductor.useScheduledStart = false;
    }

    [Fact]
    public void Events_fire_once_at_their_song_time_and_again_after_a_seek_back()
    {
        var fired = new List<float>();
        conductor.AddEvent(1.0, () => fired.Add(source.time));
        // Storing this event's time negated keeps it apart from the 1.0 s event in the same list.
        // It fires first.
        conductor.AddEvent(0.5, () => fired.Add(-source.time));
        int repeats = 0;
        // once: false gives a repeating event, yet within 2 s it still fires only one time.
        conductor.AddEvent(1.5, () => repeats++, once: false);

        Host.Run(2f);
        Assert.Equal(2, fired.Count);
        Assert.Equal(1, repeats);
        Assert.InRange(-fired[0], 0.48f, 0.54f);
        Assert.InRange(fired[1], 0.98f, 1.04f);

        // Seeking back to 0.2 s and playing 1 s crosses 0.5 and 1.0 again, so both one-time events
        // fire anew, making 4.
        source.time = 0.2f;
        Host.Run(1f);
        Assert.Equal(4, fired.Count);

        // A loop back past an event's time fires it at once.
        source.time = 0.7f;
        Host.Frame(1f / 30f);
        Assert.Equal(5, fired.Count);

        // ClearAll drops every event, so replaying 2 s from 0 adds nothing.
        conductor.ClearAll();
        source.time = 0f;
        Host.Run(2f);
        Assert.Equal(5, fired.Count);
    }

    [Fact]
    public void A_tween_runs_through_its_curve_over_its_window_and_a_skipped_one_finishes_at_once()
    {
        var values = new List<float>();
        float skipped = -1f;
        // A curveless tween over 0.5 to 1.51 s. Its values start near 0, never repeat, end exactly
        // at 1 and number 30 to 32.
        conductor.AddTween(0.5, 1.01, null, values.Add);
        conductor.AddTween(3, 1, AnimationCurve.EaseInOut(0, 0, 1, 1), v => skipped = v);

        Host.Run(2f);
        Assert.InRange(values[0], 0f, 0.05f);
        Assert.Equal(values.Count, new SortedSet<float>(values).Count);
        Assert.Equal(1f, values[^1]);
        Assert.InRange(values.Count, 30, 32);

        // Jumping to 5 s skips the 3 to 4 s window entirely, yet the tween still delivers its
        // final 1.
        source.time = 5f;
        Host.Frame(1f / 30f);
        Assert.Equal(1f, skipped);

        // ResetFlags lets the tweens run again.
        conductor.ResetFlags();
        skipped = -1f;
        Host.Frame(1f / 30f);
        Assert.Equal(1f, skipped);

        // A loop from inside a tween's window ends it; the tweens the loop did not cross keep their values.
        float late = -1f;
        // A window of 19.5 to 19.9 s. At 19.7 s the value is partway through, and the loop back to
        // 0.1 s forces it to 1.
        conductor.AddTween(19.5, 0.4, null, v => late = v);
        source.time = 19.7f;
        Host.Frame(1f / 30f);
        Assert.InRange(late, 0.4f, 0.7f);
        source.time = 0.1f;
        Host.Frame(1f / 30f);
        Assert.Equal(1f, late);
        Assert.Equal(1f, values[^1]);
        Assert.Equal(1f, skipped);
    }
}
