/*
 * A state is a GameObject whose name is its state name and whose parent holds the GenericFSM.
 * Triggers are collected from it and its children, but actions and conditions only from its own
 * components. Each list is rebuilt on every access.
 */
using System.Collections.Generic;
using System.Linq;
using InteractionSystem.Actions;
using InteractionSystem.Conditions;
using InteractionSystem.Triggers;
using UnityEngine;

public class GenericState : MonoBehaviour
{
    protected GenericFSM stateMachine { get { return transform.parent.GetComponent<GenericFSM>(); } }

    public int Key;

    public string StateName { get { return gameObject.name; } }

    public List<Trigger> Triggers
    {
        get { return GetComponentsInChildren<Trigger>().ToList(); }
    }

    public List<Action> Actions
    {
        get { return GetComponents<Action>().ToList(); }
    }

    public List<Condition> Conditions 
    { 
        get { return GetComponents<Condition>().ToList(); }
    }
}
