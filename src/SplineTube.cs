/*
 * Builds a tube mesh around the spline of a SplineContainer, rebuilding on enable and on each
 * inspector change, in edit mode as well as play mode. Rebuild samples the spline at pathSegments
 * + 1 evenly spaced parameters and places a ring of radialSegments vertices around each sample,
 * using a frame built from the spline's tangent and up vectors. It then joins neighbouring rings
 * with quads and can close both ends with triangle fans. The result goes into one Mesh instance,
 * which is reused across rebuilds and shared by the MeshFilter and, optionally, a MeshCollider.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Splines;

[ExecuteAlways]
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class SplineTube : MonoBehaviour
{
    public SplineContainer spline;
    [Range(4, 64)] public int radialSegments = 16;
    [Range(2, 2048)] public int pathSegments = 200;
    public float radius = 1f;
    public bool capEnds = false;
    public bool generateCollider = true;

    MeshFilter mf;
    MeshCollider mc; // optional
    Mesh mesh;

    void OnEnable() { Rebuild(); }
    void OnValidate() { Rebuild(); }

    static Vector3 V3(Unity.Mathematics.float3 v) => new Vector3(v.x, v.y, v.z);

    public void Rebuild()
    {
        // Without a container or spline, nothing happens and the previously built mesh stays in
        // place.
        if (!spline || spline.Spline == null) return;

        if (!mf) mf = GetComponent<MeshFilter>();
        if (generateCollider && !mc) mc = GetComponent<MeshCollider>() ?? gameObject.AddComponent<MeshCollider>();
        if (mesh == null) mesh = new Mesh { name = "SplineTube" };

        var verts = new List<Vector3>();
        var normals = new List<Vector3>();
        var uvs = new List<Vector2>();
        var tris = new List<int>();

        // Copy reference so API calls can accept it
        var s = spline.Spline; // UnityEngine.Splines.Spline

        // Build verts/normals/uvs
        for (int i = 0; i <= pathSegments; i++)
        {
            // Runs from 0 to 1 inclusive. For example, pathSegments 200 gives 201 rings, spaced
            // 0.005 apart in spline parameter.
            float t = (float)i / pathSegments;

            SplineUtility.Evaluate(s, t,
                out Unity.Mathematics.float3 fpos,
                out Unity.Mathematics.float3 ftan,
                out Unity.Mathematics.float3 fup);

            Vector3 pos = V3(fpos);
            Vector3 tangent = V3(ftan).normalized;
            Vector3 up = V3(fup).normalized;
            Vector3 normal = Vector3.Cross(up, tangent).normalized;
            Vector3 binormal = Vector3.Cross(tangent, normal).normalized;

            for (int j = 0; j < radialSegments; j++)
            {
                // j stops one short of a full turn, so a ring holds no duplicate seam vertex. With
                // 16 segments, the vertices sit 22.5° apart.
                float a = (float)j / radialSegments * Mathf.PI * 2f;
                Vector3 offset = normal * Mathf.Cos(a) * radius + binormal * Mathf.Sin(a) * radius;

                verts.Add(pos + offset);
                normals.Add(offset.normalized);
                // U runs from 0 to (radialSegments-1)/radialSegments and never reaches 1, because
                // there is no seam vertex.
                uvs.Add(new Vector2((float)j / radialSegments, (float)i / pathSegments));
            }
        }

        // Stitch quads
        for (int i = 0; i < pathSegments; i++)
        {
            // Ring i occupies the vertex indices from i*radialSegments up to the start of ring
            // i+1.
            int baseIdx = i * radialSegments;
            int nextIdx = (i + 1) * radialSegments;

            for (int j = 0; j < radialSegments; j++)
            {
                int a = baseIdx + j;
                // The modulo closes each ring. With 16 segments, j = 15 pairs with index baseIdx +
                // 0.
                int b = baseIdx + (j + 1) % radialSegments;
                int c = nextIdx + j;
                int d = nextIdx + (j + 1) % radialSegments;

                tris.Add(a); tris.Add(c); tris.Add(b);
                tris.Add(b); tris.Add(c); tris.Add(d);
            }
        }

        // Optional caps
        if (capEnds)
        {
            // The cap centre is appended after every ring vertex, so its index is
            // (pathSegments+1)*radialSegments.
            int startIdx = verts.Count;
            s.Evaluate(0f,
                       out Unity.Mathematics.float3 f0pos,
                       out Unity.Mathematics.float3 f0tan,
                       out Unity.Mathematics.float3 f0up);
            Vector3 startPos = V3(f0pos);
            Vector3 startTan = V3(f0tan);
            verts.Add(startPos);
            normals.Add(-startTan.normalized);
            uvs.Add(Vector2.zero);

            for (int j = 0; j < radialSegments; j++)
            {
                int a = startIdx;
                // The first ring starts at index 0, so plain j values address its vertices.
                int b = (j + 1) % radialSegments;
                int c = j;
                tris.Add(a); tris.Add(b); tris.Add(c);
            }

            int endIdx = verts.Count;
            s.Evaluate(1f,
                       out Unity.Mathematics.float3 f1pos,
                       out Unity.Mathematics.float3 f1tan,
                       out Unity.Mathematics.float3 f1up);
            Vector3 endPos = V3(f1pos);
            Vector3 endTan = V3(f1tan);
            verts.Add(endPos);
            normals.Add(endTan.normalized);
            uvs.Add(Vector2.one);

            // The final ring starts here because it is ring number pathSegments.
            int lastRow = pathSegments * radialSegments;
            for (int j = 0; j < radialSegments; j++)
            {
                int a = lastRow + j;
                int b = lastRow + (j + 1) % radialSegments;
                int c = endIdx;
                // The winding is the reverse of the start cap's, so the two fans face opposite
                // ways.
                tris.Add(c); tris.Add(a); tris.Add(b);
            }
        }

        // Clearing first removes the old triangles, so a smaller vertex list doesn't clash with
        // indices from the previous build.
        mesh.Clear();
        // 16-bit indices reach vertex 65535 at most, so a larger tube takes 32-bit ones.
        mesh.indexFormat = verts.Count > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
        mesh.SetVertices(verts);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(tris, 0);
        mesh.RecalculateBounds();

        mf.sharedMesh = mesh;

        if (generateCollider)
        {
            if (!mc) mc = gameObject.AddComponent<MeshCollider>();
            mc.sharedMesh = null;   // force refresh in edit mode
            mc.sharedMesh = mesh;
        }
    }
}
