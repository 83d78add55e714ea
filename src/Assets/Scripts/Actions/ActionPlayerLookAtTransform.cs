/*
 * Turns the local player to face either an NPC found by prop key or an explicit transform.
 * PreAction resolves the key to a prop and its AIPlayer before DoActionImpl uses them.
 * ValidityErrors reports when neither target or both targets are set.
 */
using CinemaDirector;
using UnityEngine;

namespace InteractionSystem.Actions
{
[CutsceneItemAttribute( "LocalPlayer", "LookAtTransform", new CutsceneItemGenre[] { CutsceneItemGenre.GenericAction } )]
public class ActionPlayerLookAtTransform : InteractionSystem.Actions.Action
{
	public Transform Target;

	public string NpcPropKey;

	// Filled by PreAction. Stays null when the key is empty or no prop matches.
	protected Prop prop;
	protected AIPlayer npc;

	private LocalPlayer player { get { return ExplorableRoomLogic.instance.localPlayer; } }

	protected override void PreAction()
	{
		if(!string.IsNullOrEmpty(NpcPropKey))
		{
			prop = ExplorableRoomLogic.instance.FindProp(NpcPropKey);
			if(prop == null)
			{
				// When the prop is missing, npc is left unset and DoActionImpl falls through to
				// Target if one is assigned.
				Trace();
				return;
			}

			npc = prop.gameObject.GetComponent<AIPlayer>();
		}
	}

	protected override void DoActionImpl( InteractionContext context )
	{
		if(!string.IsNullOrEmpty(NpcPropKey) || Target != null)
		{
			// The NPC key takes priority over Target when both are set.
			if(!string.IsNullOrEmpty(NpcPropKey) && prop != null)
			{
				player.RotateToFace(npc.transform);
			}
			else if(Target != null)
			{
				player.RotateToFace(Target);
			}
		}
	}

	public override bool IsFinished
	{
		get
		{
			return true; // instantaneous
		}
	}

	public override string ValidityErrors
	{
		get
		{
			string sErrorLog = "";

			// Base errors come first; the checks below append at most one message.
			sErrorLog += base.ValidityErrors;

			// CHECKS
			if(string.IsNullOrEmpty(NpcPropKey) && Target == null)
			{
				sErrorLog += "Target and [NPC] is not assigned - you must assign one.";
			}
			else if(!string.IsNullOrEmpty(NpcPropKey) && Target != null)
			{
				sErrorLog += "Target and [NPC] are both assigned - you can only assign one.";
			}
			return sErrorLog;
		}
	}
}
}
