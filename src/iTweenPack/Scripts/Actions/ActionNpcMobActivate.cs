/*
 * Activates the Mob component on the NPC prop found by NpcPropKey and attaches it to the Prop
 * holding this action, with the win and lose state names. It then spawns the mob locally and
 * refreshes its visual. The action finishes when that mob's avatar reports Ready, and is invalid
 * while NpcPropKey is empty.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [CutsceneItem("NPC Mobs", "MobActivateByKey", CutsceneItemGenre.GlobalItem)]
    public class ActionNpcMobActivate : Action
    {
        public string StateOnWin;
        public string StateOnLose;
        public string NpcPropKey;

        Mob mob;

        protected override void DoActionImpl(InteractionContext context)
        {
            // the npc
            Prop prop = ExplorableRoomLogic.instance.FindProp( NpcPropKey );
            if (prop == null)
            {
                Trace();
                Debug.LogError("Cannot find prop [" + NpcPropKey + "]");
            }

            AIPlayer npc = prop.gameObject.GetComponent<AIPlayer>();

            // the mob
            Prop holder = NGUITools.FindInParents<Prop>(transform);
            mob = npc.GetComponent<Mob>();
            mob.gameObject.SetActive(true);

            mob.AttachToProp(holder.Path, StateOnWin, StateOnLose);
            mob.SpawnLocal();
            mob.UpdateVisual();
        }

        public override bool IsFinished
        {
            get
            {
                // mob stays null until DoActionImpl sets it, so IsFinished is false before then.
                return mob && mob.avatar.Ready;
            }
        }

        public override string ValidityErrors
        {
            get
            {
                string msg = "";
                // Base errors come first, null by default; appending null adds nothing.
                msg += base.ValidityErrors;
                if (string.IsNullOrEmpty(NpcPropKey))
                {   
                    msg +="[NPC Prop Key] is not assigned to a string value.";
                }
                return msg;
            }
        }
    }
}
