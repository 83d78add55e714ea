/*
 * Wraps a UIButton that starts disabled on Start; SetEnabled switches it later and needs Start to
 * have cached the button first.
 */
using UnityEngine;

public class CraftButton : MonoBehaviour {

    protected UIButton Button;
    public UICraftingPanel CraftingPanel;

    public bool IsEnabled;

    // Use this for initialization
    void Start ()
    {
        Button = GetComponent<UIButton>();

        SetEnabled(false);
    }

    public void SetEnabled(bool enabled)
    {
        Button.isEnabled = enabled;
    }

    void OnClick()
	{
    }

}
