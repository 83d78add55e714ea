/*
 * Drives the visuals of three containment tanks plus a console tank from prop states held by the
 * prop manager. Each tank's state string maps to a fill level from 0 to 500, and Update moves the
 * tank animator's fill parameter toward that level in steps, starting pipe fill or drain
 * animations and switching pipe prop states to match. Tank states also choose normal, bulge or
 * destroy poses; the first burst seen while the lever is intact sets off an explosion, breaks the
 * lever, empties every tank and gives the player aether. Start must run first, because it caches
 * the prop nodes and seeds the fill delays that Update reads.
 */
using UnityEngine;
using System;

public class TankScript : MonoBehaviour
{
    [SerializeField]
    private Animator tankAnimator; // One animator with 4 parameters represents the fill level of each tank.

    /// <summary>
    /// Pose animator for the three tanks; SetTankAnimator sets its bools.
    /// </summary>
    [SerializeField]
    private Animator tankStateAnimator;
    /// <summary>
    /// Lids run in reverse of the tank letters: tank A flips lid3, B flips lid2 and C flips lid1
    /// (see FlipLid).
    /// </summary>
    [SerializeField]
    private Animator lid1Animator;
    [SerializeField]
    private Animator lid2Animator;
    [SerializeField]
    private Animator lid3Animator;
    [SerializeField]
    private GameObject tankAExplosion;
    [SerializeField]
    private GameObject tankBExplosion;
    [SerializeField]
    private GameObject tankCExplosion;
    [SerializeField]
    private string explosionSoundGroup;
    [SerializeField]
    private Transform explosionAudioPoint;

    /// <summary>
    /// Prop nodes cached in Start from the paths below; every level, pose and pipe decision reads
    /// their "state" strings.
    /// </summary>
    private XMLNode tankAXML;
    private XMLNode tankBXML;
    private XMLNode tankCXML;
    private XMLNode consoleTankXML;
    private XMLNode leverXML;
    private XMLNode pipeAXML;
    private XMLNode pipeBXML;
    private XMLNode pipeCXML;
    private XMLNode valveAXML;
    private XMLNode valveBXML;
    private XMLNode valveCXML;

    /// <summary>
    /// Units of the CUR_Aether item handed out once, when a tank bursts and the lever breaks.
    /// </summary>
    private const int GIVE_AETHER_AMOUNT = 20;

    // Prop Paths
    private const string PIPE_A_PATH = "NML_IsleContainment.PRP_PipeA";
    private const string PIPE_B_PATH = "NML_IsleContainment.PRP_PipeB";
    private const string PIPE_C_PATH = "NML_IsleContainment.PRP_PipeC";
    private const string TANK_A_PATH = "NML_IsleContainment.PRP_TankA";
    private const string TANK_B_PATH = "NML_IsleContainment.PRP_TankB";
    private const string TANK_C_PATH = "NML_IsleContainment.PRP_TankC";
    private const string VALVE_A_PATH = "NML_IsleContainment.PRP_TankValve1";
    private const string VALVE_B_PATH = "NML_IsleContainment.PRP_TankValve2";
    private const string VALVE_C_PATH = "NML_IsleContainment.PRP_TankValve3";
    private const string TANK_LEVER_PATH = "NML_IsleContainment.PRP_TankLever";
    private const string CONSOLE_TANK_PATH = "NML_IsleContainment.PRP_ConsoleTank";

    // PROP STATES
    // PIPES
    private const string PIPE_FILLING_STATE = "Filling";
    private const string PIPE_EMPTYING_STATE = "Emptying";
    private const string PIPE_IDLE_STATE = "Default";

    // LEVER
    private const string TANK_LEVER_BROKED_STATE = "Broked";

