/*
 * Picks one entry of StateNames at random and switches the Prop on this GameObject, or else the
 * nearest one in its parents, to that state. It throws if no Prop is found. ValidityErrors reports
 * each empty name and an empty list.
 */
using System;
using UnityEngine;
using InteractionSystem.Actions;
using CinemaDirector;
using CutsceneItemAttribute = CinemaDirector.CutsceneItemAttribute;

[Serializable]
[CutsceneItemAttribute("Props", "ChangeState", CutsceneItemGenre.ActionItem)]
public class ActionChangeRandomState:global::InteractionSystem.Actions.Action {

   
    public string[] StateNames;

    public Prop prop
    {
        get
        {
            // The Prop is looked up again on every access, first on this GameObject and then in
            // its parents.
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
		// A Weight of 0 becomes int.MaxValue; any other value is kept.
		if (Weight == 0)
		{
			Weight = int.MaxValue;
		}
	}

    protected override void DoActionImpl (InteractionContext context)
    {
        // The int overload of Random.Range excludes the maximum, so with three names i is 0, 1 or
        // 2.
        int i = UnityEngine.Random.Range(0, this.StateNames.Length);
        ChangeState(this.StateNames[i]);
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

            foreach (var stateName in StateNames)
            {
                if (string.IsNullOrEmpty (stateName))
                {
                    errors += "\n[State Name] is NULL or Empty.";
                }
            }

            if (StateNames.Length < 1)
            {
                errors += "\n[State Names] has no states defined.";
            }

            return errors;
        }
    }
}
