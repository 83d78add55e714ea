/*
 * Disables the required UIButton on Awake, so it starts non-interactive.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class ButtonDisabler : MonoBehaviour
{
    void Awake() {
        this.GetComponent<UIButton>().isEnabled = false;
    }
}
