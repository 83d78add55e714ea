using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Bundles;
using Item;
using Requests;

/// <summary>
/// The actual entity that represents the player in the game world
/// </summary>
public class VisualAvatar : AvatarBase
{
    #region CLASSES

    // Represents actions that can be performed to this avatar
    // We could also feed an animation clip instead of signaling a state
    // An animation controller override for this can be specified but its optional
    public class AvatarAction
    {
        public RuntimeAnimatorController customController = null;
        public WeaponStance customStance = WeaponStance.CustomAction;
        public string customTrigger = "";
        public System.Action actionDelegate = null;
        public ItemDefn customHolding = null;
        public float customTime = 0;
        public float jumpValue = -1;
        public bool jumpingAction = false;
        protected IEnumerator coroutine = null;
        protected Dictionary<string, System.Action> eventListeners = new Dictionary<string, System.Action>();

        public void Reset()
        {
            actionDelegate = null;
            coroutine = null;
        }

        /// <summary>
        /// Creates the DoAction coroutine on the first call and then advances it once per call. A
        /// false result means the action has finished, and Update then drops it. Reset clears the
        /// coroutine, so the next call starts the action again from the beginning.
        /// </summary>
        public bool MoveNext(VisualAvatar target)
        {
            if (coroutine == null)
                coroutine = DoAction(target);
            return coroutine.MoveNext();
        }

        public void AddAnimationEventListener(string eventName, System.Action eventDelegate)
        {
            // Dictionary.Add throws if the same event name is added twice.
            eventListeners.Add(eventName, eventDelegate);
        }


        public IEnumerator DoAction(VisualAvatar target)
        {

            if (actionDelegate != null)
                target.characterAnim.AddListener("DoAction", actionDelegate);

            // Rest of the event listeners
            foreach (var key in eventListeners.Keys)
            {
                target.characterAnim.AddListener(key, eventListeners[key]);
            }

            // Swap controller for the player's if one is specified
            if (customController != null)
            {
                // The controller swap waits until a rig exists.
                while (target.characterAnim == null)
                    yield return 0;

                target.characterAnim.animator.runtimeAnimatorController = customController;
                target.currentStance = WeaponStance.CustomAction;
            }


            // Spawn any special items needed
            if (customHolding != null)
            {
                // HoldItem always calls back. It calls with null right away when nothing can be
                // held, or later once the bundle is cached. The trigger below therefore fires only
                // after the held item is in the hand.
                bool waiting = true;
                target.HoldItem(customHolding, (GameObject go) => waiting = false);
                while (waiting)
                    yield return null;
            }

            //  If we're going to trigger something, do it
            if (!string.IsNullOrEmpty(customTrigger))
            {
                target.characterAnim.animator.SetTrigger(customTrigger);
            }

            // If we're performing a simple timed action, wait until that time has passed
            if (customTime > 0)
            {
                // Time.time is scaled game time. For example, with customTime 2 started at 10.0,
                // the wait ends on the first frame where Time.time is at least 12.0.
                float startTime = Time.time;

                while (Time.time - startTime < customTime)
                {
                    yield return 0;
                }
            }
            // If we signaled an action, wait until we get off of it
            else
            {
                // With no custom time, the action lasts until the base layer reaches a state
                // tagged "FinishAction" or is in a transition whose user name is "FinishedAction".
                // Nothing else ends this loop, so the animator controller must provide one of
                // these exits.
                Animator anim = target.characterAnim.animator;
                while (true)
                {
                    // If we're in a custom finish action state from the animator, we're done
                    if (anim.GetCurrentAnimatorStateInfo(0).IsTag("FinishAction"))
                        break;

                    // If we're transitioning into or out of this action from/to another state through a finish action, we're done
                    if (anim.IsInTransition(0))
                    {
                        if (anim.GetAnimatorTransitionInfo(0).IsUserName("FinishedAction"))
                        {
                            break;
                        }
                    }

                    // If there is a jumping value specified save it here so that it doesn't reset when we leave the jumping state
                    if (jumpingAction)
                    {
                        // This is overwritten every frame the action runs. The value kept is the
                        // last one read before the finish state, so it survives after the animator
                        // leaves the jumping state.
                        jumpValue = anim.GetFloat("JumpingTime");

                    }


                    yield return 0;
                }
            }

            // Drop any special items we were holding
            target.HoldItem(null, null);

            // Clear animation event listeners registered to the character
            target.characterAnim.ClearListeners();

            // Reassign controller
            target.AssignAnimator();
        }
    }
    #endregion

    #region NESTED DEFINITIONS

    public enum AttachmentSlot
    {
        Hair,
        Mask,
        Hat,
        Gauntlet,
        PrimaryWeapon,
        OffhandWeapon,

        Head,   // The player's face

        // Hidden Weapon Mounts
        Holster_Ranged_Small,
        Holster_Melee_Small,
        Holster_Ranged_Big,
        Holster_Melee_Big,

        Body  // for technical director bodies that have 3 sub bodies
    };


    public enum HatHair
    {
        None,
        Full,
        FullNo,
        Half,
        HalfNo,
        No,
        NoNo
    }
    #endregion


