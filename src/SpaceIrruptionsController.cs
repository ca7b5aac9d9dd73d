using UnityEngine;

public class SpaceIrruptionsController : MonoBehaviour
{
    public static SpaceIrruptionsController Instance { get; private set; }

    public Material mat;


    [Range(0f, 3f)] public float intensity = 1.3f;
    [Range(0.2f, 10f)] public float scale = 3f;
    [Range(0f, 5f)] public float speed = 1.2f;
    [Range(0f, 5f)] public  float nintensity=1f;

    private Renderer rend;
    private MaterialPropertyBlock mpb;
    void Awake()
    {
       
        rend = GetComponent<Renderer>();
        mpb = new MaterialPropertyBlock();
    }
    void OnEnable()
    {
        if (!mat) { Debug.LogError("SpaceIrruptionsController.mat not assigned"); return; }

        // Proof that we're editing THIS material’s shader
        var sh = mat.shader;
        Debug.Log($"[SpaceIrruptions] Shader={sh?.name}");
        Debug.Log($"[SpaceIrruptions] Shader={sh?.name}");
        Debug.Log($"[SpaceIrruptions] Shader={sh}");
        Debug.Log(sh.FindPropertyIndex("_IrruptionIntensity"));
    }
    private void Start()
    {
        // Instance is set in Start, not Awake, so other scripts reading it in their own Awake get
        // null.
        Instance = this;
    }
    void Update()
    {
        if (!rend) return;
        rend.GetPropertyBlock(mpb);


        // Between 56 and 58 s the values are pulled from the previous frame's values toward
        // steeper amplitude curves. The step Time.deltaTime / 0.3 is roughly a 0.3 s settle and
        // is clamped to 1 on long frames.
        if (MusicController.GetTime() > 56 && MusicController.GetTime() < 58)
        {
            float targetIntensity = Mathf.Clamp(0.5f + MusicController.I.GetCurrentAmp() * 6, 0, 5);



            float targetNintensity = Mathf.Clamp(-0.8f + MusicController.I.GetCurrentAmp() * 10, 0, 5);
            intensity = Mathf.Lerp(intensity, targetIntensity, Time.deltaTime / 0.3f);

            nintensity = Mathf.Lerp(nintensity, targetNintensity, Time.deltaTime / 0.3f);
        }
        else
        {
            // Outside that window amplitude drives both values every frame, so inspector values
            // for intensity and nintensity are overwritten. The nebula stays at 0 until the
            // amplitude passes about 0.067.
            intensity = Mathf.Clamp(1f + MusicController.I.GetCurrentAmp() * 3, 0, 5);
            nintensity = Mathf.Clamp(-0.2f + MusicController.I.GetCurrentAmp() * 3, 0, 5);
        }

        if (!mat) return;
        Debug.Log("New int");
        Debug.Log(intensity);
        // These writes go to the shared material asset, so every renderer using it changes. The
        // property block fetched and written back around them carries none of these values.
        mat.SetFloat("_IrruptionIntensity", intensity);
        mat.SetFloat("_IrruptionScale", scale);
        mat.SetFloat("_IrruptionSpeed", speed);
        mat.SetFloat("_NebulaIntensity", nintensity);

        rend.SetPropertyBlock(mpb);
    }
    
}
