/*
 * Seats an NPC prop on a mine cart or takes it off. PreAction finds the prop by NpcPropKey and its
 * AIPlayer, and IsReady waits for that player's avatar to load. Riding stops and freezes the NPC,
 * sets the Sitting animator flag and parents it to the cart's ride point or to the follower
 * itself. Leaving clears the flag and unparents it.
 */
using UnityEngine;
using CinemaDirector;
using AW_SplineTools;

namespace InteractionSystem.Actions
{
    [CutsceneItem("MineCarts", "Npc Ride", CutsceneItemGenre.GlobalItem)]
    public class ActionMineCartNpcRide : ActionMineCartBase
    {
        public bool ride = true;
        public string NpcPropKey;

        protected Prop prop;
        protected AIPlayer npc;

        protected override void PreAction()
        {
            // The base call comes first so pathFollower is resolved before DoActionImpl runs.
            base.PreAction();

            // the npc
            prop = ExplorableRoomLogic.instance.FindProp(NpcPropKey);
            if (prop == null)
            {
                Trace();
                Debug.LogError("Cannot find prop [" + NpcPropKey + "]");
            }

            npc = prop.gameObject.GetComponent<AIPlayer>();
            
        }

        public override bool IsReady
    	{
    		// Props without an AIPlayer are ready at once; otherwise the avatar must exist and
    		// report Ready.
    		get {
                // if the npc's loaded
                return npc == null || (npc.avatar != null && npc.avatar.Ready);
    		}
        }

        protected override void DoActionImpl(InteractionContext context)
        {
            // Without an AIPlayer, the prop's own transform and any child Animator are used
            // instead.
            Transform t = (npc != null) ? npc.transform : prop.transform;
            if (ride)
            {
                // Riding without a resolved path follower does nothing.
                if (pathFollower)
                {
                    if (npc)
                    {
                        npc.StopAvatar();
                        npc.DisableLocomotion();

                        npc.avatar.SetAnimatorBool("Sitting", true);
                    }
                    else
                    {
                        Animator anim = t.GetComponentInChildren<Animator>();
                        if( anim )
                            anim.SetBool("Sitting", true);
                    }
                    
                    t.parent = (pathFollower.ridePoint != null) ? pathFollower.ridePoint : pathFollower.transform;
                    t.Reset();
                }
            }
            else
            {
                if (npc)
                {
                    npc.avatar.SetAnimatorBool("Sitting", false);
                }
                else
                {
                    Animator anim = t.transform.GetComponentInChildren<Animator>();
                    if( anim )
                        anim.SetBool("Sitting", false);
                }
                t.parent = null;
            }
        }
    }
}
