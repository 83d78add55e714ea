/*
 * Makes the local player's avatar perform a custom action. Each run replaces avatar.action with a
 * new AvatarAction, gives it an animator controller loaded by name from Resources, and can give it
 * an item to hold. The action counts as finished once avatar.action is null again.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;
using InteractionSystem;
using InteractionSystem.Manager;
using InteractionSystem.Triggers;
using Item;

[CutsceneItemAttribute("Player", "AvatarAction", CutsceneItemGenre.ActionItem)]
public class ActionAvatarAction : global::InteractionSystem.Actions.Action
{
    public string ControllerName;
    public string UseItemKey;
    public bool HoldUsedItem;

    protected override void DoActionImpl(InteractionContext context)
    {
        LocalPlayer player = ExplorableRoomLogic.instance.localPlayer;

        player.avatar.action = new VisualAvatar.AvatarAction();
        // With ControllerName "Wave" this loads "Animations/Actions/Wave"; the as-cast leaves
        // customController null if that asset is not a RuntimeAnimatorController.
        player.avatar.action.customController =
            Resources.Load("Animations/Actions/" + ControllerName) as RuntimeAnimatorController;

        if (this.HoldUsedItem && context.trigger is TriggerUseItem)
        {
            Debug.Log("USEITEMKEY " + context.item.defn.key);
            // This overwrites the field, so later runs keep holding this item.
            UseItemKey = context.item.defn.key;
        }

        if (!string.IsNullOrEmpty(UseItemKey))
        {
            Debug.Log("FETCHING " + UseItemKey);
            if (ItemManager.Instance.GetItemDefinition(UseItemKey) != null)
                player.avatar.action.customHolding = ItemManager.Instance.GetItemDefinition(UseItemKey);
            else
                Debug.LogError("Trying to hold an item that doesn't exist: " + UseItemKey);
        }
    }

    public override bool IsFinished
    {
        get
        {
            return ExplorableRoomLogic.instance.localPlayer.avatar.action == null;
        }
    }
}
