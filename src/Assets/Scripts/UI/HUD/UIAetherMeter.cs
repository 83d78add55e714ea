/*
 * Shows the player's aether as a fillable meter and lets them pull aether out onto the cursor and
 * drop it on whatever is under the pointer. While the meter is open, Update moves aether from the
 * vial into cursorAetherAmount at a rising rate and spawns particles that follow the target point.
 * When no mouse button is held, TryGiveAetherCoroutine runs TryGiveAether inside a request
 * transaction. TryGiveAether offers the cursor amount to several kinds of receiver in a fixed
 * order, then FinaliseAetherGiving sends the particles off and empties the cursor.
 * totalAetherAmount, cursorAetherAmount and vialAetherAmount are shared by all of these steps. The
 * total is re-synced from ItemManager 0.9 seconds after each aether change.
 */
using System;
using System.Collections;
using UnityEngine;
using Item;

public class UIAetherMeter : UIHUDElement
{
    [SerializeField] private UIWidget background;
    [SerializeField] private RippleShader ripple;
    [SerializeField] private AethermeterOutParticleController outParticleController;

    public Animator AethermeterAnimator;
    public SocketController socketController;
    private float ShieldExpansionRate = 10f;
    private float ShieldExpansionLevel = 0f;
    /// <summary>
    /// Starting transfer rate in aether per second. BeginCollectingAether copies it into
    /// aetherDepletionSpeedMod, and Update then raises that copy by 3 every second.
    /// </summary>
    public float aetherDepletionSpeed = 5f;

    /// <summary>
    /// Player's aether, clamped to 0..maxAmount when read from ItemManager. cursorAetherAmount is
    /// the part drawn onto the pointer, and vialAetherAmount (total minus cursor) is what the meter
    /// shader displays.
    /// </summary>
    public int totalAetherAmount = 0;
    public float cursorAetherAmount = 0f;
    public float vialAetherAmount = 0f;

    private bool _collectingAether = false;
    /// <summary>
    /// UpdateAetherTarget reads this as a viewport point (0..1 range) rather than a pixel position.
    /// </summary>
    private Vector3 _overrideAetherTarget = Vector3.zero;
    private Vector3 aetherTargetPos;
    /// <summary>
    /// Particles spawned during the current drag. Update adds at most one per frame until the count
    /// reaches cursorAetherAmount * aetherParticleMultiplier; with a multiplier of 2 and 5 aether
    /// on the cursor, that allows up to 10.
    /// </summary>
    private int numParticlesOnCursor = 0;
    [SerializeField] private float aetherParticleMultiplier = 2f;
    private float aetherDepletionSpeedMod = 0f;
    
    public delegate void OnCollectAetherUpdate(bool collecting);
    public OnCollectAetherUpdate onCollectAetherUpdate;
    
    public float distance = 0.1f;
    /// <summary>
    /// Copied from the local player in Start. If no room logic exists it stays empty, so the second
    /// raycast in TryGiveAether can never hit anything.
    /// </summary>
    LayerMask layerMask;
    /// <summary>
    /// While true, the meter is held open and Update does not treat a mouse release as the end of
    /// collecting.
    /// </summary>
    bool targetOverride = false;
    public Camera gameCamera;
    
    private const string AetherUseSound = "AetherUse";
    private const string AetherCollectSound = "AetherCollectFromMeter";
    private const string AethermeterOpenSound = "AethermeterOpen";
    private const string AethermeterCloseSound = "AethermeterClose";
    private const string AethermeterMapOpenSound = "AethermeterMapOpen";
    private const string AethermeterMapCloseSound = "AethermeterMapClose";
    /// <summary>
    /// Guards StartCollectAetherAudio so the collect loop and the Dreamweaver effects start only
    /// once per drag.
    /// </summary>
    private bool aetherCollectSoundPlaying;
    
    //Anything that needs to be initialized even if the HUD is hidden goes here.
    void Awake()
    {
        ItemManager.Instance.AetherChangedEvent.Subscribe(OnAetherChange);
    }
    
    private void OnDestroy()
    {
        if (ItemManager.Exists)
        {
            ItemManager.Instance.AetherChangedEvent.Unsubscribe(OnAetherChange);
        }

        // Uses the instant path, which stops the audio directly instead of starting a delayed
        // coroutine on an object that is being destroyed.
        StopAllAetherAudio(true);
    }
    
    protected override void Start()
    {
        // Clamped to 0..maxAmount, so the fill level computed later never goes above 1.
        totalAetherAmount = Mathf.Clamp(ItemManager.Instance.Aether.Count, 0, ItemManager.Instance.Aether.defn.maxAmount);
        gameCamera = UIGamePanelManager.Instance.GetComponentInChildren<Camera>();
        if(ExplorableRoomLogic.instance)
            layerMask = ExplorableRoomLogic.instance.localPlayer.layerMask;
    }
    
