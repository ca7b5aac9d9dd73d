/*
 * Checks CombineChildren, which merges child mesh renderers into one mesh per material, and
 * SplineTube, which builds a tube mesh around a spline. Child spawns a part with a given mesh and
 * materials at a local position, and Quad is given one triangle list per submesh. The combine
 * tests read the vertices, normals, uvs and triangles of the result in the root's local space. The
 * tube tests count rings, indices and cap vertices.
 */
using System.Linq;
using Unity.Mathematics;
using UnityEngine.Splines;
using UnityEngine;
using Xunit;

public class MeshTests : SceneTest
{
    static MeshRenderer Child(Transform parent, Vector3 localPosition, Mesh mesh, params Material[] materials)
    {
        var filter = Spawn<MeshFilter>("Part", f => f.sharedMesh = mesh, parent);
        filter.transform.localPosition = localPosition;
        var renderer = filter.gameObject.AddComponent<MeshRenderer>();
        renderer.sharedMaterials = materials;
        return renderer;
    }

    [Fact]
    public void Children_sharing_a_material_become_one_mesh_on_the_parent()
    {
        var root = new GameObject("Debris");
        root.transform.position = new Vector3(10, 0, 0);
        var material = new Material(Shader.Find("Standard"));
        // The root sits at (10, 0, 0), yet a's first vertex comes out at (1, 0, 0), so combined
        // vertices stay in the root's local space.
        var a = Child(root.transform, new Vector3(1, 0, 0), Quad(new[] { 0, 1, 2 }), material);
        var b = Child(root.transform, new Vector3(0, 2, 0), Quad(new[] { 0, 2, 3 }), material);
        b.transform.localRotation = Quaternion.Euler(0, 90, 0);
        // This disabled child is left out, so only the 4 + 4 vertices of a and b make up the 8.
        Child(root.transform, Vector3.zero, Quad(new[] { 0, 1, 2 }), material).enabled = false;
        root.AddComponent<CombineChildren>();

        Host.Frame(1f / 30f);

        var mesh = root.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(8, mesh.vertexCount);
        Near(new Vector3(1, 0, 0), mesh.vertices[0]);
        // b's second vertex, turned 90° about y and raised by 2, lands at (0, 2, -1).
        Near(new Vector3(0, 2, -1), mesh.vertices[5]);
        Near(Vector3.right, mesh.normals[4]);
        // b's triangle 0, 2, 3 is offset by a's 4 vertices to become 4, 6, 7.
        Assert.Equal(new[] { 0, 1, 2, 4, 6, 7 }, mesh.triangles);
        Assert.Equal(new Vector2(1, 1), mesh.uv[6]);
        Assert.Same(material, root.GetComponent<Renderer>().sharedMaterial);
        // The source renderers are disabled once merged.
        Assert.False(a.enabled || b.enabled);
    }

