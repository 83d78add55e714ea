/*
 * Cutscene action that runs every Action component on groupObject in ascending Weight order,
 * inside one user transaction named ActionGroup. Awake gathers the actions; DoActionImpl starts a
 * coroutine that opens the transaction, runs the actions through StartSafeCoroutine and closes the
 * transaction once they are done. IsFinished stays false while the transaction is open, and
 * OnDisable closes it if the object is disabled mid-run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CinemaDirector;
using InteractionSystem.Actions;
using Requests;
using UnityEngine;

[CutsceneItem("None", "ActionGroup", new[]
 {
     CutsceneItemGenre.ActionItem
 })]
public class ActionGroup : Action
{

    [SerializeField]
    private GameObject groupObject;
    public GameObject GroupObject { get { return groupObject; } }
    
    private bool isRunning;

    private IEnumerable<Action> actions;

    public override bool IsFinished { get { return !isRunning; } }

    private void Awake()
    {
        if (!groupObject)
        {
            return;
        }
        Action[] foundActions = groupObject.GetComponents<Action>();
        if (foundActions != null || foundActions.Length != 0)
        {
            // OrderBy is deferred, so the list is sorted again each time it is enumerated.
            actions = new List<Action>(foundActions).OrderBy(w => w.Weight);
        }
        isRunning = false;
    }

    private void OnDisable()
    {
        StopRunningActions();
    }

    protected override void DoActionImpl(InteractionContext context)
    {
        StartCoroutine(RunActionsCoroutine(context));
    }

    private IEnumerator RunActionsCoroutine(InteractionContext context)
    {
        StartRunningActions();
        SafeCoroutine sc = this.StartSafeCoroutine(RunActionsSubCoroutine(context));
        yield return sc.coroutine;
        StopRunningActions();
    }

    private IEnumerator RunActionsSubCoroutine(InteractionContext context)
    {
        if (actions == null)
            yield break;
        // Actions marked WaitForActionToFinish hold the loop until they end; the rest are started
        // and left running, so the group can finish before they do.
        foreach (Action a  in actions)
        {
            if (a.WaitForActionToFinish)
            {
                yield return StartCoroutine(a.DoAction(context));
            }
            else
            {
                StartCoroutine(a.DoAction(context));
            }
        }
    }

    private void StartRunningActions()
    {
        // The isRunning guard keeps Start and End paired, so the transaction is opened and closed
        // at most once per run.
        if (isRunning)
        {
            return;
        }
        RequestManager.Instance.UserTransactionStack.Start(GameCore.Instance.SmartFox, "ActionGroup");
        isRunning = true;
    }


    private void StopRunningActions()
    {
        if (!isRunning)
        {
            return;
        }
        RequestManager.Instance.UserTransactionStack.End("ActionGroup");
        isRunning = false;
    }

    public override string ValidityErrors
    {
        get
        {
            string errors = "";
            errors += base.ValidityErrors;
            if (groupObject == null)
            {
                errors += "\n[Group Object] is null.";
            }
            return errors;
        }
    }
}