    /// <summary>
    /// Creates an empty child placed at the meter's origin and hands ownership to the caller.
    /// </summary>
    public GameObject ProduceGameObject()
    {
        var obj = new GameObject();
        obj.transform.SetParent(transform);
        obj.transform.localPosition = Vector3.zero;
        return obj;
    }

    /// <summary>
    /// Both press and release reopen collecting. After a release no mouse button is held, so the
    /// next Update immediately starts the give step.
    /// </summary>
    public void OnPress(bool isMouseDown)
    {
        BeginCollectingAether();
        
        if (isMouseDown)
        {
            PlayAethermeterOpenSounds();
        }
        else
        {
            PlayAethermeterCloseSounds();
        }
    }

    IEnumerator SetAetherCoroutine(int amount, float delay)
    {
        yield return new WaitForSeconds(delay);
        SetAetherImpl(amount);
    }

    /// <summary>
    /// Pixel position of the background's centre, or zero when there is no background.
    /// FinaliseAetherGiving uses it as the point particles return to when nobody takes the aether.
    /// </summary>
    public Vector2 CalculateScreenSpaceCoords()
    {
        if (background == null) { return Vector2.zero; }

        var camera = NGUITools.FindCameraForLayer(background.gameObject.layer);
        return camera.WorldToScreenPoint(background.transform.position);
    }

    public GameObject GetBackground()
    {
        if (background == null) { return null; }
        return background.gameObject;
    }

    /// <summary>
    /// Bypasses ItemManager. The shader reads vialAetherAmount, which only picks up this value on
    /// the next Update.
    /// </summary>
    public void DebugSetAether(int amount)
    {
        totalAetherAmount = amount;
        RefreshAetherShader();
    }

    private void OnAetherChange(int newAmount)
    {
        // The 0.9 second delay lets the meter change lag behind the event.
        SetAether(newAmount, 0.9f);
    }

    private void SetAether(int amount, float delay = 0f)
    {
        // A delay of roughly zero applies immediately without starting a coroutine.
        if (Mathf.Abs(delay) < Mathf.Epsilon)
        {
            SetAetherImpl(amount);
        }
        else
        {
            StartCoroutine(SetAetherCoroutine(amount, delay));
        }
    }
    
    private void SetAetherImpl(int amount)
    {
        Debug.Log("[AETHER] set aether to " + amount);
        // Ignores amount apart from the log and re-reads the count from ItemManager, so the value
        // current when the delay ends is the one shown.
        totalAetherAmount = Mathf.Clamp(ItemManager.Instance.Aether.Count, 0, ItemManager.Instance.Aether.defn.maxAmount);
        RefreshAetherShader();
    }

    /// <summary>
    /// The setter also drives the Animator's "Open" flag. While the target is overridden, any
    /// attempt to set false is turned into true.
    /// </summary>
    private bool collectingAether
    {
        get { return _collectingAether; }
        set
        {
            if (targetOverride) { value = true; }
            AethermeterAnimator.SetBool("Open", value);
            _collectingAether = value;
        }
    }

    /// <summary>
    /// Resets the transfer rate to its base value on each new drag. The collect sound starts only
    /// when there is aether to move.
    /// </summary>
    public void BeginCollectingAether()
    {
        collectingAether = true;
        aetherDepletionSpeedMod = aetherDepletionSpeed;
        onCollectAetherUpdate?.Invoke(true);
        if (totalAetherAmount > 0)
        {
            StartCollectAetherAudio();
        }
    }

    public void OverrideAetherTarget(Vector3 screenspacePosition)
    {
        // The position is stored for UpdateAetherTarget, which treats it as a viewport coordinate.
        targetOverride = true;
        _overrideAetherTarget = screenspacePosition;
        BeginCollectingAether();
    }

    public void OverrideAetherTarget(bool overrideAetherTarget)
    {
        // Passing false releases the hold. Collecting then ends on the first Update that finds no
        // mouse button down.
        targetOverride = overrideAetherTarget;
    }

