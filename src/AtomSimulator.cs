/*
 * Builds a scaled Bohr-style atom at startup and animates it every frame. Start scatters protons
 * and neutrons near the centre, then gives each proton one electron on evenly spaced rings, each
 * ring parented to an empty shell centre. Update spins each shell centre about its own random
 * axis, so its electrons orbit with it. It can also pulse the nucleus and, when another
 * AtomSimulator is assigned, draw lines between electrons of equal index in the two atoms.
 */
using System.Collections.Generic;
using UnityEngine;

public class AtomSimulator : MonoBehaviour
{
    [Header("Prefabs")]
    public GameObject electronPrefab;
    public GameObject protonPrefab;
    public GameObject neutronPrefab;

    [Header("Atom Configuration")]
    public int protonCount = 1;
    public int neutronCount = 0;

    [Header("Shell Parameters (Bohr Model, Scaled)")]
    public float baseRadius = 1f;         // Radius for 1st shell
    public float baseSpeed = 100f;       // Speed for 1st shell (deg/sec)
    /// <summary>
    /// Shells fill in this order. All six together hold 86 electrons, and any protons beyond that
    /// get no electron.
    /// </summary>
    private readonly int[] shellCapacities = { 2, 8, 8, 18, 18, 32 };

    [Header("Nucleus Heartbeat")]
    public bool beatNucleus = false;
    public float heartbeatSpeed = 1f;

    [Header("Electron Visuals")]
    public bool electronTrails = false;

    [Header("Entanglement")]
    public AtomSimulator entangledAtom = null;
    public bool showEntanglementTrails = true;

    private List<GameObject> electrons = new List<GameObject>();
    /// <summary>
    /// These three lists share one index per shell: CreateElectrons adds the centre, axis and speed
    /// together, and AnimateElectrons reads them together.
    /// </summary>
    private List<Transform> electronShellCenters = new List<Transform>();
    private List<Vector3> shellRotationAxes = new List<Vector3>();
    private List<float> shellSpeeds = new List<float>();
    private List<Transform> nucleusParticles = new List<Transform>();
    private List<LineRenderer> entanglementLines = new List<LineRenderer>();

    private float heartbeatTime;
    private bool entanglementChecked;
    /// <summary>
    /// Limits filling to the first shell, so at most two electrons are placed whatever protonCount
    /// is.
    /// </summary>
    public bool oneShell;

    void Start()
    {
        CreateNucleus();
        CreateElectrons();
    }

    void Update()
    {
        AnimateElectrons();

        if (beatNucleus)
        {
            AnimateNucleusHeartbeat();
        }

        if (showEntanglementTrails && entangledAtom != null)
        {
            // The lines are made on the first frame, when the paired atom's Start has built its
            // electrons too, whichever atom started first.
            if (!entanglementChecked) { entanglementChecked = true; CreateEntanglementTrails(); }
            UpdateEntanglementTrails();
        }
    }

    void CreateNucleus()
    {
        // Each particle gets its own random point within this radius of the atom's world position,
        // so particles may overlap.
        float radius = 0.5f;

        for (int i = 0; i < protonCount; i++)
        {
            Vector3 offset = Random.insideUnitSphere * radius;
            GameObject proton = Instantiate(protonPrefab, transform.position + offset, Quaternion.identity, transform);
            proton.SetActive(true);
            nucleusParticles.Add(proton.transform);
        }

        for (int i = 0; i < neutronCount; i++)
        {
            Vector3 offset = Random.insideUnitSphere * radius;
            GameObject neutron = Instantiate(neutronPrefab, transform.position + offset, Quaternion.identity, transform);
            neutron.SetActive(true);
            nucleusParticles.Add(neutron.transform);
        }
    }

