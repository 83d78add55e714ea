/*
 * Writes a fixed string into the UILabel on a target object when the interaction action runs.
 */
using InteractionSystem.Actions;
using UnityEngine;

public class ActionSetLabel : Action {
    public string Value = "";

    public GameObject Target;

    /// <summary>
    /// Fetches the component on every access rather than caching it.
    /// </summary>
    private UILabel label => Target.GetComponent<UILabel>();

    protected override void DoActionImpl(InteractionContext context) {
        // Does nothing when the target has no UILabel.
        if (!label) return;

        label.text = Value;
    }
}
