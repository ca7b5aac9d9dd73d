/*
 * Checks the motion components. SpiralConvergence draws two objects in to a centre over a set
 * duration, CameraOrbit turns and zooms around a target from mouse axes, and CameraRoll spins the
 * camera about its forward axis. Each test feeds frames and axis values through Host and reads
 * back positions and Euler angles. A missing target must warn and disable the component.
 */
using UnityEngine;
using Xunit;

public class MotionTests : SceneTest
{
    [Fact]
    public void The_pair_orbits_at_the_scheduled_radius_and_ends_on_the_centre()
    {
        var center = new Vector3(1, 0, 0);
        var spiral = Spawn<SpiralConvergence>("Pair", s =>
        {
            s.objectA = new GameObject("A").transform;
            s.objectB = new GameObject("B").transform;
            s.center = center;
            s.duration = 2f;
            // With randomizeAxes off the path is fixed, so the radius at halfway can be checked
            // exactly.
            s.randomizeAxes = false;
        });
        Host.Run(1f, 0.1f);
        // Halfway through the 2 s duration both objects are 2.5 units from the centre.
        Assert.Equal(2.5f, Vector3.Distance(spiral.objectA.position, center), 3);
        Assert.Equal(2.5f, Vector3.Distance(spiral.objectB.position, center), 3);
        Assert.True(spiral.enabled);

        // At the end of the duration both objects sit on the centre, and the component has turned
        // itself off.
        Host.Run(1f, 0.1f);
        Near(center, spiral.objectA.position);
        Near(center, spiral.objectB.position);
        Assert.False(spiral.enabled);
    }

    [Fact]
    public void Without_their_targets_the_spiral_and_the_orbit_warn_and_disable_themselves()
    {
        // objectB is left unset, and the CameraOrbit gets no target.
        var spiral = Spawn<SpiralConvergence>("Pair", s => s.objectA = new GameObject("A").transform);
        var orbit = Spawn<CameraOrbit>("Camera");
        Host.Frame(0.1f);
        Assert.False(spiral.enabled || orbit.enabled);
        Assert.Contains("Warning: Assign objectA and objectB.", logs);
        Assert.Contains("Warning: CameraOrbit: Assign a target!", logs);
    }

    [Fact]
    public void The_mouse_orbits_the_camera_round_its_target_and_the_scroll_zooms_within_limits()
    {
        var target = new GameObject("Target").transform;
        target.position = new Vector3(0, 1, 0);
        var orbit = Spawn<CameraOrbit>("Camera", o => { o.target = target; o.transform.rotation = Quaternion.Euler(-10, 0, 0); });
        Host.SetAxis("Mouse X", 1f);
        Host.Frame(0.1f);
        // Mouse X 1 over one 0.1 s frame yaws the camera to 12° at 10 units from the target. The
        // starting pitch of -10° reads as 350.
        Assert.Equal(10f, Vector3.Distance(orbit.transform.position, target.position), 3);
        Assert.Equal(12f, orbit.transform.eulerAngles.y, 3);
        Assert.Equal(350f, orbit.transform.eulerAngles.x, 3);

        Host.SetAxis("Mouse X", 0f);
        Host.SetAxis("Mouse Y", 10f);
        Host.SetAxis("Mouse ScrollWheel", 100f);
        Host.Frame(0.1f);
        // Mouse Y 10 pitches a further 10°, to 340. Scroll 100 drives the distance to its lower
        // limit of 3, and the camera sits at target + rotation × (0, 0, -distance).
        Assert.Equal(340f, orbit.transform.eulerAngles.x, 3);
        Assert.Equal(3f, orbit.distance);
        Near(orbit.transform.rotation * new Vector3(0, 0, -3) + target.position, orbit.transform.position);
    }

    [Fact]
    public void The_camera_rolls_about_its_forward_axis_clockwise_until_stopped()
    {
        var roll = Spawn<CameraRoll>("Camera", r => r.transform.rotation = Quaternion.Euler(0, 90, 0));
        Host.Run(1f, 0.1f);
        Near(Vector3.right, roll.transform.forward);
        // Starting at yaw 90, forward stays +x while z rolls to 330 after 1 s, a clockwise turn of
        // 30°.
        Assert.Equal(330f, roll.transform.eulerAngles.z, 2);

        roll.StopRoll();
        Host.Run(1f, 0.1f);
        Assert.Equal(330f, roll.transform.eulerAngles.z, 2);

        // ToggleRoll resumes the roll, and 0.5 s counter-clockwise turns it back 15°, to 345.
        roll.ToggleRoll();
        roll.clockwise = false;
        Host.Run(0.5f, 0.1f);
        Assert.Equal(345f, roll.transform.eulerAngles.z, 2);
    }
}