    void Update()
    {
        // Refreshed first so the particles aim at this frame's pointer position. vialAetherAmount
        // is then taken from the previous frame's cursor value.
        UpdateAetherTarget();

        vialAetherAmount = totalAetherAmount - cursorAetherAmount;
        if (collectingAether)
        {
            if (!targetOverride && !Input.GetMouseButton(0) && !Input.GetMouseButton(1))
            {
                // The coroutine's code before its first yield runs inside StartCoroutine. That
                // code sets collectingAether to false, so a single release normally starts only
                // one give.
                StartCoroutine(TryGiveAetherCoroutine());
                return;
            }
            // The rate grows linearly, so after t seconds the cursor holds about 5t + 1.5t² with
            // the default speed of 5. After one second that is roughly 6.5 aether, capped at the
            // total below.
            aetherDepletionSpeedMod += Time.deltaTime * 3f;
            cursorAetherAmount += Time.deltaTime * aetherDepletionSpeedMod;
            if (cursorAetherAmount > totalAetherAmount)
            {
                cursorAetherAmount = totalAetherAmount;
            }

            if (vialAetherAmount < 0)
            {
                vialAetherAmount = 0f;
            }

            if (numParticlesOnCursor < cursorAetherAmount * aetherParticleMultiplier)
            {
                if (outParticleController)
                {
                    // Clears particles left from the previous drag before the first new one
                    // appears.
                    if(numParticlesOnCursor == 0)
                        outParticleController.Reset();
                    outParticleController.SpawnParticle();
                }
                numParticlesOnCursor++;
            }

            if (outParticleController)
            {
                outParticleController.UpdateTarget(aetherTargetPos);
            }
        }

        RefreshAetherShader();
    }

    /// <summary>
    /// The camera is looked up lazily, because Start may have found none.
    /// </summary>
    void UpdateAetherTarget()
    {
        if (targetOverride)
        {
            if (gameCamera == null)
                gameCamera = UIGamePanelManager.Instance.theUICamera.GetComponent<Camera>();
            aetherTargetPos = gameCamera.ViewportToWorldPoint(_overrideAetherTarget);
        }
        else
        {
            if (gameCamera == null)
                gameCamera = UIGamePanelManager.Instance.theUICamera.GetComponent<Camera>();
            aetherTargetPos = gameCamera.ScreenToWorldPoint(Input.mousePosition);
            
        }
    }
    
    /// <summary>
    /// Maps the vial fraction to the shader level: empty gives 0 and full gives 1. A partial amount
    /// is squeezed into 0.2..0.9, so 50 of 100 gives 0.2 + 0.5 * 0.7 = 0.55.
    /// </summary>
    private void RefreshAetherShader()
    {
        float level = vialAetherAmount / ItemManager.Instance.Aether.defn.maxAmount;
        if (Mathf.Approximately(level, 0f))
        {
            level = 0f;
        }
        else if (Mathf.Approximately(level, 1.0f))
        {
            level = 1f;
        }
        else
        {
            level = 0.2f + (level * 0.7f);
        }

        ripple.level = level;
    }
    
    /// <summary>
    /// The transaction starts before the give and ends one frame later. If the give throws, the
    /// exception is logged and End still runs, but the cursor and collecting state are left as they
    /// were.
    /// </summary>
    IEnumerator TryGiveAetherCoroutine()
    {
        Requests.RequestManager.Instance.UserTransactionStack.Start(GameCore.Instance.SmartFox, "TryGiveAether", null);
        
        try
        {
            TryGiveAether();
            cursorAetherAmount = 0f;
            collectingAether = false;
            onCollectAetherUpdate?.Invoke(false);
            numParticlesOnCursor = 0;
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        yield return null;
        Requests.RequestManager.Instance.UserTransactionStack.End("TryGiveAether");
    }

    /// <summary>
    /// Offers the cursor aether in order: the hovered UI object, then an object hit by a raycast on
    /// the player's layers plus Default. If neither takes it, the meter's own consumer component is
    /// tried, then a hovered crafting area, then a GreatEngine or Prop hit on the player's layers
    /// alone.
    /// </summary>
    void TryGiveAether()
    {
        GameObject givenToGO = null;
        if (TryGiveAetherToGO(UICamera.hoveredObject))
        {
            givenToGO = UICamera.hoveredObject;
        }

        if (!givenToGO && Camera.main)
        {
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out RaycastHit hit, 100f, layerMask | (1 << LayerMask.NameToLayer("Default"))) && TryGiveAetherToGO(hit.transform.gameObject))
            {
                givenToGO = hit.transform.gameObject;
            }
        }

