/*
 * Rolls the camera about its forward axis at rollSpeed degrees per second while rolling is on.
 * autoStart sets the first state, and StartRoll, StopRoll and ToggleRoll change it at runtime.
 */
using UnityEngine;

public class CameraRoll : MonoBehaviour
{
    [Header("Roll Settings")]
    public float rollSpeed = 30f; // degrees per second
    public bool clockwise = true;
    public bool autoStart = true;

    private bool rolling = false;

    void Start()
    {
        rolling = autoStart;
    }

    void Update()
    {
        if (!rolling) return;

        float direction = clockwise ? -1f : 1f; // negative is clockwise in Unity
        transform.Rotate(0f, 0f, direction * rollSpeed * Time.deltaTime, Space.Self);
    }

    public void StartRoll()
    {
        rolling = true;
    }

    public void StopRoll()
    {
        rolling = false;
    }

    public void ToggleRoll()
    {
        rolling = !rolling;
    }
}
