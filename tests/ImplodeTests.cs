/*
 * Exercises SceneImplodeExplode end to end. A trigger pulls each eligible renderer to the focal
 * point and shrinks it, then throws it back past its start and settles it. During the run,
 * animators, Cinemachine cameras and rigidbodies are held, a temporary Volume is added and the
 * camera moves. The tests check that everything taken is handed back whether the run ends
 * normally, has no settle time, or is cut short by destroying the effect. They also check which
 * renderers are left out.
 */
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class ImplodeTests : SceneTest
{
    [Fact]
    public void Renderers_implode_to_the_focal_point_then_settle_back_and_everything_is_restored()
    {
        var camera = Spawn<Camera>("Main Camera", c => { c.tag = "MainCamera"; c.transform.position = new Vector3(0, 0, -10); });
        // The CinemachineCamera must be disabled during the run and enabled again after it.
        var vcam = camera.gameObject.AddComponent<CinemachineCamera>();
        var rock = Spawn<MeshRenderer>("Rock", r => r.transform.position = new Vector3(4, 0, 0));
        var animator = rock.gameObject.AddComponent<Animator>();
        var body = rock.gameObject.AddComponent<Rigidbody>();
        var atom = new GameObject("MAtom");
        // The electron sits under an object named MAtom. It keeps its position but still shrinks,
        // unlike the rock, which travels to the origin.
        var electron = Spawn<MeshRenderer>("Electron", r => r.transform.position = new Vector3(0, 3, 1), atom.transform);
        var effect = Spawn<SceneImplodeExplode>("Effect");
        Host.Frame(0.05f);

        // Space starts the run, and 1.3 s in 0.05 s steps reaches the imploded state.
        Host.PressKey(KeyCode.Space);
        Host.Run(1.3f, 0.05f);
        // With no focal point assigned, the rock ends at the world origin, scaled to 0.03.
        Near(Vector3.zero, rock.transform.position);
        Near(Vector3.one * 0.03f, rock.transform.localScale);
        Near(new Vector3(0, 3, 1), electron.transform.position);
        Near(Vector3.one * 0.03f, electron.transform.localScale);
        Assert.False(animator.enabled || vcam.enabled);
        Assert.True(body.isKinematic);
        Assert.Equal(RigidbodyConstraints.FreezeAll, body.constraints);
        // A Volume whose name starts with "[Temp]" exists during the run, and the camera has left
        // (0, 0, -10).
        Assert.Contains(Object.FindObjectsOfType<Volume>(), v => v.name.StartsWith("[Temp]"));
        Assert.NotEqual(new Vector3(0, 0, -10), camera.transform.position);

        // Thrown out past the start by explodeOvershoot plus up to explodeRandomness, then settled;
        // the camera goes back from its peak without a jump.
        float farthest = 0f, cameraStep = 0f;
        // 40 frames of 0.05 s cover 2 s of explode and settle. The loop tracks the rock's farthest
        // x beyond its start at 4 and the camera's largest move in a single frame.
        for (int i = 0; i < 40; i++)
        {
            var before = camera.transform.position;
            Host.Frame(0.05f);
            farthest = Mathf.Max(farthest, rock.transform.position.x - 4f);
            cameraStep = Mathf.Max(cameraStep, (camera.transform.position - before).magnitude);
        }
        // Overshoot must land between 0.49 and 0.86 units. A largest camera step under 1 unit
        // shows there is no jump back from the peak.
        Assert.InRange(farthest, 0.49f, 0.86f);
        Assert.InRange(cameraStep, 0.1f, 1f);

        // Half a second more finishes settling. Position, scale, animator, camera component,
        // physics, property block, Volume, camera pose and a field of view of 60 must all be back.
        Host.Run(0.5f, 0.05f);
        Near(new Vector3(4, 0, 0), rock.transform.position);
        Near(Vector3.one, rock.transform.localScale);
        Near(Vector3.one, electron.transform.localScale);
        Assert.True(animator.enabled && vcam.enabled);
        Assert.False(body.isKinematic);
        Assert.Equal(RigidbodyConstraints.None, body.constraints);
        Assert.False(rock.HasPropertyBlock());
        Assert.Empty(Object.FindObjectsOfType<Volume>());
        Near(new Vector3(0, 0, -10), camera.transform.position);
        Assert.Equal(Quaternion.identity.eulerAngles, camera.transform.eulerAngles);
        Assert.Equal(60f, camera.fieldOfView);
    }

    [Fact]
    public void Shared_overrides_come_back_a_destroyed_object_is_skipped_and_a_run_cut_short_gives_back_what_it_took()
    {
        var camera = Spawn<Camera>("Main Camera", c => { c.tag = "MainCamera"; c.transform.position = new Vector3(0, 0, -10); });
        var crate = Spawn<MeshRenderer>("Crate", r => r.transform.position = new Vector3(4, 0, 0));
        var lid = Spawn<MeshRenderer>("Lid", r => r.transform.localPosition = Vector3.up, crate.transform);
        var animator = lid.gameObject.AddComponent<Animator>();
        var body = lid.gameObject.AddComponent<Rigidbody>();
        var debris = Spawn<MeshRenderer>("Debris", r => r.transform.position = new Vector3(-3, 0, 0));
        // settleDuration 0 tests the path with no settle. The debris is destroyed after the first
        // frame, so its entry must be skipped.
        var effect = Spawn<SceneImplodeExplode>("Effect", e => e.settleDuration = 0f);
        Host.Frame(0.05f);
        Object.Destroy(debris.gameObject);
        Host.Frame(0.05f);

        // Both items hold the lid's Animator and Rigidbody; with no settle they still end at the start.
        effect.Trigger();
        Host.Run(3f, 0.05f);
        // No logged line may start with "Exception", despite the destroyed debris and the lid
        // components shared by two items.
        Assert.DoesNotContain(logs, l => l.StartsWith("Exception"));
        Near(new Vector3(4, 0, 0), crate.transform.position);
        Near(new Vector3(4, 1, 0), lid.transform.position);
        Assert.True(animator.enabled);
        Assert.False(body.isKinematic);
        Assert.Empty(Object.FindObjectsOfType<Volume>());

        // Setting triggerNow starts a run and is cleared. Mid-run the lid's animator is off.
        effect.triggerNow = true;
        Host.Run(0.5f, 0.05f);
        Assert.False(effect.triggerNow || animator.enabled);
        // Destroying the effect mid-run must, within one frame, restore the animator, constraints
        // and camera and remove the Volume.
        Object.Destroy(effect.gameObject);
        Host.Frame(0.05f);
        Assert.True(animator.enabled);
        Assert.Equal(RigidbodyConstraints.None, body.constraints);
        Assert.Empty(Object.FindObjectsOfType<Volume>());
        Near(new Vector3(0, 0, -10), camera.transform.position);
    }

    [Fact]
    public void Only_enabled_renderers_outside_the_focal_point_and_excluded_layers_are_moved()
    {
        var focal = new GameObject("Focal");
        focal.transform.position = new Vector3(0, 0, 5);
        // A renderer parented under the focal point is not moved.
        var child = Spawn<MeshRenderer>("On focal", r => r.transform.localPosition = Vector3.right, focal.transform);
        var hidden = Spawn<MeshRenderer>("Disabled", r => { r.enabled = false; r.transform.position = Vector3.up; });
        // 1 << 3 in excludedLayers leaves layer 3 out. The disabled renderer above is skipped too.
        var layered = Spawn<MeshRenderer>("Layered", r => { r.gameObject.layer = 3; r.transform.position = Vector3.up; });
        var moved = Spawn<MeshRenderer>("Moved", r => r.transform.position = new Vector3(0, 0, 8));
        var effect = Spawn<SceneImplodeExplode>("Effect", e => { e.focalPoint = focal.transform; e.excludedLayers = 1 << 3; e.triggerNow = true; });

        Host.Run(1.3f, 0.05f);
        Assert.False(effect.triggerNow);
        Near(focal.transform.position, moved.transform.position);
        Near(new Vector3(1, 0, 5), child.transform.position);
        Near(Vector3.up, hidden.transform.position);
        Near(Vector3.up, layered.transform.position);
        // Only the moved renderer carries a property block.
        Assert.True(moved.HasPropertyBlock());

        // A trigger during a run waits for the run to end.
        effect.Trigger();
        effect.triggerNow = true;
        Host.Run(1f, 0.05f);
        // After 1 s the new trigger is still pending. After another second it has started and been
        // cleared.
        Assert.True(effect.triggerNow);
        Host.Run(1f, 0.05f);
        Assert.False(effect.triggerNow);
    }
}
