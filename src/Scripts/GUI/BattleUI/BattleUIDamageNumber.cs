/*
 * Animates one floating combat number: a Set overload fills the label and damage-type icon,
 * SetColor picks the gradient, size and destination of the position tween, and OnFinished hands
 * the slot back through the stored callback. Non-negative amounts slide sideways to one of five
 * heights chosen by the slot, while negative amounts and text messages tween to the local origin
 * in green or purple.
 */
using System;
using UnityEngine;

public class BattleUIDamageNumber : MonoBehaviour
{
    public const int DAMAGE_NUMBER_HORIZONTAL_OFFSET = 60;
    //vertical positions
    private int[] destinationCycles = {-60, 0, 60, 120, 180};
    public const float DAMAGE_NUMBER_SIZE_SCALE = 2.5f;
    public UILabel amountLabel;
    public TweenPosition tweenPosition;
    private Action<int> oncompleteFunction;
    int cycleNumber;
    public ParticleSystem particles;
    public Color redTop;
    public Color redBottom;
    public Color purpleTop;
    public Color purpleBottom;
    public Color greenTop;
    public Color greenBottom;
    public GameObject fireIcon;
    public GameObject waterIcon;
    public GameObject electricIcon;

    /// <summary>
    /// Text messages take the green branch with all icons hidden; the 5000 passed as amount is not
    /// read on that branch.
    /// </summary>
    public void Set(string text, Action<int> onComplete, int cycle)
    {
        amountLabel.text = text;
        fireIcon.gameObject.SetActive(false);
        waterIcon.gameObject.SetActive(false);
        electricIcon.gameObject.SetActive(false);
        SetColor(true, cycle, onComplete, false, 5000);
    }

    public void Set(int amount, int cycle, Action<int> onComplete, bool moveWest, string damageType)
    {



        // The label shows only the magnitude; the sign stays in amount to pick the branch in
        // SetColor.
        amountLabel.text = Math.Abs(amount).ToString();
        // Only the exact strings Fire, Water and Electric show an icon; any other value, null
        // included, hides all three.
        switch (damageType)
        {
            case "Fire":
                fireIcon.gameObject.SetActive(true);
                break;
            case "Water":
                waterIcon.gameObject.SetActive(true);
                break;
            case "Electric":
                electricIcon.gameObject.SetActive(true);
                break;
            default:
                fireIcon.gameObject.SetActive(false);
                waterIcon.gameObject.SetActive(false);
                electricIcon.gameObject.SetActive(false);
                break;
        }

        SetColor(amount < 0, cycle, onComplete, moveWest, amount);

    }

    /// <summary>
    /// moveWest chooses purple over green on the negative branch, and on the damage branch it sends
    /// the number left instead of right.
    /// </summary>
    private void SetColor(bool badForYou, int cycle, Action<int> onComplete, bool moveWest, int amount)
    {

        if (badForYou)
        {
            tweenPosition.to = new Vector3(0f, 0f);
            tweenPosition.PlayForward();
            oncompleteFunction = onComplete;
            cycleNumber = cycle;
            amountLabel.gradientTop = moveWest ? purpleTop : greenTop;
            amountLabel.gradientBottom = moveWest ? purpleBottom : greenBottom;
            if (particles)
            {
                particles.startColor = moveWest ? purpleTop : greenTop;
            }

        }

        else
        {
            amountLabel.gradientTop = redTop;
            amountLabel.gradientBottom = redBottom;
            // Example: amount 12 gives size 21, a label height of (int)(21 * 2.5) = 52 and a
            // target x of 60 + 21 = 81, or -81 when moving west.
            int size = SetMagnitude(amount);
            amountLabel.height = (int)(size * DAMAGE_NUMBER_SIZE_SCALE);
            tweenPosition.to = moveWest ? new Vector3(-(DAMAGE_NUMBER_HORIZONTAL_OFFSET + size), destinationCycles[cycle]) : new Vector3(DAMAGE_NUMBER_HORIZONTAL_OFFSET + size, destinationCycles[cycle]);
            tweenPosition.PlayForward();
            oncompleteFunction = onComplete;
            cycleNumber = cycle;
            if (particles)
            {
                particles.startColor = redTop;
            }

        }
    }

    /// <summary>
    /// Maps damage to a label size in steps; the ranges cover every integer from 0 upward, and
    /// anything above 40 gets 39.
    /// </summary>
    private int SetMagnitude(int amount)
    {
        if (Between( amount, 0, 5)) { return 16; }
        if (Between(amount, 6, 10)) { return 18; }
        if (Between(amount, 11, 15)) { return 21; }
        if (Between( amount, 16, 25)) { return 26; }
        if (Between( amount, 26, 40)) { return 32; }
        return 39;
    }

    /// <summary>
    /// Set must have run first so the callback is present; the slot is passed back so the
    /// controller can release it.
    /// </summary>
    public void OnFinished()
    {
        oncompleteFunction(cycleNumber); // delegate to remove this number from the slot
    }

    private static bool Between(int value, int left, int right)
    {
        return value >= left && value <= right;
    }
}
