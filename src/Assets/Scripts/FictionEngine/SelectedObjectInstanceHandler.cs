/*
 * Publishes the component through a static field when it starts. PassDataAndBegin enables the
 * attached LockToMousePosition and shows the given text. Start must run before PassDataAndBegin,
 * because Start fetches the lock component that PassDataAndBegin uses.
 */
using UnityEngine;

public class SelectedObjectInstanceHandler : MonoBehaviour
{
    private LockToMousePosition lockToMousePosition;
    public static SelectedObjectInstanceHandler instance;
    public UILabel label;

    // Use this for initialization
    void Start()
    {
        // Each Start overwrites the static field, so the component that started last is the one
        // the static field refers to.
        instance = this;
        lockToMousePosition = GetComponent<LockToMousePosition>();
    }

    public void PassDataAndBegin(string s)
    {
        lockToMousePosition.enabled = true;
        label.text = s;
    }

    void OnDragEnd()
    {
        Debug.Log("bag it up");
    }

    // Update is called once per frame
    void Update()
    {

    }
}