    //
    // Setup Stuff
    //

    // Attachment points for clothing / items
    // Key values that the SWF will be using for attachment names
    private static string attachmentName = "ATTACH_";

    /// <summary>
    /// Keys are the parts of transform names after the "ATTACH_" prefix. Body has no entry, so
    /// ExtractAttachSlots never stores a Body slot.
    /// </summary>
    protected static Dictionary<string, AttachmentSlot> NameToSlot = new Dictionary<string, AttachmentSlot> {
            { "HEAD", AttachmentSlot.Head },
            { "HAT", AttachmentSlot.Hat },
            { "MASK", AttachmentSlot.Mask },
            { "HAIR", AttachmentSlot.Hair },
            { "GAUNTLETS_EQUIP", AttachmentSlot.Gauntlet },
            { "HAND_WP_EQUIP", AttachmentSlot.PrimaryWeapon },
            { "HAND_WP_EQUIP_L", AttachmentSlot.OffhandWeapon },

            { "MEL_LARGE_HOLD", AttachmentSlot.Holster_Melee_Big },
            { "RNG_LARGE_HOLD", AttachmentSlot.Holster_Ranged_Big },
            { "RNG_SMALL_HOLD", AttachmentSlot.Holster_Ranged_Small },
            { "MEL_SMALL_HOLD", AttachmentSlot.Holster_Melee_Small }
        };

    // A dictionary specifically for values stored inside itemDefn categories
    protected static Dictionary<string, AttachmentSlot> SubcategoryToHolster = new Dictionary<string, AttachmentSlot> {
            { "MEL_LRG", AttachmentSlot.Holster_Melee_Big },
            { "RNG_LRG", AttachmentSlot.Holster_Ranged_Big },
            { "RNG_SML", AttachmentSlot.Holster_Ranged_Small },
            { "MEL_SML", AttachmentSlot.Holster_Melee_Small }
    };

    /// <summary>
    /// Maps the equipable slots that ChangeCharacterStaticItems spawns to their attach points.
    /// </summary>
    protected static Dictionary<AvatarConfig.EquipableSlots, AttachmentSlot> ItemToSimpleSlot = new Dictionary<AvatarConfig.EquipableSlots, AttachmentSlot>() {
        { AvatarConfig.EquipableSlots.Hat, AttachmentSlot.Hat },
        { AvatarConfig.EquipableSlots.Gauntlet, AttachmentSlot.Gauntlet },
        { AvatarConfig.EquipableSlots.Hair, AttachmentSlot.Hair },
        { AvatarConfig.EquipableSlots.Mask, AttachmentSlot.Mask }
    };

    public readonly GameEvent<float> OnPcDownloadProgressChange = new GameEvent<float>();


    //
    // Public Data
    //
    public FootStepHandler footStepHandler;
    public CharacterAnimator characterAnim;
    public bool Ready
    {
        get { return !IsChangingAvatar && characterAnim != null; }
    }
    /// <summary>
    /// Starts with an empty handler, so raising the event needs no null check.
    /// </summary>
    public event SpeedUpdateHandler OnSpeedUpdate = (a) => { };
    public Vector3 animationDeltaPosition
    {
        get
        {
            if (characterAnim == null)
                return Vector3.zero;

            return characterAnim.animationDeltaPosition;
        }
    }
    public Quaternion animationDeltaRotation
    {
        get
        {
            if (characterAnim == null)
                return Quaternion.identity;

            return characterAnim.animationDeltaRotation;
        }
    }


    //
    // Public Query
    //
    public Transform ReturnAttachmentPoint(AttachmentSlot a)
    {
        // Body is resolved as the first skinned mesh whose renderer name does not start with
        // "AVT". If there is no such mesh, the lookup below returns null, because Body is never
        // stored in attachmentSlots.
        if (a == AttachmentSlot.Body)
        {
            //special case for body
            //skinned mesh renderers - excluding EYES and AVATAR geo
            foreach (SkinnedMeshRenderer smr in this.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (!smr.gameObject.GetComponent<Renderer>().name.StartsWith("AVT"))
                {
                    return smr.gameObject.transform;
                }
            }
        }

        if (!attachmentSlots.ContainsKey(a))
            return null;

        return attachmentSlots[a];
    }

    public Renderer ReturnRenderer(AttachmentSlot a)
    {
        Transform attachPoint = ReturnAttachmentPoint(a);
        if (attachPoint != null)
            return attachPoint.GetComponentInChildren<Renderer>();
        else
            Debug.LogWarning("No renderer registred for " + a);
        return null;
    }

    /// <summary>
    /// Using explicit colors instead of a string now
    /// </summary>
    /// <param name="r"></param>
    /// <param name="primaryColor"></param>
    /// <param name="secondaryColor"></param>
    private void SetColorOfAvatarMaterial(Renderer r, Color primaryColor, Color secondaryColor)
    {
        if (r == null)
        {
            Debug.Log("Renderer = null");
            return;
        }

        foreach (Material m in r.materials)
        {
            // _Color2 and _Color3 hold the primary and secondary item colors, matching the body
            // coloring in ChangePcRig. Reading r.materials gives this renderer its own material
            // instances.
            m.SetColor("_Color2", primaryColor);
            m.SetColor("_Color3", secondaryColor);
        }
    }