    // Animation Triggers
    private const string PIPE_A_FILL_TRIGGER = "Pipe_A_Full";
    private const string PIPE_A_STOPFILL_TRIGGER = "Pipe_A_Empty";
    private const string PIPE_A_EMPTY_TRIGGER = "Pipe_A_R_Full";
    private const string PIPE_A_STOPEMPTY_TRIGGER = "Pipe_A_R_Empty";
    private const string PIPE_B_FILL_TRIGGER = "Pipe_B_Full";
    private const string PIPE_B_STOPFILL_TRIGGER = "Pipe_B_Empty";
    private const string PIPE_B_EMPTY_TRIGGER = "Pipe_B_R_Full";
    private const string PIPE_B_STOPEMPTY_TRIGGER = "Pipe_B_R_Empty";
    private const string PIPE_C_FILL_TRIGGER = "Pipe_C_Full";
    private const string PIPE_C_STOPFILL_TRIGGER = "Pipe_C_Empty";
    private const string PIPE_C_EMPTY_TRIGGER = "Pipe_C_R_Full";
    private const string PIPE_C_STOPEMPTY_TRIGGER = "Pipe_C_R_Empty";

    /// <summary>
    /// These are bool parameters set with SetBool; tank A uses index 3, B uses 2 and C uses 1.
    /// </summary>
    private const string TANK_A_NORMAL_TRIGGER = "normal_3_bool";
    private const string TANK_B_NORMAL_TRIGGER = "normal_2_bool";
    private const string TANK_C_NORMAL_TRIGGER = "normal_1_bool";
    private const string TANK_A_BULGE_TRIGGER = "bulge_3_bool";
    private const string TANK_B_BULGE_TRIGGER = "bulge_2_bool";
    private const string TANK_C_BULGE_TRIGGER = "bulge_1_bool";
    private const string TANK_A_DESTROY_TRIGGER = "destroy_3_bool";
    private const string TANK_B_DESTROY_TRIGGER = "destroy_2_bool";
    private const string TANK_C_DESTROY_TRIGGER = "destroy_1_bool";

    private const string FLIP_LID_TRIGGER = "lid";

    // Fogflow 
    private const int FOGFLOW_SPEED = 8;
    /// <summary>
    /// Per-tank countdown before filling starts; HasWaitedForDelay subtracts at least 1 per frame,
    /// so at 60 fps (80 * 0.0167 = 1.33, truncated to 1) it lasts 80 frames.
    /// </summary>
    private const int FOGFLOW_DELAY = 80;
    /// <summary>
    /// Remaining fill delay for each key "A", "B", "C" and "Console", stored as boxed ints and
    /// reset to FOGFLOW_DELAY whenever a tank reaches its target level.
    /// </summary>
    private System.Collections.Hashtable currentDelays = new System.Collections.Hashtable();

    /// <summary>
    /// Returns the Prop on this object, or else the nearest one found up the parent chain.
    /// </summary>
    public Prop prop
    {
        get
        {
            Prop component = gameObject.GetComponent<Prop>();
            if (!component)
                component = NGUITools.FindInParents<Prop>(transform);
            return component;
        }
    }

    /// <summary>
    /// Looked up again from this object's parents on every access.
    /// </summary>
    private PropStateMachine stateMachine
    {
        get
        {
            return NGUITools.FindInParents<PropStateMachine>(gameObject);
        }
    }

