/*
 * Builds atoms with AtomSimulator and checks them after simulated frames: the electron shells and
 * their radii, the nucleus count, shell rotation, the optional trails and nucleus pulse, and the
 * entanglement lines drawn between paired atoms. Atom places each atom at (2, 0, 0) with one
 * neutron and three inactive templates. The setup callback runs after these defaults, so a test
 * can override any of them. Named finds descendants by exact name, so clones are counted by their
 * "(Clone)" suffix.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AtomTests : SceneTest
{
    /// <summary>
    /// Templates start inactive under the atom and keep their plain names, so Named never counts
    /// them among the "(Clone)" objects.
    /// </summary>
    static GameObject Template(string name, Transform parent)
    {
        var template = new GameObject(name);
        template.transform.SetParent(parent, false);
        template.SetActive(false);
        template.AddComponent<MeshRenderer>();
        return template;
    }

    static AtomSimulator Atom(string name, int protons, System.Action<AtomSimulator> setup = null)
    {
        return Spawn<AtomSimulator>(name, a =>
        {
            a.transform.position = new Vector3(2, 0, 0);
            a.protonCount = protons;
            a.neutronCount = 1;
            a.electronPrefab = Template("Electron", a.transform);
            a.protonPrefab = Template("Proton", a.transform);
            a.neutronPrefab = Template("Neutron", a.transform);
            setup?.Invoke(a);
        });
    }

    static Transform[] Named(Component root, string name) =>
        root.GetComponentsInChildren<Transform>().Where(t => t.name == name).ToArray();

    [Fact]
    public void Eleven_protons_fill_shells_of_two_eight_and_one_that_turn()
    {
        var atom = Atom("Na", 11);
        Host.Frame(0.1f);

        var shells = Named(atom, "Shell_1").Concat(Named(atom, "Shell_2")).Concat(Named(atom, "Shell_3")).ToArray();
        // Eleven electrons fill shells of 2, 8 and 1 in order. The shells are gathered as Shell_1,
        // Shell_2, Shell_3, so index i is shell i + 1.
        Assert.Equal(new[] { 2, 8, 1 }, shells.Select(s => s.childCount));
        // Shell n sits n squared units from the atom centre, so at 1, 4 and 9, checked to three
        // decimals.
        for (int i = 0; i < 3; i++)
            foreach (Transform e in Enumerable.Range(0, shells[i].childCount).Select(shells[i].GetChild))
                Assert.Equal((i + 1) * (i + 1), Vector3.Distance(e.position, atom.transform.position), 3);
        // Eleven protons plus the single neutron from Atom give 12 nucleus clones.
        Assert.Equal(12, Named(atom, "Proton(Clone)").Length + Named(atom, "Neutron(Clone)").Length);

        // A second frame must change the first shell's rotation, and with trails left off no
        // TrailRenderer may exist.
        Quaternion before = shells[0].localRotation;
        Host.Frame(0.1f);
        Assert.NotEqual(before, shells[0].localRotation);
        Assert.Empty(atom.GetComponentsInChildren<TrailRenderer>());
    }

    [Fact]
    public void One_shell_caps_at_two_and_trails_and_heartbeat_are_optional()
    {
        // oneShell caps the eight electrons at two in a single shell. Trails and the heartbeat are
        // switched on so their values can be checked.
        var atom = Atom("O", 8, a => { a.oneShell = true; a.electronTrails = true; a.beatNucleus = true; a.heartbeatSpeed = 1f; });
        Host.Frame(0.5f);

        Assert.Equal(2, Named(atom, "Electron(Clone)").Length);
        Assert.Empty(Named(atom, "Shell_2"));
        // One trail per electron, each with a time of 26.
        Assert.Equal(new[] { 26f, 26f }, atom.GetComponentsInChildren<TrailRenderer>().Select(t => t.time));
        // Expected proton scale after 0.5 s at heartbeatSpeed 1 is 1 + 0.35 × 0.25 × e^-3, about
        // 1.00436, checked to four decimals.
        float pulse = 1f + 0.35f * 0.25f * Mathf.Exp(-3f);
        Assert.All(Named(atom, "Proton(Clone)"), p => Assert.Equal(pulse, p.localScale.x, 4));
    }

    [Fact]
    public void Entanglement_lines_join_paired_electrons_and_unequal_counts_only_warn()
    {
        var first = Atom("MAtom", 3);
        // second is paired with first. odd has four electrons against first's three, so its
        // pairing must fail.
        var second = Atom("FAtom", 3, a => { a.transform.position = new Vector3(-2, 0, 0); a.entangledAtom = first; });
        var odd = Atom("Odd", 4, a => a.entangledAtom = first);
        // An atom paired with one that starts after it gets its lines too.
        first.entangledAtom = second;
        Host.Frame(0.1f);
        Host.Frame(0.1f);

        // Line i on second runs from second's i-th electron (point 0) to first's i-th electron
        // (point 1).
        var lines = second.GetComponentsInChildren<LineRenderer>();
        Assert.Equal(3, lines.Length);
        var mine = Named(second, "Electron(Clone)");
        var theirs = Named(first, "Electron(Clone)");
        for (int i = 0; i < 3; i++)
        {
            Near(mine[i].position, lines[i].GetPosition(0));
            Near(theirs[i].position, lines[i].GetPosition(1));
        }
        // first gets its own three lines, while the unequal pair draws none and only logs the
        // warning.
        Assert.Equal(3, first.GetComponentsInChildren<LineRenderer>().Length);
        Assert.Empty(odd.GetComponentsInChildren<LineRenderer>());
        Assert.Contains("Warning: Entanglement failed: atom not assigned or unequal electron counts.", logs);
    }
}
