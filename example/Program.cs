/*
 * Builds the whole show scene in code, wires its components to one another, lets Host.Run step
 * them and then prints the state they ended in. Make keeps every top-level object inactive and
 * records in roots the state it should have, so nothing wakes while references are still unset.
 * Main activates all roots in one pass only after every field is assigned, then starts the stage's
 * phased show and hands control to Host.Run. VirtualCamera, Atom, Template and Surface layer
 * components on top of Make, and Quad gives each mesh a fresh unit quad. After the run, Main reads
 * back camera and part flags, lens distortion, a material value, electron clones and mesh vertex
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Unity.Cinemachine;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Splines;

/// <summary>
/// The host's part: builds the show's scene in code, as the editor's scene would, then plays it
/// frame by frame at 30 frames a second for the song's length (or the seconds given) and reports
/// what the show left.
/// </summary>
public static class Program
{
    /// <summary>
    /// Sets both the clip's length and the default run length. A longer run given on the command
    /// line keeps stepping after the clip's samples are used up.
    /// </summary>
    const float SongSeconds = 150f;
    /// <summary>
    /// At 44100 samples a second, the 150-second clip holds 150 × 44100 = 6,615,000 samples per
    /// channel.
    /// </summary>
    const int SampleRate = 44100;

    // Objects at the scene's top, with whether each is active once the scene has loaded.
    static readonly List<(GameObject go, bool active)> roots = new List<(GameObject, bool)>();

    public static int Main(string[] args)
    {
        // InvariantCulture makes "12.5" parse the same under any locale; text that is not a number
        // makes float.Parse throw before any object is built.
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : SongSeconds;

        // Music
        GameObject music = Make("Music");
        AudioSource source = music.AddComponent<AudioSource>();
        // The length comes from SongSeconds, not from seconds, so the clip stays 150 s long
        // whatever run length was asked for.
        source.clip = AudioClip.Create("Song", (int)(SongSeconds * SampleRate), 2, SampleRate, false);
        music.AddComponent<MusicController>();
        AudioTimelineConductor conductor = music.AddComponent<AudioTimelineConductor>();
        conductor.audioSource = source;

        GameObject mainCamera = Make("Main Camera");
        // The tag is what Camera.main looks for, so this is the camera that Camera.main returns.
        mainCamera.tag = "MainCamera";
        mainCamera.transform.position = new Vector3(0, 2, -12);
        mainCamera.AddComponent<Camera>();

        Volume volume = Make("Global Volume").AddComponent<Volume>();
        // The profile is created in code, and LensDistortion is added to it so that the report's
        // OfType<LensDistortion>().First() finds one; without it First would throw.
        volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
        volume.profile.Add<LensDistortion>();

        // The intro's virtual camera orbits MAtom; the Main Camera is left to the implode/explode.
        GameObject firstcam = VirtualCamera("CM Intro", null, true);
        // Its target stays unset until MAtom exists further down.
        CameraOrbit orbit = firstcam.AddComponent<CameraOrbit>();
        // Only the intro camera starts active; the beat and tunnel cameras start off.
        GameObject secondcam = VirtualCamera("CM Beat", null, false);
        secondcam.AddComponent<CameraRoll>();
        GameObject thirdcam = VirtualCamera("CM Tunnel", null, false);

        GameObject part1 = Make("Part 1");
        // Parts 2 and 3 start inactive. The report prints activeSelf, which shows each object's
        // own flag, so endcam1 reads true even while part3 is off.
        GameObject part2 = Make("Part 2", null, false);
        GameObject part3 = Make("Part 3", null, false);
        GameObject endcam1 = VirtualCamera("CM End 1", part3.transform, true);
        GameObject endcam2 = VirtualCamera("CM End 2", part3.transform, false);

        // Part 1: the two atoms, the surfaces and the moving pieces
        Material mM = new Material(Shader.Find("Show/Atom")) { name = "MAtom" };
        // Two instances of one shader, so a value written to one material is not seen on the
        // other; the report reads only mM's _NoiseScale.
        Material fM = new Material(Shader.Find("Show/Atom")) { name = "FAtom" };
        AtomSimulator mAtom = Atom("MAtom", new Vector3(-3, 0, 0), mM, part1.transform, null);
        // FAtom is built second because it takes MAtom as its entangled atom; MAtom gets null, so
        // the link is set one way only.
        AtomSimulator fAtom = Atom("FAtom", new Vector3(3, 0, 0), fM, part1.transform, mAtom);
        // Set only here, because MAtom did not exist when the orbit was added.
        orbit.target = mAtom.transform;

        GameObject background = Make("Background", part1.transform);
        MeshRenderer backgroundRenderer = Surface(background, "Show/SpaceIrruptions");
        // In this stub renderer.material returns the shared material itself, so the controller and
        // the renderer hold one and the same instance.
        background.AddComponent<SpaceIrruptionsController>().mat = backgroundRenderer.material;

        GameObject surface = Make("Surface", part1.transform);
        Surface(surface, "Show/FancySurface");
        surface.AddComponent<FancySurfaceShaderController>();

        GameObject stage = Make("Stage", part1.transform);
        Surface(stage, "Show/FancySurface");
        ShaderPhasedShowController phasedShow = stage.AddComponent<ShaderPhasedShowController>();

        GameObject pair = Make("Pair", part1.transform);
        SpiralConvergence spiral = pair.AddComponent<SpiralConvergence>();
        spiral.objectA = Make("Pair A", pair.transform).transform;
        spiral.objectB = Make("Pair B", pair.transform).transform;
        spiral.objectA.localScale = spiral.objectB.localScale = Vector3.one * 0.2f;

        GameObject debris = Make("Debris", part1.transform);
        // One material shared by both pieces.
        Material debrisMaterial = new Material(Shader.Find("Standard")) { name = "Debris" };
        for (int i = 0; i < 2; i++)
        {
            GameObject piece = Make("Debris " + i, debris.transform);
            // i = 0 gives x 0 and i = 1 gives x 2, so the two unit quads sit side by side without
            // overlapping.
            piece.transform.localPosition = new Vector3(i * 2, 0, 0);
            // Quad builds a new mesh on every call, so each piece owns its mesh.
            piece.AddComponent<MeshFilter>().sharedMesh = Quad();
            piece.AddComponent<MeshRenderer>().sharedMaterial = debrisMaterial;
        }
        // Added after both children exist. The report prints 0 when Debris has no MeshFilter of
        // its own.
        debris.AddComponent<CombineChildren>();

        // Part 2: the tunnel
        GameObject tunnelRig = Make("Tunnel", part2.transform);
        SplineContainer container = tunnelRig.AddComponent<SplineContainer>();
        // Four knots 20 units apart along z, with small sideways and vertical offsets between
        // them.
        container.Spline = new Spline(new[] { new float3(0, 0, 0), new float3(0, 2, 20), new float3(5, 0, 40), new float3(0, -2, 60) });
        SplineTube tube = tunnelRig.AddComponent<SplineTube>();
        tube.spline = container;
        tube.radius = 3f;
        // No MeshRenderer is added here by hand, so this line relies on one being present once
        // SplineTube has been added.
        tunnelRig.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Show/Tunnel"));
        tunnelRig.AddComponent<MPBClearer>();

        // Part 3: the closing text
        Make("Cosmic Text", part3.transform).AddComponent<CosmicText>();

        SceneImplodeExplode explotion = Make("Implode Explode").AddComponent<SceneImplodeExplode>();
        // Starts inactive and is handed to the show setup below.
        GameObject exp = Make("ExplosionFX", null, false);
        exp.AddComponent<ParticleSystem>();

        ShowSetup show = Make("Show Setup").AddComponent<ShowSetup>();
        // Every reference must be in place before the roots are activated further down.
        show.conductor = conductor;
        show.volume = volume;
        show.tunnelRig = tunnelRig;
        show.firstcam = firstcam;
        show.secondcam = secondcam;
        show.thirdcam = thirdcam;
        show.part1 = part1;
        show.part2 = part2;
        show.part3 = part3;
        show.endcam1 = endcam1;
        show.endcam2 = endcam2;
        show.mAtom = mAtom.gameObject;
        show.fAtom = fAtom.gameObject;
        show.mM = mM;
        show.fM = fM;
        show.explotion = explotion;
        show.exp = exp;

        // The flash is a scene event on the conductor's timeline.
        BlindingExplosion flash = Make("Flash").AddComponent<BlindingExplosion>();
        // Registered before the scene wakes, so the event is already on the conductor's timeline
        // when the run begins.
        conductor.AddEvent(56, flash.Explode);

        // The scene has loaded: its objects wake up, and the stage's show starts as the editor's
        // context menu would start it.
        foreach (var (go, active) in roots) go.SetActive(active);
        // Called only after the roots have been activated, so the stage's objects are live when
        // the show starts.
        phasedShow.PlayPhasedShow();

        // Everything printed below is read after this returns.
        Host.Run(seconds);

        LensDistortion distortion = volume.profile.components.OfType<LensDistortion>().First();
        Console.WriteLine("--- What the show left ---");
        Console.WriteLine($"cameras: firstcam {firstcam.activeSelf}, secondcam {secondcam.activeSelf}, thirdcam {thirdcam.activeSelf}");
        Console.WriteLine($"parts: part1 {part1.activeSelf}, part2 {part2.activeSelf}, part3 {part3.activeSelf}");
        Console.WriteLine($"end cameras: endcam1 {endcam1.activeSelf}, endcam2 {endcam2.activeSelf}");
        Console.WriteLine($"lens distortion: intensity {distortion.intensity.value:F2}, center {distortion.center.value}, scale {distortion.scale.value:F2}");
        Console.WriteLine($"mM _NoiseScale: {mM.GetFloat("_NoiseScale"):F2}");
        // Counts the clones made during the run; the inactive templates themselves are not
        // counted.
        Console.WriteLine($"electrons: MAtom {Electrons(mAtom)}, FAtom {Electrons(fAtom)}");
        // Prints 0 when the tube has no mesh.
        Console.WriteLine($"tunnel vertices: {tunnelRig.GetComponent<MeshFilter>().sharedMesh?.vertexCount ?? 0}");
        Console.WriteLine($"combined mesh vertices: {debris.GetComponent<MeshFilter>()?.sharedMesh.vertexCount ?? 0}");
        return 0;
    }

    /// A new object: at the top it waits inactive until the scene has loaded; under a parent it
    /// takes its own active state at once.
    static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // A top-level object is recorded with the state it should have, and Main applies that
        // state later.
        if (parent == null)
        {
            go.SetActive(false);
            roots.Add((go, active));
        }
        else
        {
            // worldPositionStays false keeps the child's local position, rotation and scale at
            // their defaults under the parent.
            go.transform.SetParent(parent, false);
            go.SetActive(active);
        }
        return go;
    }

    /// <summary>
    /// Make plus a CinemachineCamera; a null parent places the camera among the roots, so it waits
    /// until the scene loads.
    /// </summary>
    static GameObject VirtualCamera(string name, Transform parent, bool active)
    {
        GameObject cam = Make(name, parent, active);
        cam.AddComponent<CinemachineCamera>();
        return cam;
    }

    /// <summary>
    /// Creates an atom with 8 protons and 8 neutrons and three inactive templates under it. The
    /// position is written as a world position; for atoms under Part 1, which stays at the origin,
    /// the world position equals the local one.
    /// </summary>
    static AtomSimulator Atom(string name, Vector3 position, Material material, Transform parent, AtomSimulator entangled)
    {
        GameObject atom = Make(name, parent);
        atom.transform.position = position;
        atom.AddComponent<Animator>();
        AtomSimulator simulator = atom.AddComponent<AtomSimulator>();
        simulator.protonCount = 8;
        simulator.neutronCount = 8;
        // The templates are inactive children named "Electron", "Proton" and "Neutron", so
        // Electrons, which looks for "Electron(Clone)", skips them.
        simulator.electronPrefab = Template("Electron", atom.transform, material);
        simulator.protonPrefab = Template("Proton", atom.transform, material);
        simulator.neutronPrefab = Template("Neutron", atom.transform, material);
        simulator.entangledAtom = entangled;
        return simulator;
    }

    /// <summary>
    /// An inactive child holding a quad and the given material, used as an atom's prefab.
    /// </summary>
    static GameObject Template(string name, Transform parent, Material material)
    {
        GameObject template = Make(name, parent, false);
        template.AddComponent<MeshFilter>().sharedMesh = Quad();
        template.AddComponent<MeshRenderer>().sharedMaterial = material;
        return template;
    }

    /// <summary>
    /// Each call makes a new material named after its object, so Surface and Stage get separate
    /// FancySurface materials.
    /// </summary>
    static MeshRenderer Surface(GameObject go, string shader)
    {
        go.AddComponent<MeshFilter>().sharedMesh = Quad();
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find(shader)) { name = go.name };
        return renderer;
    }

    // Placeholder art: a unit quad.
    static Mesh Quad() => new Mesh
    {
        vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0) },
        normals = Enumerable.Repeat(-Vector3.forward, 4).ToArray(),
        uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) },
        triangles = new[] { 0, 2, 1, 0, 3, 2 },
    };

    /// <summary>
    /// Passing true includes inactive children; matching by exact name leaves out the template and
    /// the atom's own transform.
    /// </summary>
    static int Electrons(AtomSimulator atom) =>
        atom.GetComponentsInChildren<Transform>(true).Count(t => t.name == "Electron(Clone)");
}
