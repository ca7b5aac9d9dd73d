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
    /// The result holds every instance's vertices moved by its transform, its normals turned by the
    /// transform's inverse transpose (right under non-uniform scale), its uvs, and the triangles of
    /// its subMeshIndex offset into the combined vertex list. A mesh without normals or uvs adds
    /// zeros, so both lists stay in line with the vertices. Unity meshes have no strip topology, so
    /// the result is a triangle list whatever generateStrips says.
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
            Matrix4x4 normalMatrix = combine.transform.inverse.transpose;
            Vector3[] meshVertices = combine.mesh.vertices, meshNormals = combine.mesh.normals;
            Vector2[] meshUvs = combine.mesh.uv;
            for (int i = 0; i < meshVertices.Length; i++)
            {
                vertices.Add(combine.transform.MultiplyPoint(meshVertices[i]));
                normals.Add(i < meshNormals.Length ? normalMatrix.MultiplyVector(meshNormals[i]).normalized : Vector3.zero);
                uvs.Add(i < meshUvs.Length ? meshUvs[i] : Vector2.zero);
            }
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
