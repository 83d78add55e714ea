/*
 * Checks that the room camera keeps a fixed offset from the player, that a shake moves it by up to
 * the shake amount and settles within a second, and that BlendToTarget reaches the shot's position
 * and field of view by the end of its switch time.
 */
using InteractionSystem.Actions;
using UnityEngine;
using Xunit;

public class J09_RoomCameraTests : EngineTest
{
    [Fact]
    public void J09_CameraFollowsThePlayerBlendsToAShotAndShakes()
    {
        RoomHost.EnterDefaultRoom();
        ExplorableRoomCamera cam = ExplorableRoomLogic.instance.playerCamera;
        LocalPlayer player = ExplorableRoomLogic.instance.localPlayer;
        Transform mark = new GameObject("Mark").transform;
        mark.position = new Vector3(-4, 0, 6);

        player.SnapToTarget(mark);
        EngineStandIn.Tick(GameBoot.Frame);
        // The expected place is defaultDistance back from the player along the camera's forward
        // direction rotated by defaultEuler.
        Vector3 follow = player.position - Quaternion.Euler(cam.defaultEuler) * Vector3.forward * cam.defaultDistance;
        Assert.True(Vector3.Distance(follow, cam.transform.position) < 0.01f);

        // a shake moves it off by at most its amount, then dies down
        cam.ShakeCamera(0.5f, 0.3f, 1f);
        EngineStandIn.Tick(GameBoot.Frame);
        // The lower bound proves the shake moved the camera at all, and the upper bound is the 0.3
        // amount.
        Assert.InRange(Vector3.Distance(follow, cam.transform.position), 0.0001f, 0.3f);
        EngineStandIn.Run(1f);
        Assert.True(Vector3.Distance(follow, cam.transform.position) < 0.01f);

        // a dialogue shot: blends to its position over its switch time
        Transform shot = new GameObject("Shot").transform;
        shot.position = new Vector3(10, 5, 10);
        cam.BlendToTarget(new CutsceneCameraSettings { PositionTarget = shot, TimeToSwitch = 0.5f, FOVTarget = 30 });
        // 0.6 s is just past the 0.5 s switch time, so the blend must already be complete.
        EngineStandIn.Run(0.6f);
        Assert.True(Vector3.Distance(shot.position, cam.transform.position) < 0.01f);
        Assert.Equal(30f, cam.cam.fieldOfView, 2);
    }
}
