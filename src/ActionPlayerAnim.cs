/*
 * Player-facing cutscene and interaction actions that drive the local player's avatar animations,
 * speech bubbles, name tag, lock state and class. The animation actions share
 * ActionPlayerAnimationBase, whose PreAction caches the player they use. The timed ones count down
 * in Update and report completion through IsFinished, and the speech actions stay unfinished while
 * their banter panel is still referenced.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;
using InteractionSystem;
using QuestSystem;
using System;
using XMLUtilities;
using Xml;
using BeldaRel;


[CutsceneItemAttribute("Player", "PlayActionAnimation", CutsceneItemGenre.ActionItem)]
public class ActionPlayPlayerActionAnimation : ActionPlayerAnimationBase
{
    /// <summary>
    /// Seconds left until the clip counts as done; this is 0 until the first run.
    /// </summary>
    private float timer;

    protected override void DoActionImpl (InteractionContext context = null)
    {
        // With no clip the timer stays where it was, which is 0 on a first run, so the action
        // finishes at once.
        if(animClip == null) return;

        player.avatar.PlayActionAnimation(animClip, blendTime);
        // For example, clipLength 1.5 makes IsFinished turn true after about 1.5 seconds of Update
        // ticks; clipLength is set by hand, not read from animClip.
        timer = clipLength;
    }

    void Update()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
    }

    public override bool IsFinished
    {
        get
        {
            if (timer <= 0f)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

[CutsceneItemAttribute("Player", "PlayLoopedActionAnimation", CutsceneItemGenre.ActionItem)]
public class ActionPlayPlayerActionAnimationLooped : ActionPlayerAnimationBase
{
    /// <summary>
    /// A value of 0 or less means this action neither times nor stops the loop.
    /// </summary>
    public float loopCount;

    private float timer;

    protected override void DoActionImpl (InteractionContext context)
    {
        if(animClip == null) return;

        player.avatar.PlayLoopedActionAnimation(animClip, blendTime);

        if (loopCount > 0)
        {
            // With clipLength 2 and loopCount 2.5, the timer is 5 seconds; fractional counts work
            // because the field is a float.
            timer = clipLength * loopCount;
        }
    }

    protected override void PreAction ()
    {
		// Runs before base.PreAction. With no positive loopCount it clears WaitForActionToFinish
		// so the sequence does not wait on this action.
		if (loopCount <= 0)
        {
        	WaitForActionToFinish = false;
        }

		base.PreAction ();
	}

    void Update()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
    }

    public override bool IsFinished
    {
        get
        {
            // Reading this once the timer has run out also stops the looped animation, so the loop
            // ends when completion is polled; each later read stops it again.
            if (timer <= 0 && loopCount > 0)
            {
                player.avatar.StopLoopedActionAnimation();
                return true;
            }
            else if (loopCount <= 0)
            {
                return true;
            }
            return false;
        }
    }
}

/// <summary>
/// Shared base for animation actions. It holds the clip, blend time and hand-set clip length, and
/// caches the local player in PreAction so subclasses can use player in DoActionImpl.
/// </summary>
public class ActionPlayerAnimationBase:global::InteractionSystem.Actions.Action {
    public AnimationClip animClip;
    public float blendTime;
    public float clipLength;
    protected LocalPlayer player;

    /// <summary>
    /// Reports a missing clip as its only error.
    /// </summary>
    public override string ValidityErrors
    {
        get
        {
            var errors = "";

            if (animClip == null)
            {
                errors += "[Anim Clip] is not assigned";
            }

            return errors;
        }
    }

    protected override void PreAction ()
    {
        // The player is read fresh each time the action starts.
        player = ExplorableRoomLogic.instance.localPlayer;
    }
}

[CutsceneItemAttribute("Player", "SaySomething", CutsceneItemGenre.ActionItem)]
public class ActionPlayerSaySomething : global::InteractionSystem.Actions.Action
{
	public string Text="";
	public string DialogKey;
    public string phraseType = "thought";
	public DialogOptions options;
    /// <summary>
    /// Holds the banter panel opened by the last run; ReadyToEnqueue and IsFinished both test it
    /// against null.
    /// </summary>
    private UIBanterPanel panel = null;

    public override bool ReadyToEnqueue
    {
        // If some dialog box is showing, block the execution.
        get { return panel == null ; }
    }

    protected override void DoActionImpl (InteractionContext context)
    {
        LocalPlayer player = ExplorableRoomLogic.instance.localPlayer;

        // If the player already has a prop dialog open, this run shows nothing and panel keeps its
        // previous value.
        if (player.PropDialog != null) {
            return;
        }

        BeldaRel.ExecutionGraph graph = null;

        // A DialogKey takes priority over Text; if the lookup yields null, nothing is shown.
        if (!string.IsNullOrEmpty (DialogKey))
        {
            graph = QuestManager.Instance.GetDialogueByKey(DialogKey);
        } else {

            //Create the XML
            XMLNode node = XMLNodeHandler.convert(string.Format (@"<exg name='example1' >
					  <node id='0' type='Dialogue' emotion='{0}'>
						<text> {1} </text>
					  </node> 
					</exg>", phraseType, Text));

            // Builds a one-node dialogue graph from the inline XML, with phraseType as the emotion
            // attribute and Text as the spoken line, for example "thought" and "Hmm".
            graph = new ExecutionGraph ();
            graph.FromXML (node);
        }


        if (graph != null)
        {
            // Fresh options marked as player chat are passed, and the banter is anchored at
            // SpeechPoint, or at the player's transform when SpeechPoint is null.
            var dialogOptions = new DialogOptions() { isPlayerChat = true };
            player.PropDialog = UIGamePanelManager.Instance.BeginBanter(graph, player.SpeechPoint ?? player.transform, player.avatar, UIDialog.DialogType.Background, "", dialogOptions);
            // The same panel is stored on both the player and this action, so IsFinished waits
            // until it compares equal to null.
            panel = player.PropDialog;
        }
    }

    public override bool IsFinished
    {
        get
        {
            // This is also true when no panel was ever opened, for example after the early return
            // above.
            return panel == null;
        }
    }

    public override string ValidityErrors
    {
        get
        {
            var errors = "";

            // Base stuff.
            errors += base.ValidityErrors;

            // The action is valid when either a dialog key or inline text is given.
            if (string.IsNullOrEmpty (DialogKey) && string.IsNullOrEmpty (Text) )
            {
                errors += "[Dialog Key] is null and [Text] is null.";
            }

            return errors;
        }
    }
}

[CutsceneItemAttribute("Player", "SetAnimBool", CutsceneItemGenre.ActionItem)]
public class ActionPlayerSetAnimBool : global::InteractionSystem.Actions.Action
{
    public string parameter = "";
    public bool value = true;

    /// <summary>
    /// The player is read from the room on every access rather than cached.
    /// </summary>
    private LocalPlayer player
    {
        get
        {
            return ExplorableRoomLogic.instance.localPlayer;
        }
    }

    protected override void DoActionImpl (InteractionContext context)
    {
        // An empty parameter name makes the action a no-op.
        if(!string.IsNullOrEmpty(parameter))
        {
            player.avatar.SetAnimatorBool(parameter, value);
        }
    }
}

[CutsceneItemAttribute("Player", "PlayerSetLevel", CutsceneItemGenre.ActionItem)]
public class ActionPlayerSetLevel : global::InteractionSystem.Actions.Action
{
    public int targetLevelId;

    protected override void DoActionImpl (InteractionContext context)
    {
        Debug.Log("player set level called!!!");
        
        // The count is zeroed before AssignClass runs with targetLevelId.
        Item.ItemManager.Instance.RP.Count = 0;//clear rp
        StatsManager.Instance.AssignClass(targetLevelId);
    }
}

[CutsceneItemAttribute("Player", "StopActionAnimation", CutsceneItemGenre.ActionItem)]
public class ActionPlayerStopActionAnimations : global::InteractionSystem.Actions.Action
{
    protected override void DoActionImpl (InteractionContext context)
    {
        // Ends a looped action animation, such as one started with a non-positive loopCount, which
        // no timer stops.
        ExplorableRoomLogic.instance.localPlayer.avatar.StopLoopedActionAnimation();
    }
}

[CutsceneItemAttribute("Player", "ToggleNameTag", CutsceneItemGenre.ActionItem)]
public class ActionPlayerToggleNameTag:global::InteractionSystem.Actions.Action {
    public bool show = true;

    protected override void DoActionImpl (InteractionContext context)
    {
        LocalPlayer player = ExplorableRoomLogic.instance.localPlayer;
        // Players without a label are skipped; show true activates the label and false hides it.
        if(player.playerLabel)
        {
            player.playerLabel.gameObject.SetActive(show);
        }
    }
}

[CutsceneItemAttribute("Player", "WrongItemThought", CutsceneItemGenre.ActionItem)]
public class ActionPlayerWrongItemThought:global::InteractionSystem.Actions.Action {
    public string Text="";
    /// <summary>
    /// This field is private, so every wrong-item line uses the "thought" emotion.
    /// </summary>
    private string phraseType = "thought";
    public DialogOptions options;
    private UIBanterPanel panel = null;

    public override bool ReadyToEnqueue
    {
        // If some dialog box is showing, block the execution.
        get { return panel == null ; }
    }

    protected override void DoActionImpl (InteractionContext context)
    {
        LocalPlayer player = ExplorableRoomLogic.instance.localPlayer;

        if (player.PropDialog != null) {
            return;
        }
        // The wrong-item sound and head-shake play before the bubble, and only when no prop dialog
        // is already open.
        AudioService.Instance.UI.PlayUIAudio("WrongItem", 0);
        player.avatar.PlayAnimation("HeadShake" ,false);

        BeldaRel.ExecutionGraph graph = null;
        //Create the XML
        XMLNode node = XMLNodeHandler.convert(string.Format (@"<exg name='example1' >
				  <node id='0' type='Dialogue' emotion='{0}'>
					<text> {1} </text>
				  </node> 
				</exg>", phraseType, Text));

        // Uses the same one-node graph format as ActionPlayerSaySomething, built from Text alone.
        graph = new ExecutionGraph ();
        graph.FromXML (node);



        if (graph != null)
        {
            var dialogOptions = new DialogOptions() { isPlayerChat = true };
            player.PropDialog = UIGamePanelManager.Instance.BeginBanter(graph, player.SpeechPoint ?? player.transform, player.avatar, UIDialog.DialogType.Background, "", dialogOptions);
            panel = player.PropDialog;
        }
    }

    public override bool IsFinished
    {
        get
        {
            return panel == null;
        }
    }

    public override string ValidityErrors
    {
        get
        {
            var errors = "";

            // Base stuff.
            errors += base.ValidityErrors;

            // Text is required because there is no dialog key alternative.
            if ( string.IsNullOrEmpty (Text) )
            {
                errors += "[Text] is null.";
            }

            return errors;
        }
    }
}

[CutsceneItemAttribute("Player", "StopAndLock", CutsceneItemGenre.ActionItem)]
public class ActionSetPlayerLock : global::InteractionSystem.Actions.Action {

    public bool lockValue = true;
    public bool stopPlayer = false;
    public bool controlHUD = false;

    protected override void DoActionImpl (InteractionContext context)
    {
        // Stopping happens before locking, on both the local player's avatar and the room's own
        // player handling.
        if(stopPlayer)
        {
            ExplorableRoomLogic.instance.localPlayer.StopAvatar();
            ExplorableRoomLogic.instance.StopPlayer();
        }

        ExplorableRoomLogic.instance.SetPlayerLock(lockValue);

        // With controlHUD, locking hides the HUD and closes all dialogs; unlocking only shows the
        // HUD again, so closed dialogs stay closed.
        if (controlHUD)
        {
            if (lockValue)
            {
                UIGamePanelManager.Instance.HideHUDOverride();
                UIGamePanelManager.Instance.HideAllDialog();
            }
            else
            {
                UIGamePanelManager.Instance.ShowHUDOverride();
            }
        }
    }
}

[CutsceneItemAttribute("Player", "SwitchAnimation", CutsceneItemGenre.ActionItem)]
public class ActionSwitchPlayerAnim : ActionPlayerAnimationBase
{

    public enum AnimClipNames
    {
        Idle,
        Walk,
        Run
    }
    /// <summary>
    /// Its name is passed as the override key, so Walk becomes "Walk".
    /// </summary>
    public AnimClipNames animClipName;

    protected override void DoActionImpl (InteractionContext context = null)
    {
        // Uses the player cached by ActionPlayerAnimationBase.PreAction and replaces the named
        // clip with animClip.
        this.player.avatar.characterAnim.animator.SwitchOverrideAnimation(animClip,
            animClipName.ToString());
    }
}
