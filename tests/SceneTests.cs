using System.Linq;
using UnityEngine;
using Xunit;

public class SceneTests
{
    static void Assert3(Vector3 expected, Vector3 actual)
    {
        Assert.Equal(expected.x, actual.x, 3);
        Assert.Equal(expected.y, actual.y, 3);
        Assert.Equal(expected.z, actual.z, 3);
    }

    // Job 10: W pans along the ground, the wheel zooms along the view, a right drag turns the view,
    // and F holds the starting pose until it is pressed again.
    [Fact]
    public void Job10_CameraPansZoomsTurnsAndKeepsAFixedView()
    {
        using (var session = new Session())
        {
            Transform camera = session.scene.mainCamera.transform;
            Vector3 centre = new Vector3(640, 360, 0), start = camera.position;
            Quaternion startRotation = camera.rotation;
            session.Frame(centre);
            session.Frame(centre, KeyCode.W);
            Assert3(start + new Vector3(0, 0, 15 * 0.02f), camera.position);
            session.Frame(centre, KeyCode.LeftShift, KeyCode.S);
            Assert3(start + new Vector3(0, 0, 15 * 0.02f), camera.position);

            Vector3 before = camera.position;
            Input.SetFrame(new KeyCode[0], centre, 0.1f, "");
            Player.RunFrame();
            Assert3(before - camera.forward * 1.5f, camera.position);

            session.Frame(centre, KeyCode.Mouse1);
            session.Frame(centre + new Vector3(100, 40, 0), KeyCode.Mouse1);
            Assert3(new Vector3(50, 50, 0), camera.eulerAngles);
            session.Frame(centre + new Vector3(200, 0, 0));
            Assert3(new Vector3(50, 50, 0), camera.eulerAngles);
            // A release while Shift is held ends the drag too.
            Vector3 forward = camera.forward;
            session.Frame(centre, KeyCode.Mouse1);
            session.Frame(centre, KeyCode.LeftShift);
            session.Frame(centre + new Vector3(100, 0, 0));
            Assert3(forward, camera.forward);

            session.Frame(centre, KeyCode.F);
            session.Frame(centre, KeyCode.W);
            Assert3(start, camera.position);
            Assert3(startRotation.eulerAngles, camera.eulerAngles);
            session.Frame(centre, KeyCode.F);
            session.Frame(centre, KeyCode.D);
            Assert3(start + new Vector3(15 * 0.02f, 0, 0), camera.position);
        }
    }

    // Job 13: the scene's spinner turns 5 degrees a frame, the platform bobs within a unit above
    // its start, and the slime walks a circle of 240 frames.
    [Fact]
    public void Job13_SceneBehavioursSpinBobAndWalk()
    {
        using (var session = new Session())
        {
            Transform spinner = session.scene.roots.Single(r => r.name == "Spinner").transform;
            Transform platform = session.scene.roots.Single(r => r.name == "Platform").transform;
            Transform slime = session.scene.roots.Single(r => r.name == "Slime").transform;
            Vector3 platformStart = platform.position, slimeStart = slime.position;
            for (int frame = 1; frame <= 240; frame++)
            {
                session.Frame();
                Assert.Equal(Mathf.Sin(Time.time - Time.deltaTime) / 2 + 0.5f, platform.position.y - platformStart.y, 4);
                if (frame == 10)
                    Assert.Equal(50, spinner.eulerAngles.y, 3);
                if (frame == 120)
                    Assert.Equal(4 / System.Math.PI, (slime.position - slimeStart).magnitude, 2);
            }
            Assert3(slimeStart, slime.position);
        }
    }
}