    public void SetColorOfAvatarMaterial(AttachmentSlot attachmentSlot, Renderer r, Color selectedColor, Color selectedColor2)
    {
        if (r == null)
            r = ReturnRenderer(attachmentSlot);

        if (r != null)
        {
            SetColorOfAvatarMaterial(r, selectedColor, selectedColor2);
        }

    }

    public void SetColorOfAvatarMaterial(AttachmentSlot attachmentSlot, Color selectedColor, Color selectedColor2)
    {
        Renderer r = ReturnRenderer(attachmentSlot);
        if (r != null)
        {
            SetColorOfAvatarMaterial(attachmentSlot, r, selectedColor, selectedColor2);
            return;
        }
        Debug.LogWarning("Renderer is null for slot " + attachmentSlot);
    }


    public bool IsRunning
    {
        get
        {
            // A Speed parameter above 0.5 counts as running.
            return characterAnim != null && characterAnim.animator != null && characterAnim.animator.GetFloat("Speed") > 0.5f;
        }
    }

    private bool IsChangingAvatar
    {
        get
        {
            return this.changingNpc || this.changingPc;
        }
    }

    public string avatarConfig { get { return this.configString; } }


    //
    // Avatar Actions
    //
    public AvatarAction action
    {
        get
        {
            return currentAction;
        }
        set
        {
            // The new action replaces the current one without finishing it. The replaced action's
            // closing steps (drop items, clear listeners, reassign controller) do not run.
            if (currentAction != null)
                Debug.LogWarning("Already performing an action! - skipping ");

            currentAction = value;
        }
    }
    protected AvatarAction currentAction = null;


    // NOTE: Spawned here instead of the LogicAvatar so that displaying players whose logic isn't running - shared quests, will work
    private void Update()
    {
        // No avatar, return
        if (string.IsNullOrEmpty(this.configString))
            return;

        // A running action takes priority. A pending rig change waits until the action has
        // finished.
        if (currentAction != null)
        {
            if (currentAction.MoveNext(this) == false)
                currentAction = null;

            return;
        }
        else if (this.changingPc)
        {
            //If this is our Avatar we need to create the character rig
            float downloadProgress;
            bool downloadFailed;
            bool bundlesReady = this.avConfig.IsConfigBundlesReady(out downloadProgress, out downloadFailed);
            // On failure the body falls back to its default item and the change restarts. ChangePc
            // sets changingPc again, so this branch keeps polling the new downloads.
            if (downloadFailed)
            {
                Debug.LogError("[VisualAvatar] Encountered error while getting config bundles ready, resetting body: " + avConfig);
                avConfig.ResetItemToDefault(AvatarConfig.EquipableSlots.Body);
                ChangePc(avConfig);
                return;
            }
            if (!bundlesReady)
            {
                // Fired every frame while bundles are pending. A final value of 1 is fired once
                // the rig has been rebuilt.
                OnPcDownloadProgressChange.Fire(downloadProgress);
                return;
            }
            // The property block is static and shared by every avatar. It is created here before
            // ChangePcRig and ChangeCharacterStaticItems use it, and it is cleared before each
            // use.
            if (mpb == null)
            {
                mpb = new MaterialPropertyBlock();
            }

            // Save normalized time for avatar change
            float normalizedTime = 0;
            AnimatorStateInfo baseLayerInfo = new AnimatorStateInfo();
            if (characterAnim && characterAnim.animator)
            {
                baseLayerInfo = characterAnim.animator.GetCurrentAnimatorStateInfo(0);
                // Keeps only the position inside the current loop. For example, 3.25 loops in
                // becomes 0.25, so the new rig resumes at the same phase.
                normalizedTime = baseLayerInfo.normalizedTime % 1f;
            }

            // The order matters. The rig rebuild creates characterAnim and the attachment slots.
            // The controller is then assigned to that new animator. Static items need the slots
            // that the rebuild has just collected.
            ChangePcRig();
            AssignAnimator();
            ChangeCharacterStaticItems();

            //Restore normalized time for avatar change
            if (baseLayerInfo.nameHash > 0)
            {
                if (characterAnim && characterAnim.animator)
                {
                    characterAnim.animator.Play(baseLayerInfo.nameHash, 0, normalizedTime);
                }
            }

            this.changingPc = false;
            OnPcDownloadProgressChange.Fire(1f);
        }
    }


    //
    // Change Stuff
    //
    private void UpdateColorsOfClothing(Dictionary<AvatarConfig.EquipableSlots, UserItem> itemSlots)
    {

        foreach (KeyValuePair<AvatarConfig.EquipableSlots, UserItem> _avConfig in itemSlots)
        {
            UserItem userItem = _avConfig.Value;
            if (userItem.defn.category != ItemCategory.Clothes)
                return;

            if (!ColorHelper.CheckIfItemHasColor(_avConfig.Value))
                return; // No color set here

            List<Color> primaryAndSecondaryColors = ColorHelper.GetColorFromItemDefn(userItem);
            Color primaryColor = primaryAndSecondaryColors[0];
            Color secondaryColor = primaryAndSecondaryColors[1];

            switch (userItem.defn.subCategory)
            {
                case "Hat":
                    SetColorOfAvatarMaterial(ReturnRenderer(AttachmentSlot.Hat), primaryColor, secondaryColor);
                    break;
                case "Mask":
                    SetColorOfAvatarMaterial(ReturnRenderer(AttachmentSlot.Mask), primaryColor, secondaryColor);
                    break;
                case "Body":
                    SetColorOfAvatarMaterial(ReturnRenderer(AttachmentSlot.Body), primaryColor, secondaryColor);
                    break;
            }

        }

    }

