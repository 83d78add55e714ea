using UnityEngine;

// The cog on a room portal: turns while the portal's transition counts down (TriggerTransitionWithCustomAction).
public class TransitionCogController : MonoBehaviour
{
    public float degreesPerSecond = 90f;
    public bool IsActive { get; private set; }

    public void SetStateToActive(bool active)
    {
        IsActive = active;
    }

    void Update()
    {
        if (IsActive)
            transform.Rotate(0f, 0f, degreesPerSecond * Time.deltaTime);
    }
}
