/*
 * Builds a player avatar for the offline battle test by downloading its parts from asset bundles
 * and attaching them to this object. ChangePc starts a coroutine that sets a busy flag, runs
 * ChangePlayerRig to completion and then clears the flag. The rig is built in a fixed order: body
 * first, since it supplies the attachment slots and the animator, then head, hair, melee weapon
 * and gauntlet. Each part waits for its bundle by polling once per frame. A missing body, head or
 * hair entry, a failed download start, or a null body asset stops the build at that point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OfflineBattleAvatar : BattleAvatar 
{
    private bool isChangingPlayerAvatar;

    /// <summary>
    /// False while a rig change runs and until a body has given the avatar an animator. It stays
    /// false if the first body load stops early.
    /// </summary>
    public bool Ready
    {
        get { return !isChangingPlayerAvatar && characterAnim != null; }
    }
    
    void Update()
    {
    }

    public override void ChangePc(AvatarConfig avatarConfig)
    {
        StartCoroutine(ChangePCAvatarCoroutine(avatarConfig));
    }

    private IEnumerator ChangePCAvatarCoroutine(AvatarConfig avatarConfig)
    {
        // The flag is cleared afterwards even when ChangePlayerRig stops early, because yield
        // break only ends the inner coroutine.
        isChangingPlayerAvatar = true;
        
        Debug.Log("Changing PC Avatar");
        
        yield return StartCoroutine(ChangePlayerRig(avatarConfig));

        Debug.Log("PC Avatar changed successfully");
        isChangingPlayerAvatar = false;
    }

    private IEnumerator ChangePlayerRig(AvatarConfig avatarConfig)
    {
        Debug.Log("Changing Player Rig");

        // Without a body entry nothing is loaded at all. Every later part is placed using slots
        // found on the body.
        if(!avatarConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Body))
            yield break;
        
        var bodyItemKey = avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Body].ItemKey;

        var bodyKey = Item.ItemDefn.CreateMediaBundleKey(bodyItemKey, true, avatarConfig.gender);
        // A false return from StartDownload ends the whole build and skips every later part.
        if(!Bundles.BundleManager.Instance.StartDownload(bodyKey, Requests.RequestType.Default))
            yield break;
        
        // Waits, checking once per frame, until the bundle reports the asset downloaded.
        while(!Bundles.BundleManager.Instance.IsAssetDownloaded(bodyKey))
            yield return null;
        
        var bodyGO = Bundles.BundleManager.Instance.GetSingleAsset<GameObject>(bodyKey);
        if(bodyGO == null)
            yield break;
        
        // The body and its direct children take this object's layer. Deeper descendants are not
        // touched by this loop.
        bodyGO.layer = gameObject.layer;

        foreach (Transform child in bodyGO.transform )
        {
            child.gameObject.layer = bodyGO.layer;
        }
        
        // Parenting keeps the world transform, so the local position and rotation are zeroed to
        // put the body at this avatar's origin.
        bodyGO.transform.parent = transform;
        bodyGO.transform.localPosition = Vector3.zero;
        bodyGO.transform.localRotation = Quaternion.identity;
        
        // Slots from any earlier body are cleared before ExtractAttachSlots runs on the new one.
        // The head, hair and weapon steps below then index attachmentSlots.
        attachmentSlots.Clear();
        ExtractAttachSlots(bodyGO.gameObject);
        // The animator goes on the body object itself. Once it is set, Ready can become true when
        // the coroutine finishes.
        characterAnim = bodyGO.AddComponent<CharacterAnimator>();
        AssignAnimator();

        if(!avatarConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Head))
            yield break;
        
        var headItemKey = avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Head].ItemKey;

        // Head and hair keys are built with the gender. The melee and gauntlet keys below are
        // built without it.
        var headKey = Item.ItemDefn.CreateMediaBundleKey(headItemKey, true, avatarConfig.gender);
        if (!Bundles.BundleManager.Instance.StartDownload(headKey, Requests.RequestType.Default))
            yield break;

        while(!Bundles.BundleManager.Instance.IsAssetDownloaded(headKey))
            yield return null;
        
        var headObject = SpawnItemAtSlot(headKey, attachmentSlots[AttachmentSlot.Head]);

        // The head is turned 90° about local Z after SpawnItemAtSlot places it. ExtractAttachSlots
        // then also runs on the head before the hair step looks up its slot.
        headObject.transform.localEulerAngles = new Vector3(0, 0, 90);
        ExtractAttachSlots(headObject);
        
        if (!avatarConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Hair))
            yield break;

        var hairItemKey = avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Hair].ItemKey;

        var hairKey = Item.ItemDefn.CreateMediaBundleKey(hairItemKey, true, avatarConfig.gender);
        if (!Bundles.BundleManager.Instance.StartDownload(hairKey, Requests.RequestType.Default))
            yield break;

        while (!Bundles.BundleManager.Instance.IsAssetDownloaded(hairKey))
            yield return null;

        var hairGO = SpawnItemAtSlot(hairKey, attachmentSlots[AttachmentSlot.Hair]);
        // Hair uses rotation (0, 90, 90), unlike the (0, 0, 90) of the head and weapons.
        hairGO.transform.localEulerAngles = new Vector3(0, 90, 90);

        // Melee and gauntlet are optional and also skip a null entry. They are reached only after
        // hair has loaded.
        if (avatarConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Melee) && avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Melee] != null)
        {
            var meleeWeaponKey = avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Melee].ItemKey;

            var meleeKey = Item.ItemDefn.CreateMediaBundleKey(meleeWeaponKey, false);
            if (!Bundles.BundleManager.Instance.StartDownload(meleeKey, Requests.RequestType.Default))
                yield break;

            while (!Bundles.BundleManager.Instance.IsAssetDownloaded(meleeKey))
                yield return null;

            GameObject primaryWeaponGO = SpawnItemAtSlot(meleeKey, attachmentSlots[AttachmentSlot.PrimaryWeapon]);
            primaryWeaponGO.transform.localEulerAngles = new Vector3(0, 0, 90);

            AssignWeaponBindPoints(primaryWeaponGO, bindPoints.Weapon);

            // A melee key whose first three characters are PST also gets SpawnItemAtSlot called
            // with the same key for the offhand slot, bound to the offhand bind point. Substring
            // needs the key to be at least three characters long.
            if (meleeWeaponKey.Substring(0, 3) == "PST")
            {
                GameObject offHandWeaponGO = SpawnItemAtSlot(meleeKey, attachmentSlots[AttachmentSlot.OffhandWeapon]);
                offHandWeaponGO.transform.localEulerAngles = new Vector3(0, 0, 90);
                AssignWeaponBindPoints(offHandWeaponGO, bindPoints.Offhand);
            }
        }

        if (avatarConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Gauntlet) && avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Gauntlet] != null)
        {
            var gauntletItemKey = avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Gauntlet].ItemKey;

            var gauntletKey = Item.ItemDefn.CreateMediaBundleKey(gauntletItemKey, false);
            if (!Bundles.BundleManager.Instance.StartDownload(gauntletKey, Requests.RequestType.Default))
                yield break;

            while (!Bundles.BundleManager.Instance.IsAssetDownloaded(gauntletKey))
                yield return null;

            GameObject gauntletGO = SpawnItemAtSlot(gauntletKey, attachmentSlots[AttachmentSlot.Gauntlet]);
            gauntletGO.transform.localEulerAngles = new Vector3(0, 0, 90);
            // The gauntlet binds to the same weapon bind point as a melee weapon.
            AssignWeaponBindPoints(gauntletGO, bindPoints.Weapon);
        }
    }
    

    /// <summary>
    /// Gets the asset for key from the bundle manager, parents it under slot and calls Reset on its
    /// transform. Callers apply their own rotation afterwards, and every caller here first waits
    /// for IsAssetDownloaded.
    /// </summary>
    public GameObject SpawnItemAtSlot(Bundles.BundleKey key, Transform slot)
    {
        var obj = Bundles.BundleManager.Instance.GetSingleAsset<GameObject>(key);
        obj.transform.parent = slot;
        obj.transform.Reset();
        return obj;
    }
}