    void CreateElectrons()
    {
        // One electron per proton, so neutronCount never affects the electrons.
        int totalElectrons = protonCount;
        int shellsUsed = 0;
        int electronsPlaced = 0;

        int shellCount = oneShell ? 1 : shellCapacities.Length;

        // Example with protonCount 11, baseRadius 1, baseSpeed 100: shell 1 gets 2 electrons at
        // radius 1 and 100 deg/s, shell 2 gets 8 at radius 4 and 50 deg/s, shell 3 gets the last 1
        // at radius 9 and about 33.3 deg/s.
        while (electronsPlaced < totalElectrons && shellsUsed < shellCount)
        {
            int shellIndex = shellsUsed + 1;

            int electronsInLastShell = Mathf.Min(shellCapacities[shellsUsed], totalElectrons - electronsPlaced);
            float radius = baseRadius * shellIndex * shellIndex;
            float speed = baseSpeed / shellIndex;

            GameObject shellCenter = new GameObject($"Shell_{shellIndex}");
            shellCenter.transform.parent = transform;
            shellCenter.transform.localPosition = Vector3.zero;

            electronShellCenters.Add(shellCenter.transform);
            // Each shell gets its own random tilt axis, so rings orbit in different planes that
            // change from run to run.
            shellRotationAxes.Add(Random.onUnitSphere.normalized);
            shellSpeeds.Add(speed);

            for (int i = 0; i < electronsInLastShell; i++)
            {
                // Electrons sit evenly around a flat ring in the XZ plane, 45 degrees apart for 8
                // electrons. The offset is added in world coordinates, not the atom's local ones.
                float angle = i * Mathf.PI * 2 / electronsInLastShell;
                Vector3 offset = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * radius;

                GameObject electron = Instantiate(
                    electronPrefab,
                    transform.position + offset,
                    Quaternion.identity,
                    shellCenter.transform
                );
                electron.SetActive(true);
                electrons.Add(electron);

                if (electronTrails)
                {
                    // Trails last 26 seconds and fade in width and alpha, and each electron gets
                    // its own new material.
                    TrailRenderer trail = electron.AddComponent<TrailRenderer>();
                    trail.time = 26f;
                    trail.startWidth = 0.08f;
                    trail.endWidth = 0.01f;
                    trail.material = new Material(Shader.Find("Legacy Shaders/Particles/Additive"));
                    trail.startColor = new Color(1f, 1f, 1f, 0.6f);
                    trail.endColor = new Color(1f, 1f, 1f, 0f);
                    trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    trail.receiveShadows = false;
                }
            }

            electronsPlaced += electronsInLastShell;
            shellsUsed++;
        }
    }

    void AnimateElectrons()
    {
        for (int i = 0; i < electronShellCenters.Count; i++)
        {
            // Speed is in degrees per second times frame time, so the orbit rate does not depend
            // on frame rate.
            electronShellCenters[i].Rotate(shellRotationAxes[i], shellSpeeds[i] * Time.deltaTime, Space.Self);
        }
    }

    void AnimateNucleusHeartbeat()
    {
        heartbeatTime += Time.deltaTime * heartbeatSpeed;
        float pulse = heartbeatTime % 1f;
        // The curve is 1 at the start of each beat and drops fast: scale is 1.35 at phase 0 and
        // about 1.004 at phase 0.5, so each beat is a quick swell and then rest.
        float ekg = Mathf.Pow(1 - pulse, 2) * Mathf.Exp(-pulse * 6);
        float scale = 1 + 0.35f * ekg;

        foreach (Transform p in nucleusParticles)
        {
            p.localScale = new Vector3(scale, scale, scale);
        }
    }

    void CreateEntanglementTrails()
    {
        // Lines pair electrons by index, so both atoms need the same electron count.
        if (entangledAtom == null || electrons.Count != entangledAtom.electrons.Count)
        {
            Debug.LogWarning("Entanglement failed: atom not assigned or unequal electron counts.");
            return;
        }

        for (int i = 0; i < electrons.Count; i++)
        {
            // One line per electron pair, named by index and parented to this atom.
            GameObject lineObj = new GameObject($"EntanglementLine_{i}");
            lineObj.transform.parent = transform;

            LineRenderer line = lineObj.AddComponent<LineRenderer>();
            line.material = new Material(Shader.Find("Legacy Shaders/Particles/Additive"));
            line.startColor = new Color(1, 0, 1, 0.6f);
            line.endColor = new Color(1, 0, 1, 0f);
            line.widthMultiplier = 0.13f;
            line.positionCount = 2;
            line.useWorldSpace = true;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;

            entanglementLines.Add(line);
        }
    }

    void UpdateEntanglementTrails()
    {
        // Skips the update when the pair is missing or the counts differ, so the lines keep their
        // last positions.
        if (entangledAtom == null || electrons.Count != entangledAtom.electrons.Count)
        {
            return;
        }

        for (int i = 0; i < entanglementLines.Count; i++)
        {
            if (i < electrons.Count && i < entangledAtom.electrons.Count)
            {
                Vector3 p1 = electrons[i].transform.position;
                Vector3 p2 = entangledAtom.electrons[i].transform.position;
                entanglementLines[i].SetPosition(0, p1);
                entanglementLines[i].SetPosition(1, p2);
            }
        }
    }
}
