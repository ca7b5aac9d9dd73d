/*
 * Merges, at Start, the meshes of enabled child renderers into one mesh per material. Each usable
 * MeshFilter is put in a table keyed by material, with its matrix in this object's local space,
 * and its renderer is switched off. Each table entry then goes to MeshCombineUtility.Combine. With
 * one material the result lands on this object; with several, each result goes on a new child.
 */
using System;
using System.Collections;
using UnityEngine;

/// Combine meshes at startup. This is useful to combine meshes from an imported model.
[AddComponentMenu ("Mesh/Combine Children")]
public class CombineChildren : MonoBehaviour {
		/// This option has a far longer preprocessing time at startup but leads to better runtime performance.
		public bool generateTriangleStrips = true;
		
		void  Start () {
				// GetComponentsInChildren includes this object's own MeshFilter, so a mesh already
				// here is merged too.
				Component[] filters  = GetComponentsInChildren(typeof(MeshFilter));
				// Multiplying by this matrix expresses each child's world matrix relative to this
				// object, so the merged vertices line up under this transform.
				Matrix4x4 myTransform = transform.worldToLocalMatrix;
				Hashtable materialToMesh = new Hashtable();
				
				for (int i=0;i<filters.Length;i++)
				{
						MeshFilter filter = (MeshFilter)filters[i];
						Renderer curRenderer = filters[i].GetComponent<Renderer>();
						MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance ();
						instance.mesh = filter.sharedMesh;
						// Filters with no renderer, a disabled renderer or no mesh are skipped and
						// left untouched.
						if (curRenderer != null && curRenderer.enabled && instance.mesh != null) {
								instance.transform = myTransform * filter.transform.localToWorldMatrix;

								Material[] materials = curRenderer.sharedMaterials;
								for (int m=0;m<materials.Length;m++)
								{
										// Material slots past the last submesh reuse it: three
										// materials on a two-submesh mesh give indices 0, 1, 1.
										instance.subMeshIndex = System.Math.Min(m, instance.mesh.subMeshCount - 1);
										
										ArrayList objects = (ArrayList)materialToMesh[materials[m]];
										if (objects != null) {
												objects.Add (instance);
										}
										else
										{
												objects = new ArrayList ();
												objects.Add (instance);
												materialToMesh.Add (materials[m], objects);										
										}
								}

								// Hides the source so it does not draw alongside the merged copy.
								curRenderer.enabled = false;
						}
				}
				
				foreach (DictionaryEntry de in materialToMesh) {
						ArrayList elements = (ArrayList)de.Value;
						MeshCombineUtility.MeshInstance[] instances = (MeshCombineUtility.MeshInstance[])elements.ToArray(typeof(MeshCombineUtility.MeshInstance));
						
						// Re-enabling matters because the loop above may have disabled this
						// object's own renderer when its filter was merged.
						if (materialToMesh.Count == 1) {
								if (GetComponent(typeof(MeshFilter)) == null)
										gameObject.AddComponent(typeof(MeshFilter));
								if (!GetComponent<MeshRenderer>())
										gameObject.AddComponent<MeshRenderer>();
								MeshFilter filter = (MeshFilter)GetComponent(typeof(MeshFilter));
								filter.mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
								GetComponent<Renderer>().material = (Material)de.Key;
								GetComponent<Renderer>().enabled = true;
						}
						else {
								// Identity local values give the child this object's space,
								// matching the matrices built from worldToLocalMatrix.
								GameObject go = new GameObject("Combined mesh");
								go.transform.parent = transform;
								go.transform.localScale = Vector3.one;
								go.transform.localRotation = Quaternion.identity;
								go.transform.localPosition = Vector3.zero;
								go.AddComponent(typeof(MeshFilter));
								go.AddComponent<MeshRenderer>();
								go.GetComponent<Renderer>().material = (Material)de.Key;
								MeshFilter filter = (MeshFilter)go.GetComponent(typeof(MeshFilter));
								filter.mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
						}
				}
		}
}