        if (!givenToGO)
        {
            IAetherConsumerMB consumer = (IAetherConsumerMB) gameObject.GetComponent(typeof(IAetherConsumerMB));
            if (consumer != null)
            {
                var success = false;
                float result;
                consumer.TryConsumeAether(cursorAetherAmount, out result, out success);
                int roundedResult = Mathf.RoundToInt(result);
                // The new total is what the consumer hands back plus the vial. For example, a vial
                // of 40 and a cursor of 10 where 7 is used and 3 returned gives a total of 43.
                totalAetherAmount = Mathf.RoundToInt(roundedResult + vialAetherAmount);
                if (success)
                {
                    // ItemManager is only updated when the consumer reports success, even though
                    // the local total has already changed.
                    ItemManager.Instance.UpdateItem("CUR_Aether", totalAetherAmount);
                }
            }   

            if (UICamera.hoveredObject)
            {
                CraftingArea craftingArea = UICamera.hoveredObject.GetComponent<CraftingArea>();
                if (craftingArea != null)
                {
                    // The crafting area receives its full requirement when the total covers it,
                    // and 0 otherwise. totalAetherAmount is not changed here.
                    if (craftingArea.RequestingAether())
                    {
                        if (craftingArea.AetherRequirement() <= totalAetherAmount)
                        {
                            craftingArea.RecieveAether(craftingArea.AetherRequirement());
                        }
                        else
                        {
                            craftingArea.RecieveAether(0);
                        }

                        givenToGO = UICamera.hoveredObject;
                    }
                    else
                    {
                        Debug.Log("Crafting area not requesting aether");
                    }
                }
            }

            if (!givenToGO)
            {
                if (Camera.main && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 100f, layerMask))
                {
                    if (hit.transform.GetComponent<GreatEngine>())
                    {
                        GreatEngine greatEngine = hit.transform.GetComponent<GreatEngine>();
                        if (greatEngine != null)
                        {
                            // Whatever DonateAether returns is added to the vial, and the result
                            // is pushed to ItemManager without any success check.
                            int donatedAmount = Mathf.RoundToInt(greatEngine.DonateAether(cursorAetherAmount));
                            totalAetherAmount = Mathf.RoundToInt(donatedAmount + vialAetherAmount);
                            int truncatedAetherAmount = Mathf.RoundToInt(totalAetherAmount);
                            ItemManager.Instance.UpdateItem("CUR_Aether", truncatedAetherAmount);
                            
                            cursorAetherAmount = 0f;
                            
                            givenToGO = hit.transform.gameObject;
                        }
                    }

                    else
                    {
                        Prop theProp = hit.transform.GetComponentInParent<Prop>();
                        if (theProp)
                        {
                            Debug.Log("[AETHER] Prop found.");
                            
                            // Every TriggerUseAether in the prop's current state is checked
                            // against the whole total, not just the cursor amount. Each trigger
                            // that can be afforded fires, and that amount becomes the cursor
                            // value.
                            foreach (var trigger in theProp.stateMachine.CurrentState.Triggers)
                            {
                                var useAether = trigger as InteractionSystem.Triggers.TriggerUseAether;
                                if (useAether == null) { continue; }

                                if (totalAetherAmount >= useAether.AmountNeeded)
                                {
                                    var context = new InteractionContext {prop = theProp};
                                    trigger.TriggerActions(context);
                                    cursorAetherAmount = Mathf.RoundToInt(useAether.AmountNeeded);
                                    vialAetherAmount = totalAetherAmount - cursorAetherAmount;
                                    givenToGO = hit.transform.gameObject;
                                }
                                else
                                {
                                    Debug.Log("You need " + useAether.AmountNeeded + " aether to perform this action.");
                                }
                            }
                        }
                    }

                }
                else
                {
                    Debug.Log("[AETHER] Nothing Hit");
                }
            }
        }

        FinaliseAetherGiving(givenToGO);
    }

    /// <summary>
    /// Every consumer component on the object is offered the same cursorAetherAmount. The total is
    /// recomputed after each one that accepts, and the method returns true if any of them accepted.
    /// </summary>
    bool TryGiveAetherToGO(GameObject go)
    {
        if (!go) { return false; }
        var monoBehaviours = go.GetComponents<MonoBehaviour>();
        if (monoBehaviours == null || monoBehaviours.Length == 0) { return false; }

        bool consumedAether = false;
        foreach (var mb in monoBehaviours)
        {
            var consumer = mb as IAetherConsumerMB;
            if (consumer == null) { continue; }
            if (consumer.TryConsumeAether(cursorAetherAmount, out var remainingAether, out var didConsumeAether))
            {
                totalAetherAmount = Mathf.RoundToInt(remainingAether + vialAetherAmount);
                if (didConsumeAether)
                {
                    ItemManager.Instance.UpdateItem("CUR_Aether", totalAetherAmount);
                }
                consumedAether = true;

            }
        }

        return consumedAether;
    }

    /// <summary>
    /// Particles fly to the target if something took the aether, and otherwise back to the meter.
    /// The cursor is emptied in either case.
    /// </summary>
    void FinaliseAetherGiving(GameObject go)
    {
        if (outParticleController != null)
        {
            if (go)
            {
                outParticleController.SuckParticlesIntoPoint(aetherTargetPos);
            }
            else
            {
                // The Vector2 is widened to a Vector3 with z set to 0 before conversion.
                Vector3 usedTarget = gameCamera.ScreenToWorldPoint(CalculateScreenSpaceCoords());
                outParticleController.SuckParticlesIntoPoint(usedTarget);
            }
        }

        if (cursorAetherAmount > 0f || totalAetherAmount > 0f || go)
        {
            StopAllAetherAudio(false);
        }

        cursorAetherAmount = 0f;
    }
    
    /// <summary>
    /// The instant path just stops the collect loop. Otherwise the use sound plays and the loop
    /// stops after a short delay.
    /// </summary>
    private void StopAllAetherAudio(bool instant)
    {
        if (instant)
        {
            StopCollectAetherAudio();
        }
        else
        {
            StartCoroutine(PlayGiveAetherAudio());
        }
    }

    IEnumerator PlayGiveAetherAudio()
    {
        if (AudioService.IsCreated)
        {
            AudioService.Instance.UI.PlayUIAudio(AetherUseSound, 0f);
        }

        // If a new drag has begun within these 0.2 seconds, the collect loop keeps playing.
        yield return new WaitForSeconds(0.2f);

        if (!collectingAether)
        {
            StopCollectAetherAudio();
        }
    }
    
    private void StartCollectAetherAudio()
    {
        if (!aetherCollectSoundPlaying)
        {
            AudioService.Instance.UI.PlayUIAudio(AetherCollectSound, 0f);

            // The Dreamweaver effects start only in the Explorable HUD mode.
            // StopCollectAetherAudio, however, turns them off in any mode whenever the player has
            // that socket.
            if (ItemManager.Instance.PlayerHas(AethermeterSocket.SocketType.Dreamweaver) &&
                UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Explorable)
            {
                ToggleDreamweaverEffects();
            }

            aetherCollectSoundPlaying = true;
        }
    }
    
    private void StopCollectAetherAudio()
    {
        if (AudioService.IsCreated)
        {
            AudioService.Instance.UI.StopUIAudio(AetherCollectSound, 0f);
            if (ItemManager.Exists && ItemManager.Instance.PlayerHas(AethermeterSocket.SocketType.Dreamweaver))
            {
                ToggleDreamweaverEffects(false);
            }
        }

        // Cleared even when no audio service exists, so the next drag can start the sound again.
        aetherCollectSoundPlaying = false;
    }
    
    private void PlayAethermeterOpenSounds()
    {
        AudioService.Instance.UI.PlayUIAudio(AethermeterOpenSound, 0f);

        // Owning the Map socket adds a second sound on top of the open sound.
        if (ItemManager.Instance.PlayerHas(AethermeterSocket.SocketType.Map))
        {
            AudioService.Instance.UI.PlayUIAudio(AethermeterMapOpenSound, 0f);
        }
    }
    
    private void PlayAethermeterCloseSounds()
    {
        AudioService.Instance.UI.PlayUIAudio(AethermeterCloseSound, 0f);
        
        if (ItemManager.Instance.PlayerHas(AethermeterSocket.SocketType.Map))
        {
            AudioService.Instance.UI.PlayUIAudio(AethermeterMapCloseSound, 0f);
        }
    }

    /// <summary>
    /// Passing true turns on the low-pass and reverb music filters and the listener effects.
    /// Passing false removes all four.
    /// </summary>
    private void ToggleDreamweaverEffects(bool effectsOn = true)
    {
        if (effectsOn)
        {
            AudioService.Instance.Music.ToggleMusicFilter(true, MusicManager.MusicFilterType.LowPass);
            AudioService.Instance.Music.ToggleMusicFilter(true, MusicManager.MusicFilterType.DreamweaverReverb);
            AudioService.Instance.ListenerEffects.SetListenerReverbEffect(AudioReverbPreset.Drugged, 500f, 0f);
            AudioService.Instance.ListenerEffects.SetListenerLowPassEffect(1200f);
        }
        else
        {
            AudioService.Instance.Music.ToggleMusicFilter(false, MusicManager.MusicFilterType.LowPass);
            AudioService.Instance.Music.ToggleMusicFilter(false, MusicManager.MusicFilterType.DreamweaverReverb);
            AudioService.Instance.ListenerEffects.StopListenerReverbEffect();
            AudioService.Instance.ListenerEffects.StopListenerLowPassEffect();
        }
    }
    
}
