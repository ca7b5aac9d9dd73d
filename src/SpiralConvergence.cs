using UnityEngine;

[DefaultExecutionOrder(0)]
public class SpiralConvergence : MonoBehaviour
{
    [Header("Objects to move")]
    public Transform objectA;
    public Transform objectB;

    [Header("Target / Timing")]
    public Vector3 center = Vector3.zero;
    [Min(0.01f)] public float duration = 6f;
    public float initialRadius = 5f;
    public float finalRadius;

    [Header("Orbit Motion")]
    public float revsPerSecond = 1.0f;        // angular speed
    public float precessionDegPerSec = 25f;   // rotates plane a bit over time
    [Range(0f, 90f)] public float maxTiltDegrees = 50f;
    public bool randomizeAxes = true;

    [Header("Chase Behavior (B chases A)")]
    public float desiredPhaseLagDeg = 60f; // B's angle = A's angle - this
    public float chaseTightness = 4f;       // how fast B closes the phase gap (0..inf)

    [Header("Radius Curve (0..1 time)")]
    public AnimationCurve radiusOverTime = AnimationCurve.EaseInOut(0, 0, 1, 1);

    // internal state
    float _t; // 0..1
    float _angleA;      // degrees
    float _angleB;      // degrees
    Vector3 _planeNormalA;
    Vector3 _planeNormalB;
    Vector3 _precessionAxisA;
    Vector3 _precessionAxisB;

    void Reset()
    {
        // Default: gently approach, then slow near the end
        radiusOverTime = new AnimationCurve(
            new Keyframe(0, 0, 0, 2),
            new Keyframe(0.6f, 0.8f, 0.5f, 0.5f),
            new Keyframe(1, 1, 2, 0)
        );
    }

    void Start()
    {
        if (objectA == null || objectB == null)
        {
            Debug.LogWarning("Assign objectA and objectB.");
            enabled = false;
            return;
        }

        if (randomizeAxes)
        {
            _planeNormalA = Random.onUnitSphere;
            _planeNormalB = Random.onUnitSphere;
            _precessionAxisA = Random.onUnitSphere;
            _precessionAxisB = Random.onUnitSphere;
            _angleA = Random.Range(0f, 360f);
            _angleB = _angleA - 180f; // start roughly opposite
        }
        else
        {
            _planeNormalA = Vector3.up;
            _planeNormalB = Vector3.right;
            _precessionAxisA = Vector3.forward;
            _precessionAxisB = Vector3.up;
            _angleA = 0f;
            _angleB = -180f;
        }

        // initial tilt of each plane
        _planeNormalA = Tilted(_planeNormalA, maxTiltDegrees);
        _planeNormalB = Tilted(_planeNormalB, maxTiltDegrees);
    }

    void Update()
    {
        // normalized time 0..1
        _t = Mathf.Clamp01(_t + Time.deltaTime / Mathf.Max(0.0001f, duration));

        // Angular speeds (convert revs/sec → deg/sec)
        float angularSpeedDeg = revsPerSecond * 360f;

        // A orbits freely
        _angleA += angularSpeedDeg * Time.deltaTime;

        // B chases A with a phase offset that slowly tightens
        // Target B angle = A - desiredPhaseLag
        // We move B toward target at a rate proportional to chaseTightness * A's angular speed
        float bDesired = _angleA - desiredPhaseLagDeg;
        // MoveTowardsAngle takes the shortest way around, so B can close the gap from either side.
        // The step scales with A's speed: with tightness 4 and 1 rev/s, B can turn up to 1440
        // degrees per second toward its target.
        _angleB = Mathf.MoveTowardsAngle(_angleB, bDesired, chaseTightness * angularSpeedDeg * Time.deltaTime);

        // Plane precession over time: rotate each plane normal slowly about its own precession axis
        float precRateDeg = precessionDegPerSec * Time.deltaTime;
        _planeNormalA = Precess(_planeNormalA, _precessionAxisA, precRateDeg);
        _planeNormalB = Precess(_planeNormalB, _precessionAxisB, precRateDeg);

        // Radius schedule
        float rT = Mathf.Clamp01(radiusOverTime.Evaluate(_t));
        // The curve output is clamped to 0..1 before this, so overshooting keys never push R
        // outside the two radii. With the default curve, R runs from initialRadius at the start to
        // finalRadius at the end.
        float R = Mathf.Lerp(initialRadius, finalRadius, rT);

        // Position the two objects on their respective planes
        Vector3 posA = center + OrbitPoint(_planeNormalA, _angleA, R);
        // Both objects use the same radius, so they are always the same distance from the center
        // even though their planes differ.
        Vector3 posB = center + OrbitPoint(_planeNormalB, _angleB, R);

        objectA.position = posA;
        objectB.position = posB;

        // End condition: hard stop at 1
        if (_t >= 1f)
        {
            // The last frame overrides the orbit positions, so both end exactly on the center
            // whatever finalRadius is.
            objectA.position = center;
            objectB.position = center;
            enabled = false; // stop updating
        }
    }

    // ---------- helpers ----------

    static Vector3 OrbitPoint(Vector3 n, float angleDeg, float radius)
    {
        // n is the plane normal; find an in-plane basis
        n = SafeNormal(n);
        // Near-parallel vectors would give a degenerate cross product, so another reference axis
        // is used when n is close to up.
        Vector3 any = Mathf.Abs(Vector3.Dot(n, Vector3.up)) > 0.9f ? Vector3.right : Vector3.up;
        Vector3 u = Vector3.Normalize(Vector3.Cross(n, any));
        // n and u are unit and perpendicular, so v is already unit length and needs no
        // normalizing.
        Vector3 v = Vector3.Cross(n, u);

        float rad = angleDeg * Mathf.Deg2Rad;
        return (u * Mathf.Cos(rad) + v * Mathf.Sin(rad)) * radius;
    }

    static Vector3 Precess(Vector3 normal, Vector3 axis, float deltaDeg)
    {
        // Guards against a zero-length precession axis, which AngleAxis cannot rotate about.
        if (axis.sqrMagnitude < 1e-6f) axis = Vector3.up;
        Quaternion rot = Quaternion.AngleAxis(deltaDeg, axis.normalized);
        return (rot * normal).normalized;
    }

    static Vector3 Tilted(Vector3 n, float maxTilt)
    {
        if (maxTilt <= 0f) return SafeNormal(n);
        // Tilt the normal away from the reference up by a random angle within ±maxTilt
        Vector3 axis = Vector3.Cross(SafeNormal(n), Vector3.up);
        // When n is parallel to up the cross product vanishes, so the tilt is taken about right
        // instead.
        if (axis.sqrMagnitude < 1e-6f) axis = Vector3.right;
        float ang = Random.Range(-maxTilt, maxTilt);
        Quaternion rot = Quaternion.AngleAxis(ang, axis.normalized);
        return (rot * n).normalized;
    }

    static Vector3 SafeNormal(Vector3 v)
    {
        // A near-zero vector cannot be normalized meaningfully, so up is used as the fallback
        // normal.
        if (v.sqrMagnitude <= 1e-8f) return Vector3.up;
        return v.normalized;
    }
}