    public void ChangeNpc(string mediaBundleInnerKey)
    {
        // Empty keys, keys equal to the current one, and keys without the "Bundle:" prefix are
        // ignored. The prefix is stripped before the bundle key is built, so "Bundle:Guard"
        // becomes "Guard".
        if (string.IsNullOrEmpty(mediaBundleInnerKey) || mediaBundleInnerKey == this.configString)
            return;

        if (!mediaBundleInnerKey.StartsWith("Bundle:", StringComparison.InvariantCulture))
        {
            return;
        }
        // StartCoroutine runs up to the first yield right away, so changingNpc is already true
        // when configString is set.
        StartCoroutine(CreateNpcFromBundleCoroutine(mediaBundleInnerKey.Substring("Bundle:".Length)));
        configString = mediaBundleInnerKey;
    }

    public void ChangePc(string avatarXml, bool downloadBundlesAsync = false)
    {
        // The same XML with an already parsed config is a no-op. Otherwise Update finishes the
        // change once the bundles are ready.
        if (avatarXml == this.configString && avConfig != null)
            return;

        this.configString = avatarXml;
        avConfig = AvatarConfig.ParseConfig(configString);

        this.changingPc = true;
        avConfig.DownloadConfigBundles(downloadBundlesAsync);
    }

    /// <summary>
    /// This is not the best way to change outfits.
    /// You may want to set AvatarConfig.itemSlots if you want to change the item, or call ChangePC(xml) if you have the xml on hand.
    /// That's mostly for NPC's or other specialized avatars
    /// </summary>
    public virtual void ChangePc(AvatarConfig newConfig)
    {
        avConfig = newConfig;
        // The string is regenerated from the config so that later ChangePc(string) calls compare
        // against it.
        configString = newConfig.ToString();
        this.changingPc = true;
        this.avConfig.DownloadConfigBundles(false);
    }

    /// <summary>
    /// Make the character visible or not visible.
    /// </summary>
    public bool Visible
    {
        get
        {
            if (characterAnim != null && characterAnim.gameObject.activeSelf == true)
                return true;

            return false;
        }
        set
        {
            if (characterAnim)
            {
                characterAnim.gameObject.SetActive(value);
            }
        }
    }

    protected virtual void AssignAnimator()
    {
        // Virtual so subclasses can choose the controller. SetAnimator always assigns this
        // default.
        characterAnim.animator.runtimeAnimatorController = Resources.Load("Animations/PlayerOverrideAnimator") as RuntimeAnimatorController;
    }

    public void SetAnimator()
    {
        characterAnim.animator.runtimeAnimatorController = Resources.Load("Animations/PlayerOverrideAnimator") as RuntimeAnimatorController;
    }

    // A shared property block so we don't have to keep creating new ones for each call
    protected static MaterialPropertyBlock mpb = null;


    /// <summary>
    /// The actual model to be spawned, this also sets variables from the avatar xml
    /// </summary>
    protected void ChangePcRig()
    {
        // A body item is required. Without one the current rig is left as it is.
        if (!avConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Body))
        {
            Debug.LogError("[VisualAvatar] No body config set, can't change player rig");
            return;
        }

        // The footstep handler lives on the rig object that is about to be destroyed. Its sound
        // type is copied here and applied to the new handler at the end.
        SoundEffectsManager.FootStepSoundType storedFootStepSoundType = SoundEffectsManager.FootStepSoundType.blank;
        if (this.characterAnim != null)
        {
            if (this.footStepHandler != null)
            {
                storedFootStepSoundType = this.footStepHandler.footStepSoundType;
            }
            Destroy(characterAnim.gameObject);
        }

        UserItem userItem = avConfig.itemSlots[AvatarConfig.EquipableSlots.Body];
        BundleKey key = ItemDefn.CreateMediaBundleKey(userItem.defn.key, userItem.defn.IsGendered, avConfig.gender);
        var spawnedObj = BundleManager.Instance.GetSingleAsset<GameObject>(key);

        if (spawnedObj == null)
        {
            Debug.LogError("[VisualAvatar] Player rig was null, make sure the following bundle is downloaded before changing rig: " + key);
            return;
        }

        spawnedObj.layer = this.gameObject.layer;

        // This only visits direct children. Deeper objects in the rig keep their own layer.
        foreach (Transform t in spawnedObj.transform)
        {
            t.gameObject.layer = spawnedObj.layer;
        }

