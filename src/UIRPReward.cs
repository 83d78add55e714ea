/*
 * Shows an RP reward amount as plain text in its label.
 */
using UnityEngine;

public class UIRPReward : MonoBehaviour
{
    public UILabel amountLabel;

    public void Populate(int amount)
    {
        this.amountLabel.text = amount.ToString();
    }
}
