/*
 * Receives the aether amount the quest rewards manager passes in.
 */
using UnityEngine;

public class UIAetherReward : MonoBehaviour
{
    public void Populate(int amount)
    {
    }
}