        // Set colors on default assets if specified
        mpb.Clear();
        if (spawnedObj != null)
        {
            foreach (Renderer r in spawnedObj.GetComponentsInChildren<Renderer>())
            {
                foreach (Material m in r.materials)
                {
                    // The body shader receives "sb" in _Color1 and "sh" in _Color4. The head block
                    // below maps "sh" to _Color2 instead.
                    if (avConfig.characterColors.colors.ContainsKey("sb"))
                        m.SetColor("_Color1", avConfig.characterColors.colors["sb"]);

                    if (avConfig.characterColors.colors.ContainsKey("sh"))
                        m.SetColor("_Color4", avConfig.characterColors.colors["sh"]);

                    if (ColorHelper.CheckIfItemHasColor(userItem))
                    {
                        List<Color> primaryAndSecondaryColors = ColorHelper.GetColorFromUserItem(userItem);
                        Debug.Log("*** setting color one " + userItem.ItemKey + " " + primaryAndSecondaryColors[0]);
                        Debug.Log("*** setting color two "+userItem.ItemKey+" "+primaryAndSecondaryColors[1]);
                        m.SetColor("_Color2", primaryAndSecondaryColors[0]);
                        m.SetColor("_Color3", primaryAndSecondaryColors[1]);
                    }
                }
            }
            spawnedObj.transform.parent = this.transform;
            spawnedObj.transform.localPosition = Vector3.zero;
            spawnedObj.transform.localRotation = Quaternion.identity;
        }

        // The old slots point into the destroyed rig, so they are rebuilt from the new one.
        attachmentSlots.Clear();
        ExtractAttachSlots(spawnedObj.gameObject);

        characterAnim = spawnedObj.AddComponent<CharacterAnimator>();

        locomotion = new Locomotion(characterAnim.animator);

        //EYES
        headSlot = null;
        // The head prefab is spawned into the head slot and colored through the shared property
        // block. Its own attach points are then merged into attachmentSlots, and they overwrite
        // any body entries with the same slot. Head is removed afterwards so that only headSlot
        // refers to it.
        if (attachmentSlots.TryGetValue(AttachmentSlot.Head, out headSlot))
        {
            // First change the Head. Since we need to color the eyes according to the Color values stored in the main body prefab
            if (avConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Head))
            {
                GameObject eyesObject = SpawnItem(headSlot, avConfig.itemSlots[AvatarConfig.EquipableSlots.Head].defn);

                // A property block sets colors per renderer without touching the materials. The
                // body, in contrast, writes colors into its materials directly.
                mpb.Clear();

                if (avConfig.characterColors.colors.ContainsKey("sb"))
                    mpb.SetColor("_Color1", avConfig.characterColors.colors["sb"]);

                if (avConfig.characterColors.colors.ContainsKey("sh"))
                    mpb.SetColor("_Color2", avConfig.characterColors.colors["sh"]);

                if (avConfig.characterColors.colors.ContainsKey("eye"))
                    mpb.SetColor("_Color3", avConfig.characterColors.colors["eye"]);

                if (avConfig.characterColors.colors.ContainsKey("lb"))
                    mpb.SetColor("_Color4", avConfig.characterColors.colors["lb"]);

                if (avConfig.characterColors.colors.ContainsKey("hb"))
                    mpb.SetColor("_EyeBrow", avConfig.characterColors.colors["hb"]);


                foreach (Renderer r in eyesObject.GetComponentsInChildren<Renderer>())
                {
                    r.SetPropertyBlock(mpb);
                }

                ExtractAttachSlots(eyesObject);
            }