    void Start()
    {
        // UpdateTankLevel, GetTankState and SetPipeActivity read these cached nodes rather than
        // looking the paths up again.
        tankAXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TANK_A_PATH);
        tankBXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TANK_B_PATH);
        tankCXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TANK_C_PATH);
        consoleTankXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(CONSOLE_TANK_PATH);
        leverXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TANK_LEVER_PATH);
        pipeAXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(PIPE_A_PATH);
        pipeBXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(PIPE_B_PATH);
        pipeCXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(PIPE_C_PATH);
        valveAXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(VALVE_A_PATH);
        valveBXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(VALVE_B_PATH);
        valveCXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(VALVE_C_PATH);

        // Init Fogflow
        currentDelays.Add("A", FOGFLOW_DELAY);
        currentDelays.Add("B", FOGFLOW_DELAY);
        currentDelays.Add("C", FOGFLOW_DELAY);
        currentDelays.Add("Console", FOGFLOW_DELAY);

        // in case switching to this scene for first time, then switch back to scene ("ContainmentEntrance")
        if (consoleTankXML.GetString("state") == null)
            CommandManager.Instance.ChangePropState(CONSOLE_TANK_PATH, "0");

        // Set level of tank parameters
        tankAnimator.SetFloat("Tank_A", (float)GetTankLevel("A") / 500f);
        tankAnimator.SetFloat("Tank_B", (float)GetTankLevel("B") / 500f);
        tankAnimator.SetFloat("Tank_C", (float)GetTankLevel("C") / 500f);
        tankAnimator.SetFloat("MainTank", (float)GetTankLevel("Console") / 500f);

        // Sets each tank's pose from its saved state; a tank that is already Burst goes through
        // SetBroked, which only acts if the lever is not yet broken.
        SetTankAnimator("A");
        SetTankAnimator("B");
        SetTankAnimator("C");

        // FlipLid with isStart true ignores the lever state, so a tank that burst earlier shows
        // its lid flipped again after a reload, even with the lever already broken.
        if (GetTankState("A") == "Burst")
        {
            FlipLid("A", true);
        }

        if (GetTankState("B") == "Burst")
        {
            FlipLid("B", true);
        }

        if (GetTankState("C") == "Burst")
        {
            FlipLid("C", true);
        }

        // Reset valve to default state
        CommandManager.Instance.ChangePropState(VALVE_A_PATH, PIPE_IDLE_STATE);
        CommandManager.Instance.ChangePropState(VALVE_B_PATH, PIPE_IDLE_STATE);
        CommandManager.Instance.ChangePropState(VALVE_C_PATH, PIPE_IDLE_STATE);

    }

    /// <summary>
    /// Updates the four tanks in a fixed order each frame; once the lever is broken, the first call
    /// zeroes every level and each call returns early.
    /// </summary>
    void Update()
    {
        UpdateTankLevel("A");
        UpdateTankLevel("B");
        UpdateTankLevel("C");
        UpdateTankLevel("Console");
    }

    /// <summary>
    /// Moves one tank's displayed level one step toward its state-derived target and keeps the pipe
    /// and valve props in step with it.
    /// </summary>
    private void UpdateTankLevel(string tank)
    {
        //if broken, empty tanks
        if (leverXML.GetString("state") == TANK_LEVER_BROKED_STATE)
        {
            tankAnimator.SetFloat("Tank_A", 0);
            tankAnimator.SetFloat("Tank_B", 0);
            tankAnimator.SetFloat("Tank_C", 0);
            tankAnimator.SetFloat("MainTank", 0);
            return;
        }
 
        // Console maps to the MainTank parameter; the other tanks map to Tank_A, Tank_B or Tank_C.
        string tankName = tank == "Console" ? "MainTank" : "Tank_" + tank;
        int newTankLevel = GetTankLevel(tank);

        // Converts the animator's 0 to 1 value back to the 0 to 500 scale; rounding to two
        // decimals before the int cast keeps float error from losing a unit, so 174.99998 becomes
        // 175 rather than 174.
        int effectiveTankLevel = (int)Math.Round((double)tankAnimator.GetFloat(tankName) * 500, 2);

        //if tank level is too high, then fog should flow out of the tank.
        if (effectiveTankLevel > newTankLevel)
        {
            // Draining: the pipe plays its emptying animation while the level falls; the console
            // has no pipe.
            if (tank != "Console")
                SetPipeActivity(tank, pipeActivity.empty);

            float animatorUpdate = FOGFLOW_SPEED * Time.deltaTime;
            // The step is 8 * deltaTime rounded to two decimals, then truncated, with a floor of
            // 1; at 60 fps 0.13 truncates to 0, so the step stays 1 unit per frame until frames
            // reach about 0.25 s.
            int visualizedTankLevel = effectiveTankLevel-Math.Max(1, (int)Math.Round((double)animatorUpdate, 2));

            //prevent visualized tank from emptying too low
            visualizedTankLevel = visualizedTankLevel < newTankLevel ? newTankLevel : visualizedTankLevel;
            // Clamped so the level stops exactly at the target; SetTankAnimator reads only the
            // prop state, so this just refreshes the pose and does nothing for the console.
            tankAnimator.SetFloat(tankName, (float)visualizedTankLevel / 500);
            SetTankAnimator(tank);
        }
    
        else if (effectiveTankLevel < newTankLevel)
        {
            // Filling: the pipe starts its fill animation at once, but the level only rises after
            // this tank's delay has counted down.
            if (tank != "Console")
                SetPipeActivity(tank, pipeActivity.fill);

            if (HasWaitedForDelay(tank))
            {
                float animatorUpdate = FOGFLOW_SPEED * Time.deltaTime;
                // Uses the same step rule as draining, clamped so it never overshoots the target.
                int visualizedTankLevel = effectiveTankLevel + Math.Max(1, (int)Math.Round((double)animatorUpdate, 2));
                //prevent visualized tank from filling too high
                visualizedTankLevel = visualizedTankLevel > newTankLevel ? newTankLevel : visualizedTankLevel;
                tankAnimator.SetFloat(tankName, (float)visualizedTankLevel / 500);
                SetTankAnimator(tank);
            }
        }
        else
        {
            //reset delay to 80 frames (1 second)
            currentDelays[tank] = FOGFLOW_DELAY;

            //stops pipe dips
            if (tank != "Console")
            {
                // Level reached: stop the pipe animation, and return a valve that is in
                // WaitingForFog to its default state.
                SetPipeActivity(tank, pipeActivity.stop);

                XMLNode valveXML = null;
                string valvePath = null;
                if (tank == "A") { valveXML = valveAXML; valvePath = VALVE_A_PATH; }
                else if (tank == "B") { valveXML = valveBXML; valvePath = VALVE_B_PATH; }
                else if (tank == "C") { valveXML = valveCXML; valvePath = VALVE_C_PATH; }

                if (valveXML != null && valvePath != null && valveXML.GetString("state") == "WaitingForFog")
                    CommandManager.Instance.ChangePropState(valvePath, PIPE_IDLE_STATE);
            }
        }
    }

    /// <summary>
    /// Counts a tank's delay down by max(1, truncated 80 * deltaTime) per call and returns true
    /// only once it is at or below zero; at 60 fps each call subtracts 1, so filling starts on the
    /// 81st frame.
    /// </summary>
    private bool HasWaitedForDelay(string tank)
    {
        float timeUpdate = FOGFLOW_DELAY * Time.deltaTime;
        int count = Math.Max(1, (int)Math.Round((double)timeUpdate, 2));
        // Unboxes the Hashtable value, so the key must have been added in Start.
        int currentValue = (int)currentDelays[tank];
        if (currentValue > 0)
        {
            currentDelays[tank] = currentValue - count;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Sets exactly one of the normal, bulge or destroy bools for tank A, B or C from its prop
    /// state; any state other than Bulging or Burst counts as normal, and any other tank name
    /// changes nothing.
    /// </summary>
    private void SetTankAnimator(string tank)
    {
        string state = GetTankState(tank);

        if (tank == "A")
        {
            if (state == "Bulging")
            {
                //set state animator to bulge
                tankStateAnimator.SetBool(TANK_A_DESTROY_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_A_NORMAL_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_A_BULGE_TRIGGER, true);
            }
            else if (state == "Burst")
            {
                //set state animator to destroy
                tankStateAnimator.SetBool(TANK_A_NORMAL_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_A_BULGE_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_A_DESTROY_TRIGGER, true);
                // Burst also runs the explosion path, which only acts while the lever is still
                // intact.
                SetBroked(tank);
            }
            else
            {
                //set state animator to normal
                tankStateAnimator.SetBool(TANK_A_BULGE_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_A_DESTROY_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_A_NORMAL_TRIGGER, true);
            }
        }

        if (tank == "B")
        {
            if (state == "Bulging")
            {
                //set state animator to bulge
                tankStateAnimator.SetBool(TANK_B_DESTROY_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_B_NORMAL_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_B_BULGE_TRIGGER, true);
            }
            else if (state == "Burst")
            {
                //set state animator to destroy
                tankStateAnimator.SetBool(TANK_B_NORMAL_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_B_BULGE_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_B_DESTROY_TRIGGER, true);
                SetBroked(tank);
            }
            else
            {
                //set state animator to normal
                tankStateAnimator.SetBool(TANK_B_BULGE_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_B_DESTROY_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_B_NORMAL_TRIGGER, true);
            }
        }

        if (tank == "C")
        {
            if (state == "Bulging")
            {
                //set state animator to bulge
                tankStateAnimator.SetBool(TANK_C_DESTROY_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_C_NORMAL_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_C_BULGE_TRIGGER, true);
            }
            else if (state == "Burst")
            {
                //set state animator to destroy
                tankStateAnimator.SetBool(TANK_C_NORMAL_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_C_BULGE_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_C_DESTROY_TRIGGER, true);
                SetBroked(tank);
            }
            else
            {
                //set state animator to normal
                tankStateAnimator.SetBool(TANK_C_BULGE_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_C_DESTROY_TRIGGER, false);
                tankStateAnimator.SetBool(TANK_C_NORMAL_TRIGGER, true);
            }
        }
    }

    /// <summary>
    /// Pipe animation requests from UpdateTankLevel, which SetPipeActivity turns into triggers and
    /// prop states.
    /// </summary>
    private enum pipeActivity { fill, empty, stop };

    /// <summary>
    /// Picks the pipe node, path and four triggers for tank A, B or C, then fires a trigger and
    /// updates the pipe prop only when its state differs, so calling it every frame fires each
    /// animation once per change.
    /// </summary>
    private void SetPipeActivity(string tank, pipeActivity activity)
    {
        // pipe sets 
        string pipePath = null;
        XMLNode pipeXML = null;
        string fillTrigger = null;
        string stopFillTrigger = null;
        string emptyTrigger = null;
        string stopEmptyTrigger = null;

        if (tank == "A")
        {
            pipePath = PIPE_A_PATH;
            pipeXML = pipeAXML;
            fillTrigger = PIPE_A_FILL_TRIGGER;
            stopFillTrigger = PIPE_A_STOPFILL_TRIGGER;
            emptyTrigger = PIPE_A_EMPTY_TRIGGER;
            stopEmptyTrigger = PIPE_A_STOPEMPTY_TRIGGER;

        }
        else if (tank == "B")
        {
            pipePath = PIPE_B_PATH;
            pipeXML = pipeBXML;
            fillTrigger = PIPE_B_FILL_TRIGGER;
            stopFillTrigger = PIPE_B_STOPFILL_TRIGGER;
            emptyTrigger = PIPE_B_EMPTY_TRIGGER;
            stopEmptyTrigger = PIPE_B_STOPEMPTY_TRIGGER;
        }
        else if (tank == "C")
        {
            pipePath = PIPE_C_PATH;
            pipeXML = pipeCXML;
            fillTrigger = PIPE_C_FILL_TRIGGER;
            stopFillTrigger = PIPE_C_STOPFILL_TRIGGER;
            emptyTrigger = PIPE_C_EMPTY_TRIGGER;
            stopEmptyTrigger = PIPE_C_STOPEMPTY_TRIGGER;
        }
        else { return; }

        switch (activity)
        {
            case pipeActivity.fill: if (pipeXML.GetString("state") != PIPE_FILLING_STATE)
                {
                    tankAnimator.SetTrigger(fillTrigger);
                    CommandManager.Instance.ChangePropState(pipePath, PIPE_FILLING_STATE);
                }
                break;
            case pipeActivity.empty: if (pipeXML.GetString("state") != PIPE_EMPTYING_STATE)
                {
                    tankAnimator.SetTrigger(emptyTrigger);
                    CommandManager.Instance.ChangePropState(pipePath, PIPE_EMPTYING_STATE);
                }
                break;
            // Stopping uses the stop-fill trigger if the pipe was filling, and the stop-empty
            // trigger for any other non-idle state.
            case pipeActivity.stop: if (pipeXML.GetString("state") != PIPE_IDLE_STATE)
                {
                    if (pipeXML.GetString("state") == PIPE_FILLING_STATE)
                        tankAnimator.SetTrigger(stopFillTrigger);
                    else tankAnimator.SetTrigger(stopEmptyTrigger);
                    CommandManager.Instance.ChangePropState(pipePath, PIPE_IDLE_STATE);
                }
                break;
            default: return;
        }

    }

    /// <summary>
    /// Maps a prop state string to a level on the 0 to 500 scale, which the animator floats divide
    /// by 500; for example, tank state "3" gives 280, shown as 0.56.
    /// </summary>
    private int GetTankLevel(string tank)
    {
        
        if (tank == "Console")
        {
            switch (GetTankState(tank))
            {
                case "0": return 0;
                case "1": return 70;
                case "2": return 150;
                case "3": return 200;
                case "4": return 290;
                case "5": return 360;
                case "6": return 500;
                default: return 0;
            }
        }
        else
        {
            // Unknown tank states fall back to 175, the same level as "2"; Bulging sits just under
            // full at 495.
            switch (GetTankState(tank))
            {
                // A burst tank reads as full until the lever breaks, and as empty after.
                case "Burst": return leverXML.GetString("state") != TANK_LEVER_BROKED_STATE ? 500 : 0;
                case "0": return 0;
                case "1": return 120;
                case "2": return 175;
                case "3": return 280;
                case "4": return 460;
                case "Bulging": return 495;
                default: return 175;
            }
        }
    }

    /// <summary>
    /// Returns the cached node's state for A, B, C or Console; when there is no node, as for any
    /// other name, it returns "2".
    /// </summary>
    private string GetTankState(string tank)
    {
        XMLNode tankXML = null;
        if (tank == "A")
        {
            tankXML = tankAXML;
        }
        else if (tank == "B")
        {
            tankXML = tankBXML;
        }
        else if (tank == "C")
        {
            tankXML = tankCXML;
        }
        else if (tank == "Console")
        {
            tankXML = consoleTankXML;
        }

        if (tankXML != null)
        {
            return tankXML.GetString("state");
        }

        return "2";
    }

    /// <summary>
    /// Outside Start it only acts while the lever is intact; tank names other than A, B and C do
    /// nothing.
    /// </summary>
    private void FlipLid(string tank, bool isStart = false)
    {
        if (isStart || leverXML.GetString("state") != TANK_LEVER_BROKED_STATE)
        {
            switch (tank)
            {
                case "A": lid3Animator.SetTrigger(FLIP_LID_TRIGGER); break;
                case "B": lid2Animator.SetTrigger(FLIP_LID_TRIGGER); break;
                case "C": lid1Animator.SetTrigger(FLIP_LID_TRIGGER); break;
            }
        }
    }

    // Trigger explosion, break lever and drain all tanks
    private void SetBroked(string tank, bool isStart = false)
    {
        // The lever state is the once-only guard: setting it to Broked below makes every later
        // call skip this block and makes UpdateTankLevel stop animating.
        if (leverXML.GetString("state") != TANK_LEVER_BROKED_STATE)
        {
            FlipLid(tank, false);

            // Any tank other than A or B uses the tank C explosion object.
            GameObject explosion = (tank == "A") ? tankAExplosion : (tank == "B") ? tankBExplosion : tankCExplosion;
            explosion.SetActive(true);

            AudioService.Instance.SFX.PlaySound(explosionSoundGroup, explosionAudioPoint, 1f, 0f, true);

            CommandManager.Instance.ChangePropState(TANK_LEVER_PATH, TANK_LEVER_BROKED_STATE);

            // drain all pipes and tanks
            tankAnimator.SetTrigger(PIPE_A_STOPFILL_TRIGGER);
            tankAnimator.SetTrigger(PIPE_B_STOPFILL_TRIGGER);
            tankAnimator.SetTrigger(PIPE_C_STOPFILL_TRIGGER);
            // Zeroing these floats matches what UpdateTankLevel does each frame while the lever is
            // broken.
            tankAnimator.SetFloat("Tank_A", 0);
            tankAnimator.SetFloat("Tank_B", 0);
            tankAnimator.SetFloat("Tank_C", 0);
            tankAnimator.SetFloat("MainTank", 0);

            // give player unit of aether
            Item.ItemManager.Instance.AddItem("CUR_Aether", GIVE_AETHER_AMOUNT);
            // The particle burst uses the same count as the aether given and spawns at the
            // explosion audio point.
            ParticleController.Fire(ParticleController.ParticleType.Aether, GIVE_AETHER_AMOUNT, explosionAudioPoint);
            AudioService.Instance.UI.PlayUIAudio("ReceiveAether", 0.5f);
        }
    }
}
