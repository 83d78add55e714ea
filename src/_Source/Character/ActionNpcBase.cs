/*
 * Base for the NPC cutscene actions. PreAction finds the room prop named by NpcPropKey and takes
 * its AIPlayer as npc, which subclasses then drive. Readiness waits on the NPC's avatar, and
 * validation requires the key.
 */
using CinemaDirector;
using InteractionSystem;
using InteractionSystem.Actions;
using UnityEngine;

public class ActionNpcBase : Action
{
    public string NpcPropKey;

    protected Prop prop;
    protected AIPlayer npc;

    protected override void PreAction()
    {
        prop = ExplorableRoomLogic.instance.FindProp(NpcPropKey);

        // When the prop is missing, npc is not assigned and IsReady then returns true.
        if (prop == null)
        {
            Trace();
            Debug.LogError("Cannot find prop [" + NpcPropKey + "]");
            return;
        }

        npc = prop.gameObject.GetComponent<AIPlayer>();
    }

    public override bool IsReady
    {
        get
        {
            if (npc != null)
            {
                var avatarReady = npc.avatar != null && npc.avatar.Ready;
                // A Mob also counts as ready when it has a battle indicator, even if its avatar is
                // not ready.
                var mob = npc as Mob;
                return mob ? (avatarReady || mob.battleIndicator != null) : avatarReady;
            }

            return true;
        }
    }

    public override string ValidityErrors
    {
        get
        {
            var errors = "";
            errors += base.ValidityErrors;

            if (string.IsNullOrEmpty(NpcPropKey))
                errors += "\n[NPC] is not assigned.";

            return errors;
        }
    }
}
