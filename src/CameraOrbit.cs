/*
 * Orbits a camera around a target using the mouse. Each LateUpdate adds mouse motion to a yaw and
 * a clamped pitch, changes the distance with the scroll wheel, and places the camera that far
 * behind the rotation, facing the target. LateUpdate runs after the Update calls, so a target
 * moved in Update is followed in the same frame.
 */
using UnityEngine;

public class CameraOrbit : MonoBehaviour
{
    [Header("Target to orbit")]
    public Transform target;

    [Header("Orbit Settings")]
    public float distance = 10f;
    public float xSpeed = 120f;
    public float ySpeed = 80f;
    public float yMinLimit = -20f;
    public float yMaxLimit = 80f;

    [Header("Zoom")]
    public float zoomSpeed = 2f;
    public float minDistance = 3f;
    public float maxDistance = 20f;

    private float x = 0f;
    private float y = 0f;

    void Start()
    {
        if (target == null)
        {
            Debug.LogWarning("CameraOrbit: Assign a target!");
            enabled = false;
            return;
        }

        Vector3 angles = transform.eulerAngles;
        // Seeds the orbit from the current rotation so the camera does not jump on the first
        // frame. The pitch is seeded as a signed angle, so a camera that looks up stays so.
        x = angles.y;
        y = angles.x > 180f ? angles.x - 360f : angles.x;
    }

    void LateUpdate()
    {
        if (target == null) return;

        x += Input.GetAxis("Mouse X") * xSpeed * Time.deltaTime;
        y -= Input.GetAxis("Mouse Y") * ySpeed * Time.deltaTime;
        y = ClampAngle(y, yMinLimit, yMaxLimit);

        float scroll = Input.GetAxis("Mouse ScrollWheel");
        // Scrolling forward moves the camera closer, and the distance stays between minDistance
        // and maxDistance.
        distance = Mathf.Clamp(distance - scroll * zoomSpeed, minDistance, maxDistance);

        Quaternion rotation = Quaternion.Euler(y, x, 0);
        Vector3 negDistance = new Vector3(0.0f, 0.0f, -distance);
        // Rotating (0, 0, -distance) puts the camera behind the orbit direction, so its forward
        // axis points at the target.
        Vector3 position = rotation * negDistance + target.position;

        transform.rotation = rotation;
        transform.position = position;
    }

    float ClampAngle(float angle, float min, float max)
    {
        // Wraps by at most one turn, then clamps the pitch to the yMinLimit to yMaxLimit range.
        if (angle < -360F) angle += 360F;
        if (angle > 360F) angle -= 360F;
        return Mathf.Clamp(angle, min, max);
    }
}
