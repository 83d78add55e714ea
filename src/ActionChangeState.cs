/*
 * Switches the owning Prop to StateName, or to OptionalQuickResetState when the parent Trigger
 * fired during initialisation and that state is set. The Trigger is looked up once in Awake, while
 * the Prop is looked up on every access. ChangeState throws a UnityException when no Prop is
 * found.
 */
using UnityEngine;
using InteractionSystem.Actions;
using InteractionSystem.Triggers;
using CinemaDirector;
using CutsceneItemAttribute = CinemaDirector.CutsceneItemAttribute;

[System.SerializableAttribute]
[CutsceneItemAttribute("Props", "ChangeState", CutsceneItemGenre.ActionItem)]
public class ActionChangeState:global::InteractionSystem.Actions.Action
{
    public string StateName;
    public string OptionalQuickResetState;

    protected Trigger Trigger { get; private set; }

    public Prop prop
    {
        get
        {
            var prop = gameObject.GetComponent<Prop>();
            if (!prop)
            {
                prop = NGUITools.FindInParents<Prop>(transform);
            }
            
            return prop;
        }
    }

    private void Awake()    //added to hack around no default value for int
    {
        if(Weight == 0)
        {
            Weight = int.MaxValue;
        }
        // The Trigger is cached here, so one added to the parents after Awake is not seen.
        Trigger = NGUITools.FindInParents<Trigger> (gameObject);
    }

    protected override void DoActionImpl (InteractionContext context)
    {
        // With StateName "Open" and OptionalQuickResetState "OpenIdle", a trigger fired during
        // initialisation jumps straight to "OpenIdle", while a normal firing goes to "Open".
        if (Trigger 
            && Trigger.TriggeredDuringInitialisation 
            && !string.IsNullOrEmpty (OptionalQuickResetState))
        {
            ChangeState (OptionalQuickResetState);
        }
        else
        {
            ChangeState(StateName);
        }
    }

    protected void ChangeState (string stateName)
    {
        if (!prop)
        {
            throw new UnityException ("You're trying to change state on something that isn't a prop!");
        }

        prop.ChangeState(stateName);
    }

    public override string ValidityErrors
    {
        get
        {
            var errors = "";

            // Base stuff.
            errors += base.ValidityErrors;

            if (string.IsNullOrEmpty (StateName))
            {
                errors += "\n[State Name] is NULL or Empty.";
            }

            return errors;
        }
    }
}
