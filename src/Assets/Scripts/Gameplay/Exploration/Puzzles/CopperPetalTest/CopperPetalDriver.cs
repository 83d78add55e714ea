/*
 * Runs a flying-vehicle scene each frame by easing a set of current values toward public targets
 * and pushing them into the scene. Setter methods store a target and, optionally, a new per-second
 * rate or an immediate jump. Update then steps propeller speed, propeller direction, balloon
 * inflation and extra weight toward their targets, clamping on arrival so the HasFinished
 * properties can compare exactly. The eased propeller speed is the shared driver: it spins the
 * propeller bone and scales the fuel shader value, the engine shake, the ground rotation and the
 * audio pitch and volume. Ground depth combines inflation and weight, and audio updates begin only
 * after a coroutine started in Start completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CopperPetalDriver : MonoBehaviour
{
    #region Propeller Speed
    [Header("Propeller Speed")]

    [SerializeField]
    private float maxSpeed = 50;
    [SerializeField]
    private float acceleration = 1;
    [SerializeField]
    private Transform propellerBone;
    /// <summary>
    /// Target propeller speed as a fraction of maxSpeed. A value of 1 spins the bone at 50 degrees
    /// per second with the default maxSpeed.
    /// </summary>
    public float targetSpeedPer;
    /// <summary>
    /// Eased speed that actually drives the visuals and audio. It moves toward targetSpeedPer by
    /// acceleration per second.
    /// </summary>
    private float currentSpeedPer;
    public ParticleSystem speedStream;

    [Header("Race Track")]
    public GameObject raceTrack;
    public GameObject finishLine;

    private void PropellerSpeedUpdate()
    {
        if (propellerBone == null)
        {
            Debug.Log("Propeller Bone Not Assigned");
            return;
        }

        // Step toward the target without overshooting. Clamping to exactly targetSpeedPer is what
        // lets HasFinishedPropAcc use exact equality. Example: current 0.2, target 0.5,
        // acceleration 1 and a 0.016 s frame give 0.216.
        if (currentSpeedPer < targetSpeedPer)
        {
            currentSpeedPer += acceleration * Time.deltaTime;
            if (currentSpeedPer > targetSpeedPer)
            {
                currentSpeedPer = targetSpeedPer;
            }
        }

        if (targetSpeedPer < currentSpeedPer)
        {
            currentSpeedPer -= acceleration * Time.deltaTime;
            if (targetSpeedPer > currentSpeedPer)
            {
                currentSpeedPer = targetSpeedPer;
            }
        }

        // Spins about the bone's local up axis in degrees. At currentSpeedPer 0.5 and maxSpeed 50
        // that is 25 degrees per second.
        propellerBone.Rotate(Vector3.up * (currentSpeedPer * maxSpeed) * Time.deltaTime);

        // The stream plays only while the eased speed is above 0.6 and is stopped at or below it.
        if (currentSpeedPer > 0.6f)
        {
            if (!speedStream.isPlaying)
            {
                speedStream.Play();
            }
        }
        else
        {
            speedStream.Stop();
        }
    }

    /// <summary>
    /// Sets a new speed target, and an acc of zero or less keeps the current acceleration. With
    /// immediate the eased value jumps as well. speedChanging is then raised so AudioUpdate
    /// refreshes pitch and volume on the next frame, even though current already equals target.
    /// </summary>
    public void SetPropellerSpeedPer(float percentage, bool immediate, float acc)
    {
        if (acc > 0f)
        {
            acceleration = acc;
        }
        targetSpeedPer = percentage;
        if (immediate)
        {
            currentSpeedPer = percentage;
            speedChanging = true;
        }
    }

    /// <summary>
    /// True once the eased speed has reached the target. Exact float comparison works because the
    /// update step assigns the target itself on arrival.
    /// </summary>
    public bool HasFinishedPropAcc => currentSpeedPer == targetSpeedPer;
    #endregion

    /// <summary>
    /// Writes the eased speed, doubled, into every collected material as _FuelIntensity, so full
    /// speed gives 2.
    /// </summary>
    private void FuelSpeedUpdate()
    {
        foreach (var mat in allMaterials)
        {
            mat.SetFloat("_FuelIntensity", currentSpeedPer * 2);
        }
    }

    /// <summary>
    /// Shows the race track object. A missing reference is logged and the call does nothing; the
    /// finish-line methods below follow the same pattern.
    /// </summary>
    public void TurnOnRaceTrack()
    {
        if (raceTrack == null)
        {
            Debug.Log("Race Track Transform Missing");
            return;
        }
        raceTrack.gameObject.SetActive(true);
    }

    public void TurnOffRaceTrack()
    {
        if (raceTrack == null)
        {
            Debug.Log("Race Track Transform Missing");
            return;
        }
        raceTrack.gameObject.SetActive(false);
    }

    public void TurnOnFInishLine()
    {
        if (finishLine == null)
        {
            Debug.Log("Finish Line Missing");
            return;
        }
        finishLine.gameObject.SetActive(true);
    }

    public void TurnOffFinishLine()
    {
        if (finishLine == null)
        {
            Debug.Log("Finish Line Missing");
            return;
        }
        finishLine.gameObject.SetActive(false);
    }

    #region Propeller Direction


    [Header("Propeller Direction")]
    [SerializeField]
    private Animator propDirAnimator;
    [SerializeField]
    private string xPropertyName = "Horizontal";
    [SerializeField]
    private string yPropertyName = "Vertical";
    [SerializeField]
    private Vector2 dirTurnSpeed;
    /// <summary>
    /// Target values for the animator's two direction floats. Each axis eases separately at its own
    /// dirTurnSpeed component.
    /// </summary>
    public Vector2 targetDirPer;
    private Vector2 currentDirPer;

    private void PropellerDirectionUpdate()
    {
        if (propDirAnimator == null)
        {
            Debug.Log("Propeller Direction Animator Missing");
            return;
        }

        // Each axis moves independently and is clamped to its own target. HasFinishedDirection
        // therefore becomes true only when both axes have arrived.
        if (currentDirPer.x < targetDirPer.x)
        {
            currentDirPer.x += Time.deltaTime * dirTurnSpeed.x;
            if (currentDirPer.x > targetDirPer.x)
            {
                currentDirPer.x = targetDirPer.x;
            }
        }
        else if (currentDirPer.x > targetDirPer.x)
        {
            currentDirPer.x -= Time.deltaTime * dirTurnSpeed.x;
            if (targetDirPer.x > currentDirPer.x)
            {
                currentDirPer.x = targetDirPer.x;
            }
        }

        if (currentDirPer.y < targetDirPer.y)
        {
            currentDirPer.y += Time.deltaTime * dirTurnSpeed.y;
            if (currentDirPer.y > targetDirPer.y)
            {
                currentDirPer.y = targetDirPer.y;
            }
        }
        else if (currentDirPer.y > targetDirPer.y)
        {
            currentDirPer.y -= Time.deltaTime * dirTurnSpeed.y;
            if (targetDirPer.y > currentDirPer.y)
            {
                currentDirPer.y = targetDirPer.y;
            }
        }

        // Pushed every frame, so the animator blends on the eased values rather than jumping to
        // the targets.
        propDirAnimator.SetFloat(xPropertyName, currentDirPer.x);
        propDirAnimator.SetFloat(yPropertyName, currentDirPer.y);
    }

    public bool HasFinishedDirection => currentDirPer == targetDirPer;

    /// <summary>
    /// Sets the x direction target. An acc above zero replaces the x turn speed, and immediate
    /// snaps the eased x value as well; SetPropellorDirY does the same for y.
    /// </summary>
    public void SetPropellorDirX(float amount, bool immediate, float acc)
    {
        if (acc > 0f)
        {
            dirTurnSpeed.x = acc;
        }

        targetDirPer.x = amount;

        if (immediate)
        {
            currentDirPer.x = amount;
        }
    }

    public void SetPropellorDirY(float amount, bool immediate, float acc)
    {
        if (acc > 0f)
        {
            dirTurnSpeed.y = acc;
        }

        targetDirPer.y = amount;

        if (immediate)
        {
            currentDirPer.y = amount;
        }
    }
    #endregion

    #region Balloon Inflation (Blend Shape)



    #region Balloon inflation
    [Header("Balloon Inflation")]
    [SerializeField]
    private SkinnedMeshRenderer skinnedMeshRenderer;
    [SerializeField]
    private Vector2 inflationSpeed;
    /// <summary>
    /// x is the left balloon and y the right one, matching SetLeftBalloonInflation and
    /// SetRightBalloonInflation.
    /// </summary>
    [SerializeField]
    private Vector2 targetInflationPer;
    private Vector2 currentInflationPer;

    private void BalloonInflationUpdate()
    {
        if (skinnedMeshRenderer == null)
        {
            Debug.Log("Skinned Balloon Renderer Not Assigned");
            return;
        }

        if (currentInflationPer.x < targetInflationPer.x)
        {
            currentInflationPer.x += Time.deltaTime * inflationSpeed.x;
            if (currentInflationPer.x > targetInflationPer.x)
            {
                currentInflationPer.x = targetInflationPer.x;
            }
        }
        else if (currentInflationPer.x > targetInflationPer.x)
        {
            currentInflationPer.x -= Time.deltaTime * inflationSpeed.x;
            if (targetInflationPer.x > currentInflationPer.x)
            {
                currentInflationPer.x = targetInflationPer.x;
            }
        }

        if (currentInflationPer.y < targetInflationPer.y)
        {
            currentInflationPer.y += Time.deltaTime * inflationSpeed.y;
            if (currentInflationPer.y > targetInflationPer.y)
            {
                currentInflationPer.y = targetInflationPer.y;
            }
        }
        else if (currentInflationPer.y > targetInflationPer.y)
        {
            currentInflationPer.y -= Time.deltaTime * inflationSpeed.y;
            if (targetInflationPer.y > currentInflationPer.y)
            {
                currentInflationPer.y = targetInflationPer.y;
            }
        }

        // Blend weight runs opposite to inflation: inflation 1 gives weight 0 and inflation 0
        // gives 100. Shape 0 follows the left balloon and shape 1 the right.
        skinnedMeshRenderer.SetBlendShapeWeight(0, (1 - currentInflationPer.x) * 100);
        skinnedMeshRenderer.SetBlendShapeWeight(1, (1 - currentInflationPer.y) * 100);
    }

    public void SetLeftBalloonInflation(float inflation, bool immediate, float acc)
    {
        if (acc > 0f)
        {
            inflationSpeed.x = acc;
        }

        targetInflationPer.x = inflation;
        if (immediate)
        {
            currentInflationPer.x = inflation;
        }
    }

    public void SetRightBalloonInflation(float inflation, bool immediate, float acc)
    {
        if (acc > 0f)
        {
            inflationSpeed.y = acc;
        }

        targetInflationPer.y = inflation;
        if (immediate)
        {
            currentInflationPer.y = inflation;
        }
    }

    /// <summary>
    /// True only when both balloons have reached their targets.
    /// </summary>
    public bool HasFinishedInflation => targetInflationPer == currentInflationPer;

    #endregion



    #endregion

    #region Additional Weight (material)



    #region additional Weight

    [Header("Weight Control")]
    public float targetAdditionalWeight;
    private float currentAdditionalWeight;

    public float weightLossSpeed = 1;

    private void AdditionalWeightUpdate()
    {
        if (currentAdditionalWeight < targetAdditionalWeight)
        {
            currentAdditionalWeight += weightLossSpeed * Time.deltaTime;
            if (currentAdditionalWeight > targetAdditionalWeight)
            {
                currentAdditionalWeight = targetAdditionalWeight;
            }
        }

        if (targetAdditionalWeight < currentAdditionalWeight)
        {
            currentAdditionalWeight -= weightLossSpeed * Time.deltaTime;
            if (targetAdditionalWeight > currentAdditionalWeight)
            {
                currentAdditionalWeight = targetAdditionalWeight;
            }
        }
    }

    /// <summary>
    /// The parameter shares the field's name, so this. is needed to store it. Values of zero or
    /// less keep the previous rate.
    /// </summary>
    public void SetAdditionalWeight(float additionalWeight, bool immediate, float weightLossSpeed)
    {
        if (weightLossSpeed > 0)
        {
            this.weightLossSpeed = weightLossSpeed;
        }

        targetAdditionalWeight = additionalWeight;
        if (immediate)
        {
            currentAdditionalWeight = additionalWeight;
        }
    }

    public bool HasFinishedWeightDrop => currentAdditionalWeight == targetAdditionalWeight;
    #endregion

    #endregion

    #region Change Ground
    public Renderer groundRenderer;
    public Material[] groundMaterials;

    /// <summary>
    /// Swaps the ground's material by index. Indices at or past the array length are logged and
    /// ignored.
    /// </summary>
    public void SwitchGroundPlane(int index)
    {
        if (index >= groundMaterials.Length)
        {
            Debug.Log("Ground mat at index does not exist");
            return;
        }

        // Assigning sharedMaterial sets the renderer's material without creating an instanced
        // copy.
        groundRenderer.sharedMaterial = groundMaterials[index];
    }
    #endregion

    #region Ground Offset
    [Header("Ground")]

    [SerializeField]
    private Transform ground;
    [SerializeField]
    private string groundOffsetProperty = "_Offset";
    /// <summary>
    /// Divisor that turns propeller speed into ground rotation in degrees per second.
    /// </summary>
    [SerializeField]
    private float propToSpeedConversion = 200;
    [SerializeField]
    private float maxGroundHeight = 100;
    [SerializeField]
    private float initialGroundOffset = 100;

    /// <summary>
    /// Half-range of the ambient bob: the sine term adds between 0 and twice this value to the
    /// ground depth.
    /// </summary>
    public float maxAmbientMotionDegree = 0.5f;
    public float maxAmbientMotionSpeed = 0.5f;
    public float maxShakeAmount = 0.05f;

    private float offset;

    /// <summary>
    /// Turns the ground about its up axis at currentSpeedPer * maxSpeed / propToSpeedConversion
    /// degrees per second, which is 0.25 at full speed with the defaults. It also sets the ground's
    /// depth from inflation, weight and a slow bob.
    /// </summary>
    private void GroundUpdate()
    {
        if (ground == null)
        {
            Debug.Log("ground is missing");
            return;
        }

        // rotate ground around
        ground.transform.eulerAngles = new Vector3(ground.transform.eulerAngles.x,
            ground.transform.eulerAngles.y + (currentSpeedPer * maxSpeed / propToSpeedConversion * Time.deltaTime),
            ground.transform.eulerAngles.z);

        // lower ground height depending on balloon deflection
        var inflationAmount = (currentInflationPer.x + currentInflationPer.y) / 2;
        // Depth is average inflation times maxGroundHeight, minus extra weight, and never less
        // than initialGroundOffset. Example with defaults: inflations 0.6 and 0.4 average 0.5, and
        // with weight 20 the depth is 100 + 50 - 20 = 130. A weight of 80 would give 70, which is
        // clamped up to 100.
        float weightHeight =
            Mathf.Clamp(initialGroundOffset + (inflationAmount) * maxGroundHeight - currentAdditionalWeight,
            initialGroundOffset, float.PositiveInfinity);

        // The bob ranges from 0 to 2 * maxAmbientMotionDegree. With the defaults it spans 0 to 1
        // over a period of about 12.6 seconds.
        var motionHeight = maxAmbientMotionDegree * (Mathf.Sin(Time.time * maxAmbientMotionSpeed) + 1);

        float result = weightHeight + motionHeight;

        if (result < initialGroundOffset)
            result = initialGroundOffset;

        // The total is negated before use, so a larger depth gives a lower local Y. AudioUpdate
        // reads this back to set the waves volume.
        ground.SetYPosLocal(-result);
    }
    #endregion

    #region Engine Rumble
    [Header("Engine")]
    public CameraShakeDetails engineChug;
    /// <summary>
    /// Interval in seconds between engine chugs. Zero or less turns the chug off.
    /// </summary>
    public float engineChugFrequency;
    private float engineTimer;
    private float engineConditionPer;

    private void EngineUpdate()
    {
        // engine rumble
        if (engineChugFrequency > 0)
        {
            if (engineTimer >= engineChugFrequency)
            {
                engineTimer = 0;
                // Chug strength scales with the eased speed, so a stopped propeller produces a
                // zero-size shake.
                engineChug.shakeAmount = maxShakeAmount * currentSpeedPer;

                // When room logic exists, its player camera does the shaking. Otherwise this
                // component shakes the main camera itself.
                if (explorableRoomLogic)
                    explorableRoomLogic.playerCamera.ShakeCamera(engineChug);
                else
                    ShakeCamera(engineChug);
            }
            engineTimer += Time.deltaTime;
        }

        // Without room logic the camera is placed every frame at its remembered start position
        // plus the shake offset, so offsets never accumulate.
        if (!explorableRoomLogic)
            camera.transform.localPosition = originalCamPos + CameraShake();
    }
    #endregion

    #region Fuel Update

    /// <summary>
    /// Instanced materials from every child renderer, gathered in Start. The fuel, heat and colour
    /// setters write to all of them.
    /// </summary>
    List<Material> allMaterials = new List<Material>();

    public Color fogRockFuelColour;
    public Color aetherFuelColour;
    public Color coalFuelColour;

    public enum Fuel { FogRock, Aether, Coal };
    /// <summary>
    /// Stores the engine condition and writes it as _Heat to every collected material.
    /// </summary>
    public void SetEngineCondition(float newEngineCondition)
    {

        engineConditionPer = newEngineCondition;

        foreach (var mat in allMaterials)
        {
            mat.SetFloat("_Heat", engineConditionPer);
        }
    }


    /// <summary>
    /// Picks the colour for the fuel type, leaving white for an unmatched value, and writes it as
    /// _FuelColor to every collected material.
    /// </summary>
    public void SetFuelType(Fuel fuelChange)
    {
        var color = Color.white;

        switch (fuelChange)
        {
            case Fuel.FogRock:
                color = fogRockFuelColour;
                break;

            case Fuel.Aether:
                color = aetherFuelColour;
                break;

            case Fuel.Coal:
                color = coalFuelColour;
                break;

            default:
                break;
        }
        foreach (var mat in allMaterials)
        {
            mat.SetColor("_FuelColor", color);
        }
    }
    #endregion

    #region camera and visual details

    /// <summary>
    /// Remaining shake time. CameraShake counts it down by decreaseFactor per second and returns no
    /// offset once it is zero or below.
    /// </summary>
    private float shake = 0f;
    private float shakeAmount = 0f;
    private float decreaseFactor = 0f;

    public Camera camera;
    private Vector3 originalCamPos;

    /// <summary>
    /// Starting a shake replaces any running one rather than adding to it; both overloads overwrite
    /// all three values.
    /// </summary>
    public void ShakeCamera(float shake, float shakeAmount, float decreaseFactor)
    {

        this.shake = shake;
        this.shakeAmount = shakeAmount;
        this.decreaseFactor = decreaseFactor;
    }

    public void ShakeCamera(CameraShakeDetails cameraShakeDetails)
    {
        shake = cameraShakeDetails.shake;
        shakeAmount = cameraShakeDetails.shakeAmount;
        decreaseFactor = cameraShakeDetails.decreaseFactor;
    }

    private Vector3 CameraShake()
    {
        if (shake > 0)
        {
            // Random offset inside a sphere of radius shakeAmount. Example: shake 1 with
            // decreaseFactor 2 jitters for about 0.5 seconds.
            Vector3 posDir = Random.insideUnitSphere * shakeAmount;
            shake -= Time.deltaTime * decreaseFactor;
            return posDir;
        }
        else
        {
            return Vector3.zero;
        }
    }
    #endregion

    #region Stunts

    [Header("Stunts")]
    public Animation stuntCopperPetal;

    /// <summary>
    /// Each stunt plays a clip by name on the stunt Animation. The call is skipped when the
    /// component is unassigned.
    /// </summary>
    public void DoBarrelRoll()
    {
        if (stuntCopperPetal != null)
        {
            stuntCopperPetal.Play("BarrelRoll");
        }
    }

    public void DoWarpSpeed()
    {
        if (stuntCopperPetal != null)
        {
            stuntCopperPetal.Play("WarpSpeed");
        }
    }

    /// <summary>
    /// Unity also calls a MonoBehaviour method named Reset in the editor when the component is
    /// added or reset, so this runs there as well.
    /// </summary>
    public void Reset()
    {
        if (stuntCopperPetal != null)
        {
            stuntCopperPetal.Play("StuntIdle");
        }
    }
    #endregion

    #region Custom Sound

    /// <summary>
    /// Sound groups muted and unmuted together with movement. The waves group is not included, so
    /// only the ground depth drives it.
    /// </summary>
    private List<string> movementSoundGroups = new List<string>();
    [Header("Audio")]
    [SerializeField]
    AnimationCurve propPitchCurve;
    [SerializeField]
    AnimationCurve enginePitchCurve;
    [SerializeField]
    AnimationCurve engineVolumeCurve;
    [SerializeField]
    AnimationCurve blusterVolumeCurve;
    [SerializeField]
    AnimationCurve wavesVolumeCurve;
    [SerializeField]
    string propellerSoundGroup;
    [SerializeField]
    string engineSoundGroup;
    [SerializeField]
    string blusterSoundGroup;
    [SerializeField]
    string humSoundGroup;
    [SerializeField]
    string wavesSoundGroup;
    /// <summary>
    /// Set while speed is easing or after an immediate speed change. While it is true, AudioUpdate
    /// re-evaluates the pitch and volume curves.
    /// </summary>
    bool speedChanging = false;
    /// <summary>
    /// Whether the eased speed was above zero on the previous audio update.
    /// </summary>
    private bool moving;

    /// <summary>
    /// Waits for any scene transition to end and then one more frame. It then waits for each
    /// movement group to appear in the sound pool and mutes it if the vehicle is stopped.
    /// audioInitialized is set only after the curves are applied, which is what lets AudioUpdate
    /// start running.
    /// </summary>
    IEnumerator InitializeAudio()
    {
        movementSoundGroups.Add(propellerSoundGroup);
        movementSoundGroups.Add(engineSoundGroup);
        movementSoundGroups.Add(blusterSoundGroup);
        movementSoundGroups.Add(humSoundGroup);

        while (Transition.TransitionManager.IsTransitioning)
            yield return 0;

        yield return 0;

        foreach (var soundGroup in movementSoundGroups)
        {
            while (!AudioService.Instance.SFX.ExistsInSoundEffectsPool(soundGroup))
                yield return 0;

            AudioService.Instance.SFX.MuteSound(soundGroup, currentSpeedPer <= 0);
        }

        AudioSetPitchAndVolumeCurves();

        audioInitialized = true;
    }

    bool audioInitialized = false;
    void AudioUpdate()
    {
        if (!audioInitialized)
            return;

        if (ground != null)
        {
            // Maps ground depth to a curve input: a depth of 110 gives 1, a depth of 10 gives 0,
            // and the default starting depth of 100 gives 0.9.
            float volumePer = (-ground.transform.localPosition.y - 10) / 100;

            if (wavesVolumeCurve != null)
                AudioService.Instance.SFX.ChangeVolumeOfSound(wavesSoundGroup, wavesVolumeCurve.Evaluate(volumePer));
        }

        if (speedChanging)
        {
            AudioSetPitchAndVolumeCurves();
        }
        // Runs only when the movement state flips. Passing the previous state mutes on stopping
        // and unmutes on starting. Example: moving was false and the speed is now 0.1, so every
        // group is unmuted.
        if(moving != currentSpeedPer > 0)
        {
            foreach (var sound in movementSoundGroups)
            {
                AudioService.Instance.SFX.MuteSound(sound, moving);
            }
        }
        // Recorded after the checks, so the next frame compares against this frame's state.
        speedChanging = currentSpeedPer != targetSpeedPer;
        moving = currentSpeedPer > 0;
    }

    /// <summary>
    /// Each curve is evaluated at the eased speed fraction. A null curve leaves its sound
    /// unchanged.
    /// </summary>
    void AudioSetPitchAndVolumeCurves()
    {
        if (propPitchCurve != null)
            AudioService.Instance.SFX.ChangePitchOfSound(propellerSoundGroup, propPitchCurve.Evaluate(currentSpeedPer));
        if (enginePitchCurve != null)
            AudioService.Instance.SFX.ChangePitchOfSound(engineSoundGroup, enginePitchCurve.Evaluate(currentSpeedPer));
        if (engineVolumeCurve != null)
            AudioService.Instance.SFX.ChangeVolumeOfSound(engineSoundGroup, engineVolumeCurve.Evaluate(currentSpeedPer));
        if (blusterVolumeCurve != null)
            AudioService.Instance.SFX.ChangeVolumeOfSound(blusterSoundGroup, blusterVolumeCurve.Evaluate(currentSpeedPer));
    }

    #endregion

    public ExplorableRoomLogic explorableRoomLogic;

    void Start()
    {
        // Room logic decides who owns camera shake. When it is absent, the main camera's start
        // position is remembered for EngineUpdate.
        explorableRoomLogic = FindObjectOfType<ExplorableRoomLogic>();
        if (!explorableRoomLogic)
        {
            camera = Camera.main;
            originalCamPos = camera.transform.localPosition;
        }

        // renderer.materials returns per-renderer instances, so later shader writes affect only
        // this object.
        foreach (var renderer in GetComponentsInChildren<Renderer>())
        {
            foreach (var mat in renderer.materials)
            {
                allMaterials.Add(mat);
            }
        }

        StartCoroutine(InitializeAudio());
    }

    /// <summary>
    /// Speed, inflation and weight are updated before the engine, ground and audio steps, so those
    /// steps all use this frame's values.
    /// </summary>
    void Update()
    {
        PropellerSpeedUpdate();
        FuelSpeedUpdate();
        PropellerDirectionUpdate();
        BalloonInflationUpdate();
        AdditionalWeightUpdate();
        EngineUpdate();
        GroundUpdate();
        AudioUpdate();
    }
}
