/*
 * Base for mine-cart actions: PreAction picks the first AW_PathFollower in the scene whose nameId
 * equals pathFollowerNameId. When the id is empty or nothing matches, pathFollower is left
 * unchanged.
 */
using UnityEngine;
using CinemaDirector;
using AW_SplineTools;

namespace InteractionSystem.Actions
{
    public class ActionMineCartBase : Action
    {
        public string pathFollowerNameId = "";

        protected AW_PathFollower pathFollower;

        /// <summary>
        /// Overrides Initialize without calling the base, so the execution state and PropState
        /// cache are not reset here.
        /// </summary>
        public override void Initialize()
        {
        }

        protected override void PreAction()
        {

            if( pathFollowerNameId != "" )
            {
                AW_PathFollower[] followers = GameObject.FindObjectsOfType<AW_PathFollower>();
                foreach( AW_PathFollower pf in followers )
                {
                    if( pf.nameId == pathFollowerNameId )
                    {
                        pathFollower = pf;
                        return;
                    }
                }
            }
            
        }
    }
}
