/*
 * Maps the playback time of the AudioSource on this GameObject to entries in the static frequency
 * and amplitude tables, which are sampled 50 times per second. Out-of-range lookups return 0.
 * GetTime reads through the static instance I, which is set only in Start, so GetTime needs Start
 * to have run.
 */
using UnityEngine;

public partial class MusicController : MonoBehaviour
{
    public static MusicController I;
    public AudioSource audioSource;


    public static readonly float[] Freqs;

    public static readonly float[] Amps;

    private const int SamplesPerSecond = 50;

    public static float GetFreq(int index)
    {
        if (index >= 0 && index < Freqs.Length)
            return Freqs[index];
        // fallback
        return 0f;
    }

    public static float GetAmp(int index)
    {
        if (index >= 0 && index < Amps.Length)
            return Amps[index];
        // fallback
        return 0f;
    }

    public static float GetTime()
    {
        return I.audioSource.time;
    }

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
            Debug.LogError("UnityData requires an AudioSource component on the same GameObject.");
    }

    int GetCurrentIndex()
    {
        if (audioSource == null)
            return 0;

        // current music time
        float timeInSeconds = audioSource.time;

        // compute index = floor(time_in_seconds * SamplesPerSecond)
        int index = Mathf.FloorToInt(timeInSeconds * SamplesPerSecond);

        // ensure within bounds
        int maxIndex = Mathf.Min(Freqs.Length, Amps.Length) - 1;
        // For example, 2.37 s gives floor(118.5) = 118. Clamping to the last entry of the shorter
        // table keeps one index valid in both arrays, and past their end the final sample is held.
        index = Mathf.Clamp(index, 0, maxIndex);

        return index;
    }

    public float GetCurrentFreq()
    {
        int i = GetCurrentIndex();
        return GetFreq(i);
    }

    public float GetCurrentAmp()
    {
        int i = GetCurrentIndex();
        return GetAmp(i);
    }

    // Start is called before the first frame update
    void Start()
    {
        // Publishes this component as the shared instance that GetTime reads.
        I = this;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