            attachmentSlots.Remove(AttachmentSlot.Head);
        }

        // Add footstep sound component
        footStepHandler = this.characterAnim.gameObject.AddComponent<FootStepHandler>();
        footStepHandler.footStepSoundType = storedFootStepSoundType;
    }

    /// <summary>
    /// Also directly from the avatar xml.
    /// </summary>
    private void ChangeCharacterStaticItems()
    {
        // There are SIX hair options in effect
        // Hair = full head of hair, Full
        // Half hat hair = hair sticks out a bit but still covers stuff, Half
        // No hair = nothing is spawned here, No
        // Pirate hat, big long hair, no sideburns, HatHair.FullNo
        // or Beanie style hat, short hair, can see sideburns, HalfNo
        // or Astro Hat style, no hair, see sideburns, HatNoHair.NoNo


        bool spawnFullHatHair = true;
        bool spawnHalfHatHair = false;
        bool spawnBaseHair = true;

        if (avConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Hat))
        {
            XMLNode clothNode = avConfig.itemSlots[AvatarConfig.EquipableSlots.Hat].defn.details.GetFirstNodeOfType("cloth");
            if (clothNode != null)
            {
                //Check for hat hair attribute
                string hathair = clothNode.GetAttribute("hathair");
                if (!String.IsNullOrEmpty(hathair))
                {
                    // Enum.Parse is case sensitive and throws on a name that is not a HatHair
                    // member. Resulting flags: Full means full hair plus base; FullNo means full
                    // hair only; Half means half hair plus base; HalfNo means half hair only; No
                    // means base only; NoNo and None mean neither. With no hat or no attribute,
                    // both full hair and base are used.
                    HatHair hatStyle = (HatHair)Enum.Parse(typeof(HatHair), hathair);

                    spawnFullHatHair = hatStyle.Equals(HatHair.Full) || hatStyle.Equals(HatHair.FullNo);
                    spawnHalfHatHair = hatStyle.Equals(HatHair.Half) || hatStyle.Equals(HatHair.HalfNo);
                    spawnBaseHair = hatStyle.Equals(HatHair.Full) || hatStyle.Equals(HatHair.Half) || hatStyle.Equals(HatHair.No);
                }
            }
        }


        // Change all the static body items
        AttachmentSlot slot;
        Transform attachSlot;
        foreach (var itemSlot in avConfig.itemSlots)
        {
            // We don't handle spawning other player's equipped weapons here because it's done during battle
            // We don't spawn the body here because it's spawned above to work around story dialog mode rendering issues
            if (ItemToSimpleSlot.TryGetValue(itemSlot.Key, out slot) == false
                || attachmentSlots.TryGetValue(slot, out attachSlot) == false)
                continue;

            GameObject spawnedItem = null;
            if (slot == AttachmentSlot.Hair)
            {
                if (spawnFullHatHair)
                {
                    //Handle spawning of full height
                    spawnedItem = SpawnSubItem(attachSlot, itemSlot.Value.defn, "HAIR_DEF");
                }
                else if (spawnHalfHatHair)
                {
                    //Handle spawning of half hair for half height
                    spawnedItem = SpawnSubItem(attachSlot, itemSlot.Value.defn, "HAIR_FIT");
                }

                // Do some mpb coloring if spawned item exists
                if (spawnedItem != null)
                {
                    mpb.Clear();

                    if (avConfig.characterColors.colors.ContainsKey("hb"))
                    {
                        mpb.SetColor("_Color1", avConfig.characterColors.colors["hb"]);
                    }
                    if (avConfig.characterColors.colors.ContainsKey("ha"))
                    {
                        mpb.SetColor("_Color2", avConfig.characterColors.colors["ha"]);
                    }
                    if (avConfig.characterColors.colors.ContainsKey("hh"))
                    {
                        mpb.SetColor("_Color3", avConfig.characterColors.colors["hh"]);
                    }

                    foreach (Renderer r in spawnedItem.GetComponentsInChildren<Renderer>())
                    {
                        r.SetPropertyBlock(mpb);
                    }
                }

            }
            else if (slot == AttachmentSlot.Mask)
            {
                // The Mask slot is spawned only when spawnBaseHair is set by the hat's hathair
                // value.
                if (spawnBaseHair)
                {
                    SpawnItem(attachSlot, itemSlot.Value.defn);
                    if (ColorHelper.CheckIfItemHasColor(itemSlot.Value)
                        && itemSlot.Value.defn.subCategory == "Mask")
                    {
                        Debug.Log("Coloring Mask: " + ColorHelper.GetColorFromUserItem(itemSlot.Value)[0]);
                        SetColorOfAvatarMaterial(AttachmentSlot.Mask,
                            ColorHelper.GetColorFromUserItem(itemSlot.Value)[0],
                            ColorHelper.GetColorFromUserItem(itemSlot.Value)[1]
                        );
                    }
                }
            }
            else
            {
                SpawnItem(attachSlot, itemSlot.Value.defn);
                if (ColorHelper.CheckIfItemHasColor(itemSlot.Value)
                    && itemSlot.Value.defn.category == ItemCategory.Clothes)
                {
                    Color c1 = ColorHelper.GetColorFromUserItem(itemSlot.Value)[0];
                    Color c2 = ColorHelper.GetColorFromUserItem(itemSlot.Value)[1];
                    if (itemSlot.Value.defn.subCategory == "Hat")
                    {
                        SetColorOfAvatarMaterial(AttachmentSlot.Hat, c1, c2);
                    }

                    if (itemSlot.Value.defn.subCategory == "Mask")
                    {
                        SetColorOfAvatarMaterial(AttachmentSlot.Mask, c1, c2);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Spawns an item on a player's slot, ie gauntlets, weapons and holstered weapons
    /// </summary>
    protected GameObject TrySpawnItem(AttachmentSlot slot, ItemDefn item)
    {
        Transform t;
        if (attachmentSlots.TryGetValue(slot, out t))
        {
            return SpawnItem(t, item);
        }

        return null;
    }

    /// <summary>
    /// Existing children are destroyed first, so a null item just empties the slot;
    /// DropItemFromSlot relies on this. Unity defers Destroy, so the old children remain until the
    /// end of the frame.
    /// </summary>
    protected GameObject SpawnItem(Transform slot, ItemDefn item)
    {
        // Remove any exising attachments
        foreach (Transform t in slot)
        {
            Destroy(t.gameObject);
        }

        if (item == null)
        {
            return null;
        }

        BundleKey key = ItemDefn.CreateMediaBundleKey(item.key, item.IsGendered, avConfig.gender);
        GameObject spawnObj = BundleManager.Instance.GetSingleAsset<GameObject>(key);

        if (!spawnObj)
        {
            return null;
        }
        spawnObj.SetLayerRecursively(this.gameObject.layer);

        //start hack for orientation
        Transform itemTransform = spawnObj.transform;
        itemTransform.transform.parent = slot;
        itemTransform.transform.position = slot.position;
        // Every item gets the same fixed local rotation of 0, 0, 90 degrees at the slot's world
        // position.
        itemTransform.localEulerAngles = new Vector3(0, 0, 90);
        //end hack for orientation

        return spawnObj;
    }


    /// <summary>
    /// Unlike SpawnItem, this sets the layer only on the root and its direct children, and it
    /// dereferences item without a null check. An empty subItemKey keeps all children active.
    /// </summary>
    protected GameObject SpawnSubItem(Transform slot, ItemDefn item, string subItemKey)
    {
        // Remove any exising attachments
        foreach (Transform t in slot)
        {
            Destroy(t.gameObject);
        }

        BundleKey key = ItemDefn.CreateMediaBundleKey(item.key, item.IsGendered, avConfig.gender);

        GameObject spawnObj = BundleManager.Instance.GetSingleAsset<GameObject>(key);

        if (!spawnObj)
            return null;

        // HACK things are only changable in avatar viewer
        spawnObj.layer = this.gameObject.layer;

        //start hack for orientation
        Transform itemTransform = spawnObj.transform;
        itemTransform.transform.parent = slot;
        itemTransform.transform.position = slot.position;
        itemTransform.localEulerAngles = new Vector3(0, 0, 90);
        //end hack for orientation

        // HACK for avatar viewer, should be fine but slower
        if (itemTransform.childCount > 0)
        {
            foreach (Transform child in itemTransform)
            {
                child.gameObject.layer = this.gameObject.layer;
                child.localRotation = Quaternion.identity;
                if (subItemKey != ""
                    && !child.gameObject.name.StartsWith(subItemKey))
                    child.gameObject.SetActive(false);
            }
        }

        return spawnObj;
    }


    /// <summary>
    /// GetComponentsInChildren includes the root itself and skips inactive objects. A name such as
    /// "ATTACH_HAND_WP_EQUIP_L" becomes "HAND_WP_EQUIP_L", which maps to OffhandWeapon. Unknown
    /// suffixes are ignored, and later matches overwrite earlier ones.
    /// </summary>
    protected void ExtractAttachSlots(GameObject root)
    {
        foreach (Transform child in root.GetComponentsInChildren<Transform>())
        {
            if (child.name.StartsWith(attachmentName))
            {
                string slotName = child.name.Substring(attachmentName.Length);
                AttachmentSlot slot;
                if (NameToSlot.TryGetValue(slotName, out slot))
                {
                    attachmentSlots[slot] = child;
                }
            }
        }
    }


    //
    // NPC Methods
    //
    private IEnumerator CreateNpcFromBundleCoroutine(string name)
    {
        // While this is true, Ready is false. The loop below polls every frame with no limit until
        // the bundle is downloaded.
        changingNpc = true;

        BundleKey key = NPCDefn.CreateMediaBundleKey(name);
        BundleManager.Instance.StartDownload(key, RequestType.NPCAvatarBundle, false);

        while (!BundleManager.Instance.IsAssetDownloaded(key))
        {
            yield return null;
        }

        CreateNpcFromBundle(key);
        changingNpc = false;
    }

    protected virtual void CreateNpcFromBundle(BundleKey key)
    {
        GameObject obj = BundleManager.Instance.GetSingleAsset<GameObject>(key);

        if (obj == null)
        {
            Debug.LogError("NPC [" + name + "] did not load from bundle. You may need to rebundle the NPC in the build manager");
            return;
        }

        // The NPC path replaces the rig, slots and locomotion, but it adds no footstep handler and
        // no head items.
        if (this.characterAnim != null)
        {
            Destroy(characterAnim.gameObject);
            locomotion = null;
        }

        obj.layer = this.gameObject.layer;

        foreach (Transform child in obj.GetComponentsInChildren<Transform>())
        {
            child.gameObject.layer = obj.layer;
        }

        obj.transform.parent = this.transform;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localRotation = Quaternion.identity;

        attachmentSlots.Clear();
        ExtractAttachSlots(obj.gameObject);
        characterAnim = obj.AddComponent<CharacterAnimator>();
        locomotion = new Locomotion(characterAnim.animator);
    }

    //
    // OLD Special Item Creation - do we still need to do this or deprecate it?
    //
    /// <summary>
    /// Spawn a visual representation of some item.
    /// </summary>
    public virtual void HoldItem(ItemDefn item, System.Action<GameObject> onComplete = null)
    {
        // Spawning requires both PrimaryWeapon and Gauntlet slots. In every other case onComplete
        // is called with null before this method returns.
        bool spawned = true;
        if (item == null)
        {
            DropAllWeapons();
            spawned = false;
        }
        else if (!attachmentSlots.ContainsKey(AttachmentSlot.PrimaryWeapon))
        {
            spawned = false;
        }
        else if (!attachmentSlots.ContainsKey(AttachmentSlot.Gauntlet))
        {
            spawned = false;
        }
        else
        {
            BundleKey key = ItemDefn.CreateMediaBundleKey(item.key, item.IsGendered, avConfig.gender);
            StartCoroutine(BundleManager.Instance.CacheAndDo(key, delegate
            {
                GameObject spawnObj;

                // Compares against the enum name "Gauntlet".
                if (item.subCategory.Equals(AvatarConfig.EquipableSlots.Gauntlet.ToString()))
                {
                    spawnObj = SpawnItem(attachmentSlots[AttachmentSlot.Gauntlet], item);
                }
                else if (item.subCategory.Equals("Crafting"))
                {
                    // CRAFTING HACK FOR BRING IT AN AXE
                    spawnObj = SpawnItem(attachmentSlots[AttachmentSlot.PrimaryWeapon], item);
                    spawnObj.name = "CraftingHammer";
                }
                else if (item.subCategory.Equals("Pistol"))
                {
                    // Modern day pistol gun play

                    // duel wielded pistols
                    SpawnItem(attachmentSlots[AttachmentSlot.PrimaryWeapon], item);

                    // spawn gauntlets by default
                    spawnObj = SpawnItem(attachmentSlots[AttachmentSlot.Gauntlet], item);
                }
                else
                {
                    spawnObj = SpawnItem(attachmentSlots[AttachmentSlot.PrimaryWeapon], item);
                }

                if (onComplete != null)
                    onComplete(spawnObj);
            }, RequestType.DefaultHighest));
        }

        if (!spawned && onComplete != null)
        {
            onComplete(null);
        }
    }

    public void DropItemFromSlot(AttachmentSlot slot)
    {
        if (!attachmentSlots.ContainsKey(slot))
            return;

        SpawnItem(attachmentSlots[slot].transform, null);
    }

    public void DropAllWeapons()
    {
        DropItemFromSlot(AttachmentSlot.Gauntlet);
        DropItemFromSlot(AttachmentSlot.PrimaryWeapon);
        DropItemFromSlot(AttachmentSlot.OffhandWeapon);
    }


    public void DoLocomotion(float speed, float direction)
    {
        // Does nothing until a rig has created locomotion.
        if (locomotion == null)
            return;


        locomotion.Do(speed, direction);
        OnSpeedUpdate(speed);

    }

    public void PlayAnimation(string animationName, bool queueUntilLoaded = false)
    {
        // Unity's implicit bool is also false for a destroyed rig. When queued, the trigger fires
        // on the first frame a rig exists.
        if (!characterAnim)
        {
            if (queueUntilLoaded)
            {
                StartCoroutine(QueuedPlayAnimationCoroutine(animationName));
            }
            return;
        }

        characterAnim.animator.SetTrigger(animationName);
    }

    public void PlayActionAnimation(AnimationClip animationClip, float blendTime)
    {
        // Action clips play on layer 0 and facial clips on layer 1.
        characterAnim.PlayAnimationClip(animationClip, "Action", "Action", blendTime, 0);
    }

    public void PlayLoopedActionAnimation(AnimationClip animationClip, float blendTime)
    {
        characterAnim.PlayAnimationClip(animationClip, "LoopedAction", "Looped Action", blendTime, 0);
    }

    public void StopLoopedActionAnimation()
    {
        characterAnim.animator.SetTrigger("StopLoopedAction");
    }

    public void PlayFacialAnimation(AnimationClip animationClip, float blendTime)
    {
        characterAnim.PlayAnimationClip(animationClip, "FacialAction", "FacialAction", blendTime, 1);
    }

    public void ResetFacialAnimation()
    {
        // Snaps layer 1 back to "Neutral" with no blend.
        characterAnim.animator.CrossFade("Neutral", 0, 1);
    }

    public void SetAnimatorSpeed(float speed)
    {
        if (!characterAnim)
            return;

        characterAnim.animator.speed = speed;
    }

    public void SetAnimatorBool(string name, bool value)
    {
        if (!characterAnim)
            return;

        characterAnim.animator.SetBool(name, value);
    }

    private IEnumerator QueuedPlayAnimationCoroutine(string animationName)
    {
        while (!characterAnim)
        {
            yield return null;
        }

        characterAnim.animator.SetTrigger(animationName);
    }


    //
    // Private
    //
    // For putting clothing onto our avatar
    protected Dictionary<AttachmentSlot, Transform> attachmentSlots = new Dictionary<AttachmentSlot, Transform>(30);

    // Stores string version of avatar info from avatar
    protected string configString = "";
    protected bool changingPc = false;
    protected bool changingNpc = false;
    private Transform headSlot;
    protected Locomotion locomotion;
    private WeaponStance currentStance;



    protected AvatarConfig avConfig;

    //Current weapon stance.  Determines which overriden animations to use etc..
    public WeaponStance weaponStance
    {
        get
        {
            return this.currentStance;
        }
        set
        {
            if (this.currentStance == value)
                return;

            this.currentStance = value;
        }
    }

    // The current state of the avatar for animations.  Combat states overwrite the default state etc..
    public enum WeaponStance
    {
        Default,
        WieldingRanged,
        WieldingMelee,
        WieldingGaunlet,
        HiddenWeapons,
        CustomAction
    }


    public delegate void SpeedUpdateHandler(float speed);
}
