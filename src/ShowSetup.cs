/*
 * Sequences a music-timed scene. Start takes the lens distortion override from a post-processing
 * volume, turns it on and registers actions with the conductor that switch which camera and
 * scene-part objects are active, play atom animations and trigger an explosion. Update reads the
 * music clock each frame and drives the distortion's scale, intensity and center plus a
 * noise-scale property on two materials. Update writes to the distortion every frame, so Start
 * must find a LensDistortion in volume.profile.
 */
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class ShowSetup : MonoBehaviour
{
    // =======================
    // Inspector references
    // =======================
    public AudioTimelineConductor conductor;
    public CinemachineBrain brain;

    public CinemachineCamera camIntro;      // Macro shot
    public CinemachineCamera camBeat;       // Camera Dolly Track
    public CinemachineCamera camTunnel;     // Tunnel Camera
    public CinemachineCamera camOutro;      // Outro Camera

    public Volume postFx;                   // Optional
    public Animator logoAnim;               // logo with Animator
    public ParticleSystem burst;            // particle burst at logo

    public GameObject tunnelRig;            // whole tunnel object
   
    
    public  Volume volume;
   

    LensDistortion distortion;
    float time;
    public float duration=40f;

    void Start()
    {
        volume.profile.TryGet(out distortion);

        // The override flags are set so the values written in Update take effect instead of the
        // volume's base values.
        distortion.active = true;
        distortion.intensity.overrideState = true;
        distortion.center.overrideState = true;
        distortion.scale.overrideState = true;
        // =======================
        // EVENTS
        // =======================

        conductor.AddEvent(21, () =>
        {
            firstcam.SetActive(false);
            secondcam.SetActive(true);
        });

        conductor.AddEvent(40, () =>
        {
            secondcam.SetActive(false);
            thirdcam.SetActive(true);
        });
        conductor.AddEvent(30, () =>
        {
            mAtom.GetComponent<Animator>().Play("MatomCloser");

                Debug.Log("M Close");
            fAtom.GetComponent<Animator>().Play("FatomCloser");

                Debug.Log("F Close"); 
        });

        conductor.AddEvent(56, () =>
        {
             explotion.triggerNow = true;
            exp.SetActive(true);
        });

        conductor.AddEvent(58, () =>
        {
            exp.SetActive(false);
            part1.SetActive(false);
            part2.SetActive(true);
        });


        conductor.AddEvent(134, () =>
        {
            part2.SetActive(false);
            part3.SetActive(true);
        });

        conductor.AddEvent(144, () =>
        {
            endcam1.SetActive(false);
            endcam2.SetActive(true);
        });
    }
    public GameObject mAtom;
    public GameObject fAtom;

    public Material mM;
    public Material fM;


    public SceneImplodeExplode explotion;
    public GameObject exp;
    void Update()
    {
        AudioSource source = MusicController.I.audioSource;
        // One music clock is read per frame and used for the distortion scale, the center and the
        // noise values.
        time = MusicController.GetTime();

        // Lerp clamps its factor, so once t passes 1 at the duration mark the scale stays at 1.
        float t = time / duration;

        distortion.scale.value = Mathf.Lerp(0, 1, t);
         // The fade uses the audio source's own time: full strength until 14 s, zero from 14.5 s,
         // and 0.5 at 14.25 s.
         distortion.intensity.value = Mathf.Lerp(1, 0, Mathf.InverseLerp(14f, 14.5f, source.time));
        float smoothT = Mathf.SmoothStep(0f, 1f, t);


        // Adding the current frequency pushes the center toward (0.5, 0.5) ahead of the eased
        // time; Lerp clamps, so once the sum reaches 1 the center stays there.
        distortion.center.value = Vector2.Lerp(new Vector2(0.5f, 5), new Vector2(0.5f, 0.5f), smoothT + MusicController.I.GetCurrentFreq());
        // Noise stays 0 until 30 s and reaches 5 at 80 s; at 55 s it is (55 − 30) / 50 × 5 = 2.5.
        mM.SetFloat("_NoiseScale",Mathf.Lerp(0,5,(time-30) / 50));
        fM.SetFloat("_NoiseScale", Mathf.Lerp(0, 5, (time - 30) / 50));
        print(time);
    }
    // ---------------- helpers ----------------
    void Activate(CinemachineCamera cam)
    {
        // Sets the chosen camera to 100 and the four named cameras to 0 unless they are the chosen
        // one, so the brain switches to the camera with the highest priority.
        cam.Priority = 100;
        camIntro.Priority = camIntro == cam ? 100 : 0;
        camBeat.Priority = camBeat == cam ? 100 : 0;
        camTunnel.Priority = camTunnel == cam ? 100 : 0;
        camOutro.Priority = camOutro == cam ? 100 : 0;
    }

    AnimationCurve EaseInOut()
    {
        // A curve from (0, 0) to (1, 1) that starts and ends flat.
        return AnimationCurve.EaseInOut(0, 0, 1, 1);
    }

   
    public GameObject firstcam;
    public GameObject secondcam;
    public GameObject thirdcam;

    public GameObject part1;
    public GameObject part2;
    public GameObject part3;
    public GameObject endcam1;
    public GameObject endcam2;
}