    [Fact]
    public void Combined_normals_follow_a_non_uniform_scale_and_every_list_keeps_in_line_with_the_vertices()
    {
        var root = new GameObject("Debris");
        var material = new Material(Shader.Find("Standard"));
        // This mesh has no normals or uvs, yet it still gets entries, so the 3 + 4 vertices give 7
        // normals and 7 uvs.
        var bare = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up } };
        bare.SetTriangles(new[] { 0, 1, 2 }, 0);
        Child(root.transform, Vector3.zero, bare, material);
        var tilted = Quad(new[] { 0, 1, 2 });
        tilted.normals = Enumerable.Repeat(new Vector3(1, 0, 1).normalized, 4).ToArray();
        var stretched = Child(root.transform, Vector3.zero, tilted, material);
        // Normals take the inverse scale: (1, 0, 1) under an x scale of 3 points along (1, 0, 3).
        // The 90° turn about z then makes it (0, 1, 3), normalised, at index 3, the tilted mesh's
        // first vertex.
        stretched.transform.localScale = new Vector3(3, 1, 1);
        stretched.transform.localRotation = Quaternion.Euler(0, 0, 90);
        root.AddComponent<CombineChildren>();

        Host.Frame(1f / 30f);

        var mesh = root.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(7, mesh.normals.Length);
        Assert.Equal(7, mesh.uv.Length);
        Near(new Vector3(0, 1, 3).normalized, mesh.normals[3]);
        // uv[4] is the tilted quad's second vertex, copied unchanged.
        Assert.Equal(new Vector2(1, 0), mesh.uv[4]);
    }

    [Fact]
    public void Two_materials_give_two_combined_children()
    {
        var root = new GameObject("Debris");
        Material first = new Material(Shader.Find("A")), second = new Material(Shader.Find("B"));
        // The first child uses both materials through two submeshes, and the second child uses
        // only the first material.
        Child(root.transform, Vector3.zero, Quad(new[] { 0, 1, 2 }, new[] { 0, 2, 3 }), first, second);
        Child(root.transform, new Vector3(0, 0, 5), Quad(new[] { 1, 2, 3 }), first);
        root.AddComponent<CombineChildren>();

        Host.Frame(1f / 30f);

        // With two materials the root gets no MeshFilter. Instead, each material gets its own
        // child named "Combined mesh".
        var combined = root.GetComponentsInChildren<MeshFilter>().Where(f => f.name == "Combined mesh").ToArray();
        Assert.Equal(2, combined.Length);
        Mesh MeshOf(Material m) => combined.Single(f => f.GetComponent<Renderer>().sharedMaterial == m).sharedMesh;
        // For the first material, the first child's 0, 1, 2 is followed by the second child's 1,
        // 2, 3 offset by 4 to 5, 6, 7. Vertex 4 is the second child's first vertex, at z 5.
        Assert.Equal(new[] { 0, 1, 2, 5, 6, 7 }, MeshOf(first).triangles);
        Near(new Vector3(0, 0, 5), MeshOf(first).vertices[4]);
        // The second material gets only the first child's second submesh.
        Assert.Equal(new[] { 0, 2, 3 }, MeshOf(second).triangles);
        Assert.Null(root.GetComponent<MeshFilter>());
    }

    [Fact]
    public void The_tube_rings_the_spline_at_its_radius_and_caps_add_two_centres()
    {
        var tube = Spawn<SplineTube>("Tunnel", t =>
        {
            t.spline = t.gameObject.AddComponent<SplineContainer>();
            t.spline.Spline = new Spline(new[] { new float3(0, 0, 0), new float3(0, 0, 10) });
            t.pathSegments = 4;
            t.radialSegments = 8;
            t.radius = 2f;
        });
        var mesh = tube.GetComponent<MeshFilter>().sharedMesh;
        // 4 path segments give 5 rings of 8 vertices. Each of the 4 × 8 quads is two triangles, so
        // 6 indices.
        Assert.Equal(5 * 8, mesh.vertexCount);
        Assert.Equal(4 * 8 * 6, mesh.triangles.Length);
        Assert.All(mesh.vertices, v => Assert.Equal(2f, (float)System.Math.Sqrt(v.x * v.x + v.y * v.y), 4));
        // The ring z values split the 10-unit straight spline into quarters, and every vertex lies
        // at radius 2 around it.
        Assert.Equal(new[] { 0f, 2.5f, 5f, 7.5f, 10f }, mesh.vertices.Select(v => (float)System.Math.Round(v.z, 3)).Distinct());
        // The MeshCollider shares the very same mesh object.
        Assert.Same(mesh, tube.GetComponent<MeshCollider>().sharedMesh);

        tube.capEnds = true;
        tube.Rebuild();
        // Caps add one centre vertex per end, the last one at the far end (0, 0, 10). Each cap is
        // a fan of 8 triangles, adding 2 × 8 × 3 indices.
        Assert.Equal(5 * 8 + 2, mesh.vertexCount);
        Near(new Vector3(0, 0, 10), mesh.vertices[^1]);
        Assert.Equal((4 * 8 * 6) + 2 * 8 * 3, mesh.triangles.Length);

        // Past 65535 vertices every index still reaches its vertex.
        tube.pathSegments = 1100;
        tube.radialSegments = 64;
        tube.Rebuild();
        Assert.Equal(mesh.vertexCount - 1, mesh.triangles.Max());
    }

    [Fact]
    public void A_tube_without_a_spline_is_left_untouched()
    {
        // With no spline, Rebuild leaves the filter's mesh null and adds no collider.
        var tube = Spawn<SplineTube>("Tunnel");
        tube.Rebuild();
        Assert.Null(tube.GetComponent<MeshFilter>().sharedMesh);
        Assert.Null(tube.GetComponent<MeshCollider>());
    }
}
