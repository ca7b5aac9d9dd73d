using System.Collections.Generic;
using UnityEngine;

/// Merges mesh instances into one mesh, each baked through its own transform.
public class MeshCombineUtility
{
    public struct MeshInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    /// <summary>
    /// The result holds every instance's vertices moved by its transform, its normals turned by it,
    /// its uvs, and the triangles of its subMeshIndex offset into the combined vertex list. Unity
    /// meshes have no strip topology, so the result is a triangle list whatever generateStrips says.
    /// </summary>
    public static Mesh Combine(MeshInstance[] combines, bool generateStrips)
    {
        var vertices = new List<Vector3>();
        var normals = new List<Vector3>();
        var uvs = new List<Vector2>();
        var triangles = new List<int>();

        foreach (MeshInstance combine in combines)
        {
            int offset = vertices.Count;
            foreach (Vector3 v in combine.mesh.vertices)
                vertices.Add(combine.transform.MultiplyPoint(v));
            foreach (Vector3 n in combine.mesh.normals)
                normals.Add(combine.transform.MultiplyVector(n).normalized);
            uvs.AddRange(combine.mesh.uv);
            foreach (int index in combine.mesh.GetTriangles(combine.subMeshIndex))
                triangles.Add(index + offset);
        }

        Mesh mesh = new Mesh { name = "Combined Mesh" };
        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(triangles, 0);
        return mesh;
    }
}
