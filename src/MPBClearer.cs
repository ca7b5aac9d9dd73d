/*
 * Strips MaterialPropertyBlock overrides by assigning one shared empty block to this object's
 * Renderer or to every Renderer beneath it. It clears on enable, on disable, each frame when
 * everyFrame is set, and from the context menu, in edit mode too.
 */
using UnityEngine;

[ExecuteAlways]
[DisallowMultipleComponent]
public class MPBClearer : MonoBehaviour
{
    [Tooltip("If enabled, clears MPB on this object and all child Renderers.")]
    public bool includeChildren = true;

    [Tooltip("If enabled, keeps clearing every frame (useful if some script keeps re-applying an MPB).")]
    public bool everyFrame = false;

    [Tooltip("Log which Renderers were cleared.")]
    public bool verboseLog = false;

    /// <summary>
    /// One empty block is shared by all instances; it is only ever passed to SetPropertyBlock.
    /// </summary>
    private static readonly MaterialPropertyBlock _empty = new MaterialPropertyBlock();

    private void OnEnable()
    {
        ClearAll();
    }

    private void Update()
    {
        if (everyFrame) ClearAll();
    }

    private void OnDisable()
    {
        ClearAll();
    }

    [ContextMenu("Clear Now")]
    public void ClearNow()
    {
        ClearAll();
    }

    private void ClearAll()
    {
        if (includeChildren)
        {
            // Passing true also collects Renderers on inactive children.
            var renderers = GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
                ClearRenderer(renderers[i]);
        }
        else
        {
            var r = GetComponent<Renderer>();
            if (r != null) ClearRenderer(r);
        }
    }

    private void ClearRenderer(Renderer r)
    {
        if (r == null) return;

        r.SetPropertyBlock(_empty);

        if (verboseLog)
            Debug.Log($"[MPBClearer] Cleared MPB on: {GetPath(r.transform)}", r);
    }

    /// <summary>
    /// Walks up to the root, prepending each parent's name, so a Hand under Arm under Root yields
    /// Root/Arm/Hand.
    /// </summary>
    private static string GetPath(Transform t)
    {
        string path = t.name;
        while (t.parent != null)
        {
            t = t.parent;
            path = t.name + "/" + path;
        }
        return path;
    }
}
