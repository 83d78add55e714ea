/*
 * A cutscene is built by hand under a new lever state, and it must play inside that state change's
 * user transaction. The cutscene's timed hide and its camera attachment take effect while the
 * transaction is still open and the state is not yet sent. The state goes to the server only when
 * the cutscene has run, after which it must be Inactive.
 */
using CinemaDirector;
using UnityEngine;
using Xunit;

public class J18_CutsceneTests : EngineTest
{
    /// <summary>
    /// Creates a GameObject with the given name under parent and returns the new component, so each
    /// hierarchy below is built one child at a time.
    /// </summary>
    static T Add<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        return go.AddComponent<T>();
    }

    [Fact]
    public void J18_StateCutscenePlaysInsideItsTransactionAndThePropLeavesIt()
    {
        Prop lever = InteractionTest.EnterRoom();
        var crate = new GameObject("Crate");
        var cutscene = Add<Cutscene>("Cutscene", lever.stateMachine.transform);
        var camera = Add<ActorTrackGroup>("CameraGroup", cutscene.transform);
        camera.Actor = new GameObject("CutsceneCamera").transform;
        Add<AttachToLocalPlayer>("Attach", camera.transform).offset = new Vector3(0, 2, -4);
        var hide = Add<ActionSetActiveGameObject>("Hide", cutscene.transform);
        hide.Target = crate;
        hide.state = false;
        // The hide fires one second into the cutscene, and the first wait ends when it does.
        hide.Firetime = 1f;
        var show = Add<PropState>("Show", lever.stateMachine.transform);
        // The cutscene moves under the new state, becomes its cutscene, and the state joins the
        // machine's states list so ChangeState("Show") can name it.
        cutscene.transform.parent = show.transform;
        show.cutscene = cutscene;
        lever.stateMachine.states.Add(show);

        lever.ChangeState("Show");
        var transactions = Requests.RequestManager.Instance.UserTransactionStack;
        GameBoot.RunUntil(() => !crate.activeSelf);
        Assert.True(transactions.HasTransactionInProgress);
        Assert.False(InteractionTest.Sent("UPDATE_USER_TRANSACTION", "state=\"Show\""));
        // AttachToLocalPlayer must have parented the camera actor to the local player's transform.
        Assert.Equal(ExplorableRoomLogic.instance.localPlayer.transform, camera.Actor.parent);

        GameBoot.RunUntil(() => InteractionTest.Sent("UPDATE_USER_TRANSACTION", "state=\"Show\""));
        Assert.Equal(CutsceneState.Inactive, cutscene.State);
    }
}
