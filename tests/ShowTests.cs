/*
 * Drives a ShowSetup with an AudioTimelineConductor through one song. At chosen playback times it
 * checks which cameras and scene parts are active, the lens distortion values, the atom noise
 * scale, the animator states and the explosion objects. Checkpoints must rise in song time because
 * PlayUntil only moves forward.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

public class ShowTests : SceneTest
{
    /// <summary>
    /// Steps frames of 0.1 until the audio clock reaches songSeconds. If frames never advanced
    /// source.time, the loop would not end. A target time that has already passed returns at once.
    /// </summary>
    static void PlayUntil(AudioSource source, float songSeconds)
    {
        while (source.time < songSeconds) Host.Frame(0.1f);
    }

    static GameObject Node(string name, bool active = true, GameObject parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        go.SetActive(active);
        return go;
    }

    [Fact]
    public void The_timeline_switches_cameras_parts_and_effects_at_the_song_times()
    {
        var source = PlayingMusic();
        source.Stop();
        var conductor = source.gameObject.AddComponent<AudioTimelineConductor>();
        var profile = ScriptableObject.CreateInstance<VolumeProfile>();
        var distortion = profile.Add<LensDistortion>();
        // Built before the initializer so that endcam1 and endcam2 can be parented under it, and
        // so it can be checked through this local after the show runs.
        GameObject part3 = Node("part3", false);
        var show = Spawn<ShowSetup>("Show", s =>
        {
            s.conductor = conductor;
            s.volume = Spawn<Volume>("Global Volume", v => v.profile = profile);
            s.firstcam = Node("firstcam"); s.secondcam = Node("secondcam", false); s.thirdcam = Node("thirdcam", false);
            s.part1 = Node("part1"); s.part2 = Node("part2", false); s.part3 = part3;
            s.endcam1 = Node("endcam1", true, part3); s.endcam2 = Node("endcam2", false, part3);
            s.mAtom = Spawn<Animator>("MAtom").gameObject; s.fAtom = Spawn<Animator>("FAtom").gameObject;
            s.mM = new Material(Shader.Find("Atom")); s.fM = new Material(Shader.Find("Atom"));
            s.explotion = Spawn<SceneImplodeExplode>("Implode");
            s.exp = Node("ExplosionFX", false);
        });

        PlayUntil(source, 20f);
        Assert.True(show.firstcam.activeSelf && !show.secondcam.activeSelf);
        // At 20 s the scale is expected to track time over 40, about 0.5, while intensity and
        // noise stay zero.
        Assert.Equal(source.time / 40f, distortion.scale.value, 4);
        Assert.Equal(0f, distortion.intensity.value);
        Assert.Equal(0f, show.mM.GetFloat("_NoiseScale"));
        PlayUntil(source, 21.05f);
        Assert.True(show.secondcam.activeSelf && !show.firstcam.activeSelf);
        PlayUntil(source, 30.05f);
        Assert.True(show.mAtom.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("MatomCloser"));
        Assert.True(show.fAtom.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("FatomCloser"));
        Assert.Contains("Log: M Close", logs);
        PlayUntil(source, 40.05f);
        Assert.True(show.thirdcam.activeSelf && !show.secondcam.activeSelf);
        // Just past 40 s, time over 40 would slightly exceed 1, so the test expects the scale held
        // at exactly 1.
        Assert.Equal(1f, distortion.scale.value);
        PlayUntil(source, 55f);
        // Noise is expected to ramp from 30 s: at 55 s, (55 − 30) / 50 × 5 gives 2.5.
        Assert.Equal((source.time - 30) / 50 * 5, show.fM.GetFloat("_NoiseScale"), 4);
        PlayUntil(source, 56.05f);
        Assert.True(show.exp.activeSelf);
        // By 56.05 s the effect object is expected to be on while triggerNow is back to false.
        Assert.False(show.explotion.triggerNow);
        PlayUntil(source, 58.05f);
        Assert.True(show.part2.activeSelf && !show.part1.activeSelf && !show.exp.activeSelf);
        PlayUntil(source, 134.05f);
        Assert.True(part3.activeSelf && !show.part2.activeSelf);
        PlayUntil(source, 144.05f);
        Assert.True(show.endcam2.activeSelf && !show.endcam1.activeSelf);
        Assert.Equal(new Vector2(0.5f, 0.5f), distortion.center.value);
        Assert.Equal(5f, show.mM.GetFloat("_NoiseScale"));
        Assert.DoesNotContain(logs, l => l.StartsWith("Exception"));
    }
}
