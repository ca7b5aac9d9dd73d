/*
 * Checks MusicController's lookups against the song time. The current frequency and amplitude come
 * from the sample at the playback position and clamp to the last sample past the end. An index
 * outside the arrays gives 0.
 */
using UnityEngine;
using Xunit;

public class MusicTests : SceneTest
{
    [Fact]
    public void The_current_values_follow_the_song_time()
    {
        var source = PlayingMusic();
        Host.Frame(1f / 30f);
        var music = MusicController.I;

        // At 2.37 s both lookups must return entry 118, and GetTime reads the same source time.
        source.time = 2.37f;
        Assert.Equal(MusicController.Freqs[118], music.GetCurrentFreq());
        Assert.Equal(MusicController.Amps[118], music.GetCurrentAmp());
        Assert.Equal(2.37f, MusicController.GetTime(), 3);

        source.time = 100f;
        Assert.Equal(MusicController.Freqs[^1], music.GetCurrentFreq());
        Assert.Equal(MusicController.Amps[^1], music.GetCurrentAmp());

        Assert.Equal(0f, MusicController.GetFreq(-1));
        Assert.Equal(0f, MusicController.GetAmp(MusicController.Amps.Length));
    }
}
