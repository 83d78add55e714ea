/*
 * Writes a description into its label and does nothing when no label is assigned.
 */
using UnityEngine;

public class UIQuestDescriptionManager : MonoBehaviour
{
    [SerializeField]
    private UILabel descriptionLabel;

    public void Populate(string description)
    {
        if (descriptionLabel == null)
        {
            return;
        }

        descriptionLabel.text = description;
    }
}
