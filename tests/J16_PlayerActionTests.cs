/*
 * Covers actions that act on the local player: snapping to a transform and locking, Jasper's intro
 * splash after a click on him, getting on and off a mine cart, and a player animation whose clip
 * has zero length. Each test waits with RunUntil on player or UI state, because these effects do
 * not land within a fixed number of frames.
 */
using InteractionSystem.Actions;
using InteractionSystem.Triggers;
using UnityEngine;
using Xunit;

public class J16_PlayerActionTests : EngineTest
{
    [Fact]
    public void J16_PlayerActionsSnapTheLocalPlayerAndLockIt()
    {
        InteractionTest.EnterRoom();
        var seat = new GameObject("Seat").transform;
        seat.position = new Vector3(-3, 0, 5);
        seat.eulerAngles = new Vector3(0, 90, 0);
        var press = InteractionTest.AddTrigger<TriggerGUIPress>();
        press.IsDown = true;
        var snap = press.gameObject.AddComponent<ActionPlayerSnapTo>();
        snap.target = seat;
        snap.lockPlayer = true;

        UICamera.Notify(press.gameObject, "OnPress", true);
        LocalPlayer player = ExplorableRoomLogic.instance.localPlayer;
        // IsLocked is the sign that the snap action has run; one more frame is ticked before the
        // transform is read.
        GameBoot.RunUntil(() => player.IsLocked);
        EngineStandIn.Tick(GameBoot.Frame);

        Assert.Equal(seat.position, player.transform.position);
        // The y angle is compared to 2 decimal places, because it is read back from a
        // floating-point rotation.
        Assert.Equal(90f, player.transform.eulerAngles.y, 2);
    }

    [Fact]
    public void J16_AClickOnJasperShowsHisIntroSplashWithChatOffUntilItCloses()
    {
        RoomHost.EnterDefaultRoom();
        Prop jasper = ExplorableRoomLogic.instance.FindProp("NPC_Jasper");
        RoomHost.PressAt(jasper.transform.position);

        UINpcSplashPanel splash = null;
        // The assignment inside the lambda keeps the found panel for the asserts that follow; the
        // splash may take up to 10 seconds to appear after the click.
        GameBoot.RunUntil(() => (splash = Object.FindObjectOfType<UINpcSplashPanel>()) != null, 10f);
        Assert.Equal("Jasper", splash.nameLabel.text);
        Assert.Equal("Keeper of the workshop", splash.taglineLabel.text);
        // Chat is off while the splash is up. The next wait needs the panel gone and chat back on
        // within 5 seconds with no further input, so the splash must close on its own.
        Assert.False(GameCore.Instance.ChatEnabled);
        GameBoot.RunUntil(() => Object.FindObjectOfType<UINpcSplashPanel>() == null && GameCore.Instance.ChatEnabled, 5f);
    }

    [Fact]
    public void J16_GettingOffTheMineCartEndsThePlayersSittingPose()
    {
        InteractionTest.EnterRoom();
        var cart = new GameObject("Cart").AddComponent<AW_SplineTools.AW_PathFollower>();
        // ActionMineCartRide.pathFollowerNameId finds this follower by its nameId, "Cart".
        cart.nameId = "Cart";
        var getOn = InteractionTest.AddTrigger<TriggerGUIPress>();
        getOn.IsDown = true;
        getOn.gameObject.AddComponent<ActionMineCartRide>().pathFollowerNameId = "Cart";
        var getOff = InteractionTest.AddTrigger<TriggerGUIPress>();
        getOff.IsDown = true;
        // With ride set to false, this second trigger is the get-off action, and it names no cart.
        getOff.gameObject.AddComponent<ActionMineCartRide>().ride = false;
        LocalPlayer player = ExplorableRoomLogic.instance.localPlayer;
        Animator animator = player.avatar.characterAnim.animator;

        UICamera.Notify(getOn.gameObject, "OnPress", true);
        // Getting on parents the player to the cart's transform and sets the animator's Sitting
        // bool.
        GameBoot.RunUntil(() => player.transform.parent == cart.transform);
        Assert.True(animator.GetBool("Sitting"));

        UICamera.Notify(getOff.gameObject, "OnPress", true);
        // Getting off must unparent and unlock the player, and the assert after it needs Sitting
        // cleared.
        GameBoot.RunUntil(() => player.transform.parent == null && !player.IsLocked);
        Assert.False(animator.GetBool("Sitting"));
    }

    [Fact]
    public void J16_APlayerAnimationWithNoClipLengthFinishesAndTheNextActionRuns()
    {
        InteractionTest.EnterRoom();
        var press = InteractionTest.AddTrigger<TriggerGUIPress>();
        press.IsDown = true;
        // The clip is art, which this repository leaves out; its length was left at 0.
        press.gameObject.AddComponent<ActionPlayPlayerActionAnimation>().animClip = new AnimationClip();
        var give = press.gameObject.AddComponent<ActionGiveItem>();
        give.ItemID = "ITM_Cog";
        give.ShowPlayer = false;
        int cogs = InteractionTest.Count("ITM_Cog");

        UICamera.Notify(press.gameObject, "OnPress", true);
        // A clip with zero length must still count as finished; otherwise the give after it never
        // runs, and this wait fails after 5 seconds.
        GameBoot.RunUntil(() => InteractionTest.Count("ITM_Cog") == cogs + 1, 5f);
    }
}
