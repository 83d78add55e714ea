/*
 * Marked Obsolete. It inherits all behaviour from ActionChangeState and only declares three
 * serialized fields, while RequireComponent makes Unity add a TriggerRealtime to the same
 * GameObject.
 */
using System;
using UnityEngine;
using InteractionSystem.Actions;
using InteractionSystem.Triggers;
using CinemaDirector;
using CutsceneItemAttribute = CinemaDirector.CutsceneItemAttribute;


[Obsolete]
[Serializable]
[CutsceneItemAttribute("Props", "ChangeStateManaged", CutsceneItemGenre.ActionItem)]
[RequireComponent (typeof (TriggerRealtime))]
    public class ActionChangeStateManaged : ActionChangeState {

        [SerializeField] private TriggerRealtime waitTriggerOnDeniedState;

        [SerializeField] protected float minOverrideTriggerInterval;
        [SerializeField] protected float maxOverrideTriggerInterval;
    }
