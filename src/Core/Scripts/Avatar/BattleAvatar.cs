/*
 * Extends a visual avatar with battle behaviour: passive status effects keyed by type, weapon
 * spawning, battle-state animation and the bind points that effects attach to. Bind points come
 * either from a bind point mapper component, which is then destroyed, or from a search of child
 * transforms by name. Weapon points are read from a mapper on the spawned weapon. Status effects
 * enter the list at once but are only initialised once Ready is true, and removing one before then
 * stops its initialisation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Bundles;
using Requests;
using System.Collections;

public class BattleAvatar : VisualAvatar
{

    #region STATUS EFFECTS
    /// <summary>
    /// An effect is added to this list when its coroutine starts, before any wait, so the duplicate
    /// check in AddPassiveStatusEffect also rejects a type that is still waiting for Ready.
    /// </summary>
    List<PassiveStatusEffect> passiveStatusEffects = new List<PassiveStatusEffect>();
    public void AddPassiveStatusEffect(Battle.StatusEffectType type, bool isPlayer, int roundsLeft)
    {
        //do nothing if this avatar already has the type of particle
        if (passiveStatusEffects.Find(p => p.statusType == type) != null)
            return;

        // roundsLeft only reaches the fallback effect; an effect taken from the mapper is used as
        // stored. A mapper that has no entry for the type gives null, so nothing is added.
        PassiveStatusEffect pse;
        //this is not an npc, so we'll use the fallback status effects defined in the passive status effect mapper
        PassiveStatusEffectMapper mapper = GetComponent<PassiveStatusEffectMapper>();
        if (!mapper)
        {
            pse = PassiveStatusEffect.GetFallback(type, roundsLeft);
        }
        else
        {
            //this is an npc, so search for the correct status type in the mapper
            pse = mapper.passiveStatusEffects.Find(p => p.statusType == type);
        }

        //return if a status effect with the correct type cannot be found
        if (pse == null)
            return;

        StartCoroutine(InitialisePassiveStatusEffectWhenReady(pse, isPlayer));
    }

    IEnumerator InitialisePassiveStatusEffectWhenReady(PassiveStatusEffect pse, bool isPlayer)
    {
        // The effect is added before waiting so that RemovePassiveStatusEffect can drop it in the
        // meantime; the Contains check below then skips initialising it.
        passiveStatusEffects.Add(pse);

        while (!Ready)
            yield return null;

        if (!passiveStatusEffects.Contains(pse))
            yield break;

        StartCoroutine(pse.Initialise(this, isPlayer));
    }

    public void RemovePassiveStatusEffect(Battle.StatusEffectType type, string customTitle = "")
    {
        // FindAll returns an empty list when nothing matches, and the loop then does nothing. The
        // loop walks this separate list, so removing entries from passiveStatusEffects does not
        // disturb it.
        List<PassiveStatusEffect> _matchedPSEs = passiveStatusEffects.FindAll(p => p.statusType == type); // all status effects of this type
        if (_matchedPSEs == null) // if there are none, return
            return;

        foreach (PassiveStatusEffect _statusToRemove in _matchedPSEs) // for all status effects of this type
        {
            _statusToRemove.FinishAndDestroy(); //destroy the status effect
            passiveStatusEffects.Remove(_statusToRemove); //remove it from the list
        }
    }
    #endregion STATUS EFFECTS

    #region WEAPONS

    /// <summary>
    /// Reports the spawned primary-slot object through onComplete once the bundle is cached. When
    /// the item is null, or any of the three attachment slots is missing, it calls onComplete(null)
    /// straight away instead.
    /// </summary>
    public override void HoldItem(Item.ItemDefn item, Action<GameObject> onComplete=null)
    {
        // This stays true only when a bundle load has started. The final check then leaves the
        // callback to the loading path and reports null for every other path.
        bool loading = true;

        if (item == null)
        {
            DropAllWeapons();
            loading = false;
        }
        else
        {
            // Both weapon sets are replaced before any slot check, so the old weapon's points are
            // dropped even when nothing new gets spawned.
            bindPoints.Weapon = new AvatarWeaponBindPoints();
            bindPoints.Offhand = new AvatarWeaponBindPoints();

            if (!attachmentSlots.ContainsKey(AttachmentSlot.PrimaryWeapon)) { loading = false; }
            else if (!attachmentSlots.ContainsKey(AttachmentSlot.OffhandWeapon)) { loading = false; }
            else if (!attachmentSlots.ContainsKey(AttachmentSlot.Gauntlet)) { loading = false; }
            else
            {
                // The key takes the avatar's gender into account only when the item is gendered.
                BundleKey itemKey = Item.ItemDefn.CreateMediaBundleKey(item.key, item.IsGendered, avConfig.gender);

                StartCoroutine(BundleManager.Instance.CacheAndDo(itemKey, delegate {
                    GameObject weaponObj;
                    // A gauntlet spawns in the gauntlet slot but fills the Weapon set, not a set
                    // of its own.
                    if(item.subCategory.Equals(AvatarConfig.EquipableSlots.Gauntlet.ToString()))
                    {
                        weaponObj = SpawnItem(attachmentSlots[AttachmentSlot.Gauntlet], item);
                        AssignWeaponBindPoints(weaponObj, bindPoints.Weapon);
                    }
                    else if(item.subCategory.Equals("Pistol"))
                    {
                        // A pistol spawns one copy in each hand. weaponObj ends up as the primary
                        // copy, so that is the object onComplete receives.
                        weaponObj = SpawnItem(attachmentSlots[AttachmentSlot.OffhandWeapon], item);
                        AssignWeaponBindPoints(weaponObj, bindPoints.Offhand);
                        weaponObj = SpawnItem(attachmentSlots[AttachmentSlot.PrimaryWeapon], item);
                        AssignWeaponBindPoints(weaponObj, bindPoints.Weapon);
                    }
                    else
                    {
                        weaponObj = SpawnItem(attachmentSlots[AttachmentSlot.PrimaryWeapon], item);
                        AssignWeaponBindPoints(weaponObj, bindPoints.Weapon);
                    }

                    if (onComplete != null)
                    {
                        onComplete(weaponObj);
                    }
                }, RequestType.DefaultHighest));
            }
        }
        if (!loading && onComplete != null)
        {
            onComplete(null);
        }
    }

    #endregion WEAPONS

    #region BATTLE_ANIMATION

    /// <summary>
    /// Battle idle is overridden only for models that carry an NPCBattleClipMapper with a clip.
    /// </summary>
    public void EnterBattleState()
    {
        if (!characterAnim) { return; }

        NPCBattleClipMapper b = characterAnim.GetComponent<NPCBattleClipMapper>();
        if (b != null && b.battleIdleClip != null)
        {
            characterAnim.animator.SwitchOverrideAnimation(b.battleIdleClip, "Idle");
        }
        characterAnim.animator.SetTrigger("StartBattle");

        // Fires the trigger a second time after a random delay of 0 to 0.35 seconds. Invoke finds
        // the method by its name, so renaming OffsetBattleAnim stops this second trigger.
        Invoke("OffsetBattleAnim", UnityEngine.Random.Range(0f, 0.35f));
    }

    void OffsetBattleAnim()
    {
        characterAnim.animator.SetTrigger("StartBattle");
    }
    #endregion BATTLE_ANIMATION

    #region BIND_POINTS
    /// <summary>
    /// HoldItem replaces Weapon and Offhand on every non-null item, so any references to the old
    /// weapon sets go stale.
    /// </summary>
    public AvatarBindPoints bindPoints = new AvatarBindPoints();
    public void CreateAnimatorController() //create a new instance of the animator override controller, so it can be modified at runtime without affecting the base override controller in the project folder
    {
        // The direct cast throws InvalidCastException if the current controller is not an
        // AnimatorOverrideController.
        AnimatorOverrideController baseOverrideController = (AnimatorOverrideController)characterAnim.animator.runtimeAnimatorController;

        AnimatorOverrideController animatorOverrideController = new AnimatorOverrideController();
        // The copy wraps the same underlying controller and takes over the base's clip pairs, so
        // later overrides change only this instance.
        animatorOverrideController.runtimeAnimatorController = baseOverrideController.runtimeAnimatorController;
        animatorOverrideController.clips = baseOverrideController.clips;
        animatorOverrideController.name = "(Instance)" + baseOverrideController.name;

        characterAnim.animator.runtimeAnimatorController = animatorOverrideController;
    }
    protected override void AssignAnimator() // new animator controller with the battle locomotion states
    {
        // When this returns early, no bind points are searched for either.
        if (characterAnim == null)
        {
            Debug.LogError("[BATTLE.AVATAR] Character anim on PC was not created properly");
            return;
        }

        // The "as" cast gives null if the resource is missing or has the wrong type.
        characterAnim.animator.runtimeAnimatorController = Resources.Load("Animations/Battle/PlayerBattleOverrideController") as RuntimeAnimatorController;

        SearchForBindPointsAndAssign();
    }
    /// <summary>
    /// Each missing mapper field falls back to the avatar's own transform. Shadow is the exception
    /// and may stay null, and BeneathSlot is always the parent. The mapper is destroyed afterwards,
    /// so its data is read only once.
    /// </summary>
    void AssignBindPointsFromMapperAndDestroyMapper( AvatarBindPointMapper mapper)
    {
        bindPoints.Head = mapper.Head ?? transform;
        bindPoints.Centre = mapper.Centre ?? transform;

        bindPoints.Weapon.WeaponHand = mapper.Weapon ?? transform;
        bindPoints.Offhand.WeaponHand = mapper.Offhand ?? transform;

        bindPoints.Alt_BP_A = mapper.Alt_BP_A ?? transform;
        bindPoints.Alt_BP_B = mapper.Alt_BP_B ?? transform;
        bindPoints.Alt_BP_C = mapper.Alt_BP_C ?? transform;
        bindPoints.BeneathSlot = transform.parent;

        bindPoints.Shadow = mapper.Shadow;

        Destroy(mapper);
    }
    /// <summary>
    /// GetComponentsInChildren includes this transform and its descendants. Because of the null
    /// checks, the first match for each name wins, and points already set are kept. The Alt points
    /// and Shadow are not searched for.
    /// </summary>
    void SearchForBindPointsAndAssign()
    {
        foreach (Transform t in transform.GetComponentsInChildren<Transform>())
        {
            if (bindPoints.Head == null && t.name == "ATTACH_HEAD") { bindPoints.Head = t.transform; }

            if(bindPoints.Centre == null && t.name == "chest")
            {
                bindPoints.Centre = t.transform;
            }

            if(bindPoints.Weapon.WeaponHand == null && t.name == "ATTACH_HAND_WP_EQUIP") { bindPoints.Weapon.WeaponHand = t.transform; }
            if(bindPoints.Offhand.WeaponHand == null && t.name == "hand_L") { bindPoints.Offhand.WeaponHand = t.transform; }
        }

        bindPoints.BeneathSlot = transform.parent;
    }
    /// <summary>
    /// The set changes only if the weapon carries a WeaponBindPointMapper. When it does, WeaponHand
    /// becomes the weapon's own root in place of the hand bone.
    /// </summary>
    protected void AssignWeaponBindPoints(GameObject weapon, AvatarWeaponBindPoints weaponBindPoints)
    {
        if (weapon == null)
            return;

        WeaponBindPointMapper mapper = weapon.GetComponent<WeaponBindPointMapper>();
        if(mapper != null)
        {
            weaponBindPoints.WeaponHand = weapon.transform;

            weaponBindPoints.W_BP_01 = mapper.W_BP_01;
            weaponBindPoints.W_BP_02 = mapper.W_BP_02;
            weaponBindPoints.W_BP_03 = mapper.W_BP_03;
            weaponBindPoints.W_BP_04 = mapper.W_BP_04;
            weaponBindPoints.W_BP_05 = mapper.W_BP_05;

            // Once the mapper is destroyed, later calls on this object find no mapper and leave
            // the set alone.
            Destroy(mapper);
        }
    }

    /// <summary>
    /// Weapon and Offhand always give null here; their transforms can be read from
    /// bindPoints.Weapon and bindPoints.Offhand instead. Enum values without a case throw.
    /// </summary>
    public Transform GetBindPointTransform( Battle.AvatarBindPoint bindPoint )
    {
        switch( bindPoint )
        {
            case Battle.AvatarBindPoint.Head:
                return bindPoints.Head;
            case Battle.AvatarBindPoint.Centre:
                return bindPoints.Centre;
            case Battle.AvatarBindPoint.Weapon:
                return null;
            case Battle.AvatarBindPoint.Offhand:
                return null;
            case Battle.AvatarBindPoint.Alt_BP_A:
                return bindPoints.Alt_BP_A;
            case Battle.AvatarBindPoint.Alt_BP_B:
                return bindPoints.Alt_BP_B;
            case Battle.AvatarBindPoint.Alt_BP_C:
                return bindPoints.Alt_BP_C;
            case Battle.AvatarBindPoint.Shadow:
                return bindPoints.Shadow;
            case Battle.AvatarBindPoint.BeneathSlot:
                return bindPoints.BeneathSlot;

            default:
                throw new System.ArgumentOutOfRangeException("bindPoint");
        }
    }
    
    protected override void CreateNpcFromBundle(BundleKey key)
    {
        base.CreateNpcFromBundle(key);
        // With no character model, the bind points are left as they were.
        if (characterAnim == null)
        {
            return;
        }

        NPCAssignBindPoints();
    }

    /// <summary>
    /// A mapper on the character model is preferred over the name search. Then any
    /// WeaponBindPointMapper on the model itself fills the Weapon set.
    /// </summary>
    public void NPCAssignBindPoints()
    {
        AvatarBindPointMapper mapper = characterAnim.gameObject.GetComponent<AvatarBindPointMapper>();
        if (mapper == null)
        {
            NPCSearchForBindPointsAndAssign();
        }
        else
        {
            AssignBindPointsFromMapperAndDestroyMapper(mapper);
        }

        AssignWeaponBindPoints(characterAnim.gameObject, bindPoints.Weapon);
    }

    /// <summary>
    /// This is the same name search as for a player avatar, except that BeneathSlot is not set.
    /// </summary>
    void NPCSearchForBindPointsAndAssign()
    {
        foreach (Transform t in transform.GetComponentsInChildren<Transform>())
        {
            if (bindPoints.Head == null && t.name == "ATTACH_HEAD") { bindPoints.Head = t.transform; }

            if (bindPoints.Centre == null && t.name == "chest")
            {
                bindPoints.Centre = t.transform;
            }

            if (bindPoints.Weapon.WeaponHand == null && t.name == "ATTACH_HAND_WP_EQUIP") { bindPoints.Weapon.WeaponHand = t.transform; }

            if (bindPoints.Offhand.WeaponHand == null && t.name == "hand_L") { bindPoints.Offhand.WeaponHand = t.transform; }
        }
    }
    #endregion BIND_POINTS
}
