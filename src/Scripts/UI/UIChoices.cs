/*
 * Holds the dialog's list of UIChoice entries, and caches its DrawWorldToGUI component in Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIChoices : MonoBehaviour
{
    public UIDialog dialog;
    public DrawWorldToGUI snap;
    public List<UIChoice> Choices = new List<UIChoice>();

    void Start()
    {
        snap = this.GetComponent<DrawWorldToGUI>();
    }
}
