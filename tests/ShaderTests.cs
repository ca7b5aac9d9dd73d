/*
 * Checks the components that drive shaders. SpaceIrruptionsController feeds music amplitude into a
 * nebula material, and FancySurfaceShaderController writes clamped and music-driven values into a
 * renderer's property block. ShaderPhasedShowController animates its own material copy through a
 * seeded show, and MPBClearer empties property blocks. Painted gives a renderer a material from a
 * "Show/" shader and a block holding _Glow, so that clearing is visible. Block reads a renderer's
 * current block back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ShaderTests : SceneTest
{
    static MaterialPropertyBlock Block(Renderer renderer)
    {
        // A fresh block is filled by GetPropertyBlock, so reading leaves the renderer unchanged.
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        return block;
    }

    static MeshRenderer Painted(string name, Transform parent = null, bool active = true)
    {
        var renderer = Spawn<MeshRenderer>(name, r => r.sharedMaterial = new Material(Shader.Find("Show/" + name)), parent);
        var block = new MaterialPropertyBlock();
        block.SetFloat("_Glow", 1f);
        renderer.SetPropertyBlock(block);
        renderer.gameObject.SetActive(active);
        return renderer;
    }

    [Fact]
    public void The_nebula_follows_the_amplitude_and_steepens_between_56_and_58_seconds()
    {
        var source = PlayingMusic(1f);
        var renderer = Painted("Background");
        var nebula = renderer.gameObject.AddComponent<SpaceIrruptionsController>();
        nebula.mat = renderer.sharedMaterial;
        Host.Frame(0.1f);
        Host.Frame(0.1f);
        float amp = MusicController.I.GetCurrentAmp();
        // Outside 56 to 58 s, irruption is 1 + 3 × amp, nebula is -0.2 + 3 × amp, and the scale is
        // 3.
        Assert.Equal(1f + amp * 3, nebula.mat.GetFloat("_IrruptionIntensity"), 5);
        Assert.Equal(-0.2f + amp * 3, nebula.mat.GetFloat("_NebulaIntensity"), 5);
        Assert.Equal(3f, nebula.mat.GetFloat("_IrruptionScale"));

        // Between 56 and 58 s they move on from the previous frame's values and settle on the
        // steeper ones within about a second.
        float irruption = nebula.mat.GetFloat("_IrruptionIntensity"), nebulaIntensity = nebula.mat.GetFloat("_NebulaIntensity");
        // At 57 s the amplitude is the last sample. One 0.1 s frame moves each value a third (0.1
        // / 0.3) of the way from its previous value to 0.5 + 6 × amp and -0.8 + 10 × amp.
        source.time = 57f;
        Host.Frame(0.1f);
        amp = MusicController.Amps[^1];
        Assert.Equal(Mathf.Lerp(irruption, 0.5f + amp * 6, 0.1f / 0.3f), nebula.mat.GetFloat("_IrruptionIntensity"), 5);
        Assert.Equal(Mathf.Lerp(nebulaIntensity, -0.8f + amp * 10, 0.1f / 0.3f), nebula.mat.GetFloat("_NebulaIntensity"), 5);
        // After another 0.8 s the values are within one decimal of the steeper targets.
        Host.Run(0.8f, 0.1f);
        Assert.Equal(0.5f + amp * 6, nebula.mat.GetFloat("_IrruptionIntensity"), 1);
        Assert.Equal(-0.8f + amp * 10, nebula.mat.GetFloat("_NebulaIntensity"), 1);
    }

    [Fact]
    public void Without_a_material_the_nebula_only_logs()
    {
        PlayingMusic(1f);
        var renderer = Spawn<MeshRenderer>("Background");
        renderer.gameObject.AddComponent<SpaceIrruptionsController>();
        Host.Run(0.5f);
        // Without a material the controller logs an error and throws nothing.
        Assert.Contains("Error: SpaceIrruptionsController.mat not assigned", logs);
        Assert.DoesNotContain(logs, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void The_fluid_surface_writes_clamped_values_music_metallic_and_growing_dots_to_its_block()
    {
        PlayingMusic(1f);
        // SetField sets growDurationSeconds to 2 inside the spawn callback. Afterwards the block
        // already holds a smoothness of 0.95 and a white colour.
        var renderer = Spawn<MeshRenderer>("Surface", r => SetField(r.gameObject.AddComponent<FancySurfaceShaderController>(), "growDurationSeconds", 2f));
        var surface = renderer.GetComponent<FancySurfaceShaderController>();
        Assert.Equal(0.95f, Block(renderer).GetFloat("_Smoothness"));
        Assert.Equal(Color.white, Block(renderer).GetColor("_Color"));

        surface.Smoothness = 2f;
        surface.DotDensity = 500f;
        surface.CheckerEnabled = true;
        // Setters write straight to the block and clamp: smoothness 2 becomes 1 and dot density
        // 500 becomes 200. The checker flag is stored as 1.
        Assert.Equal(1f, Block(renderer).GetFloat("_Smoothness"));
        Assert.Equal(200f, Block(renderer).GetFloat("_DotDensity"));
        Assert.Equal(1f, Block(renderer).GetFloat("_CheckerToggle"));

        Host.Run(1f, 0.1f);
        // Metallic follows the current frequency clamped to 0 to 1. The dot size is 0.275 at 1 s,
        // halfway from 0.05 to 0.5, and reaches 0.5 at 2 s.
        Assert.Equal(Mathf.Clamp01(MusicController.I.GetCurrentFreq()), Block(renderer).GetFloat("_Metallic"));
        Assert.Equal(0.275f, Block(renderer).GetFloat("_DotSize"), 3);
        Host.Run(1.5f, 0.1f);
        Assert.Equal(0.5f, Block(renderer).GetFloat("_DotSize"));

        surface.DotSize = 0.1f;
        // Growth restarted from 0.1 over 1 s stands at 0.3, halfway to 0.5, after 0.5 s.
        // MaxOutDots then jumps to 0.5 at once.
        surface.RestartDotGrowth(1f);
        Host.Run(0.5f, 0.1f);
        Assert.Equal(0.3f, Block(renderer).GetFloat("_DotSize"), 3);
        surface.MaxOutDots();
        Assert.Equal(0.5f, Block(renderer).GetFloat("_DotSize"));

        // OnValidate, sent as a message, clamps a noise scale of 9 down to 5.
        SetField(surface, "_noiseScale", 9f);
        renderer.gameObject.SendMessage("OnValidate");
        Assert.Equal(5f, surface.NoiseScale);
    }

    [Fact]
    public void Locked_editor_values_keep_the_surface_from_writing()
    {
        PlayingMusic(1f);
        // With lockEditorValues set, neither the Metallic setter nor playing music writes any
        // block.
        var renderer = Spawn<MeshRenderer>("Surface", r => SetField(r.gameObject.AddComponent<FancySurfaceShaderController>(), "lockEditorValues", true));
        var surface = renderer.GetComponent<FancySurfaceShaderController>();
        surface.Metallic = 0.5f;
        Host.Run(1f);
        Assert.False(renderer.HasPropertyBlock());
    }

    static readonly string[] ShowFloats = { "_DotSize", "_Metallic", "_SecondaryWobble", "_DisplaceAmp", "_Fluidity" };

    /// <summary>
    /// The order is _DotSize, _Metallic, _SecondaryWobble, _DisplaceAmp, _Fluidity, then checker
    /// A's red and checker B's green, so index 4 is fluidity.
    /// </summary>
    static float[] Values(Material m) =>
        ShowFloats.Select(m.GetFloat).Concat(new[] { m.GetColor("_CheckerColorA").r, m.GetColor("_CheckerColorB").g }).ToArray();

    static ShaderPhasedShowController Stage(Material source, System.Action<ShaderPhasedShowController> setup = null) =>
        Spawn<MeshRenderer>("Stage", r =>
        {
            r.sharedMaterial = source;
            // setup runs right after AddComponent inside the spawn callback, so private fields set
            // through SetField land there.
            var show = r.gameObject.AddComponent<ShaderPhasedShowController>();
            setup?.Invoke(show);
        }).GetComponent<ShaderPhasedShowController>();

    [Fact]
    public void A_seeded_phased_show_changes_its_own_material_within_the_ranges_and_ends()
    {
        var source = new Material(Shader.Find("Show/Fancy"));
        var show = Stage(source, s => { SetField(s, "seed", 7); SetField(s, "bursts", 4); SetField(s, "totalDuration", 4f); });
        var material = show.GetComponent<Renderer>().sharedMaterial;
        // The show works on its own material, not the source. The source lacks _DotSize, while the
        // copy starts at the listed defaults.
        Assert.NotSame(source, material);
        Assert.False(source.HasProperty("_DotSize"));
        Assert.Equal(new[] { 0.05f, 1f, 0.35f, 0.2f, 0.6f, 0.1f, 0.8f }, Values(material));

        show.PlayPhasedShow();
        var seen = new HashSet<float>();
        // 300 frames of 1/30 s cover 10 s, well past the 4 s show. Each frame every value must
        // stay in its range, and fluidity must take more than 20 distinct values.
        for (int i = 0; i < 300; i++)
        {
            Host.Frame(1f / 30f);
            float[] v = Values(material);
            seen.Add(v[4]);
            Assert.InRange(v[0], 0.001f, 0.5f);
            Assert.InRange(v[1], 0f, 1f);
            Assert.InRange(v[2], 0f, 1.01f);
            Assert.InRange(v[3], 0f, 1f);
            Assert.InRange(v[4], 0f, 2f);
        }
        Assert.True(seen.Count > 20);
        float[] end = Values(material);
        // Two more seconds change nothing once the show has ended.
        Host.Run(2f);
        Assert.Equal(end, Values(material));
    }

    [Fact]
    public void Stopping_the_show_stops_its_tweens_at_once_and_a_wrong_material_slot_is_never_ready()
    {
        var show = Stage(new Material(Shader.Find("Show/Fancy")), s => SetField(s, "seed", 7));
        var material = show.GetComponent<Renderer>().sharedMaterial;
        show.PlayPhasedShow();
        Host.Run(1f);
        // StopShow halts the tweens at once, so four more seconds leave the values as they were.
        show.StopShow();
        float[] stopped = Values(material);
        Host.Run(4f);
        Assert.Equal(stopped, Values(material));

        // SetMetallic clamps 3 to 1, and ResetToDefaults brings the dot size back to 0.05.
        show.SetMetallic(3f);
        Assert.Equal(1f, material.GetFloat("_Metallic"));
        show.ResetToDefaults();
        Assert.Equal(0.05f, material.GetFloat("_DotSize"));

        // materialIndex 2 points past the renderer's single material. The show is never ready, and
        // its calls leave the material without _Metallic.
        var broken = Stage(new Material(Shader.Find("Show/Fancy")), s => SetField(s, "materialIndex", 2));
        Assert.False(broken.IsReady);
        broken.PlayPhasedShow();
        broken.SetMetallic(0.5f);
        Assert.False(broken.GetComponent<Renderer>().sharedMaterial.HasProperty("_Metallic"));
    }

    [Fact]
    public void The_clearer_empties_the_blocks_of_its_object_and_children_inactive_ones_too()
    {
        var root = Painted("Root");
        var child = Painted("Child", root.transform);
        var hidden = Painted("Hidden", child.transform, false);
        // Adding the clearer empties the blocks of the root, its child and the inactive
        // grandchild.
        var clearer = root.gameObject.AddComponent<MPBClearer>();
        Assert.False(root.HasPropertyBlock() || child.HasPropertyBlock() || hidden.HasPropertyBlock());

        child.SetPropertyBlock(Block(Painted("Source")));
        // With everyFrame set, the next frame clears a block set on the child in the meantime.
        clearer.everyFrame = true;
        Host.Frame(0.1f);
        Assert.False(child.HasPropertyBlock());

        var lone = Painted("Lone");
        var loneChild = Painted("Lone child", lone.transform);
        lone.gameObject.SetActive(false);
        // The clearer is added while its object is inactive, with includeChildren off. On
        // activation it clears only lone, and ClearNow clears lone again at once.
        lone.gameObject.AddComponent<MPBClearer>().includeChildren = false;
        lone.gameObject.SetActive(true);
        Assert.False(lone.HasPropertyBlock());
        Assert.True(loneChild.HasPropertyBlock());
        lone.SetPropertyBlock(Block(loneChild));
        lone.GetComponent<MPBClearer>().ClearNow();
        Assert.False(lone.HasPropertyBlock());
    }
}
