/*
 * Parents target to the path follower chosen by ActionMineCartBase, then places it at the given
 * local offset and Euler rotation.
 */
using UnityEngine;
using CinemaDirector;
using AW_SplineTools;
using AW_DataStructures;
using AW_SplineTools.SimpleJSON;

namespace InteractionSystem.Actions
{
    [CutsceneItem("MineCarts", "Attach Target", CutsceneItemGenre.GlobalItem)]
    public class ActionMineCartAttachTarget : ActionMineCartBase
    {
        public Transform target;
        public Vector3 offset;
        public Vector3 rotation;

        protected override void DoActionImpl(InteractionContext context)
        {
            target.parent = pathFollower.transform;
            target.localPosition = offset;
            // rotation is read as Euler degrees relative to the follower.
            target.localRotation = Quaternion.Euler(rotation);
        }
    }
}
