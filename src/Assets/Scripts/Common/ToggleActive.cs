/*
 * Flips target's active state through NGUITools on click, doing nothing when target is unassigned.
 */
using UnityEngine;

public class ToggleActive : MonoBehaviour {

    public GameObject target;

    public bool state {
        get{
            return target.activeSelf;
        }
    }
	void Start () {
	
	}
	
	void OnClick () {
        if (target != null)
            NGUITools.SetActive(target, !state);
	}
}
