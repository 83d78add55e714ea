/*
 * Player actions that change equipment and control: giving the avatar an item to hold, locking or
 * unlocking the local player, stopping its movement, and dropping all weapons. Each reads the
 * local player from the current room when it runs.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;
using InteractionSystem;
using InteractionSystem.Manager;
using InteractionSystem.Triggers;
using Item;
using UnityEngine.SceneManagement;

[CutsceneItemAttribute("Player", "AvatarEquipItem", CutsceneItemGenre.ActionItem)]
public class ActionPlayerEquipItem : global::InteractionSystem.Actions.Action
{
    public string UseItemKey;
    public bool HoldUsedItem;

    protected override void DoActionImpl(InteractionContext context)
    {
        LocalPlayer player = ExplorableRoomLogic.instance.localPlayer;

        // Under a use-item trigger, the used item's key replaces UseItemKey and stays stored, so
        // later runs of this action hold that item.
        if (HoldUsedItem && context.trigger is TriggerUseItem)
        {
            Debug.Log("USEITEMKEY " + context.item.defn.key);
            UseItemKey = context.item.defn.key;
        }

        ItemDefn item = ItemManager.Instance.GetItemDefinition(UseItemKey);
        // A key with no definition ends the action without equipping anything.
        if (item == null) return;
        player.avatar.HoldItem(item);
    }
}

[CutsceneItemAttribute("Player", "Lock", CutsceneItemGenre.ActionItem)]
public class ActionPlayerLock : global::InteractionSystem.Actions.Action
{
    public bool IsLocked = true;

    private LocalPlayer player
    {
        get
        {
            return ExplorableRoomLogic.instance.localPlayer;
        }
    }

    protected override void DoActionImpl (InteractionContext context)
    {
        // IsLocked true calls Lock and false calls Unlock; nothing toggles based on the current
        // state.
        if(IsLocked)
        {
            player.Lock();
        }
        else
        {
            player.Unlock();
        }
    }
}

[CutsceneItemAttribute("Player", "Stop", CutsceneItemGenre.ActionItem)]
public class ActionPlayerStop : global::InteractionSystem.Actions.Action
{
    private LocalPlayer player
    {
        get
        {
            return ExplorableRoomLogic.instance.localPlayer;
        }
    }

    protected override void DoActionImpl (InteractionContext context)
    {
        player.StopAvatar();
    }
}

[CutsceneItemAttribute("Player", "AvatarUnequipItems", CutsceneItemGenre.ActionItem)]
public class ActionPlayerUnequipItem : global::InteractionSystem.Actions.Action
{

    protected override void DoActionImpl (InteractionContext context)
    {
        // Unequips by dropping all weapons on the local avatar; this action has no settings.
        ExplorableRoomLogic.instance.localPlayer.avatar.DropAllWeapons();
    }
}
