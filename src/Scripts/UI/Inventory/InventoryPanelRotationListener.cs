/*
 * Plays a rotation sound as the object's z angle changes, rate-limited by a 3-degree threshold.
 * The stored angle moves only when a sound plays.
 */
using UnityEngine;

public class InventoryPanelRotationListener : MonoBehaviour
{
    private const int Threshold = 3;

    private int _currentRotationDegree;

    /// <summary>
    /// The write is ignored unless the new whole-degree angle differs from the stored one and
    /// either jumps more than 3 degrees or lands on a multiple of 3. From 10, a move to 11 is
    /// ignored, 12 plays a sound and is stored, and 17 after that also plays because it is 5 away.
    /// A wrap from 359 to 0 counts as a jump of 359.
    /// </summary>
    private int currentRotationDegree
    {
        set
        {
            // The bitwise | evaluates both sides, but for bools it gives the same result as ||.
            if (_currentRotationDegree != value &&
                    (Mathf.Abs(_currentRotationDegree - value) > Threshold | value % Threshold == 0))
            {
                AudioService.Instance.UI.PlayUIAudio("InventoryRotate");
                _currentRotationDegree = value;
            }
        }
    }

    /// <summary>
    /// Seeds the stored angle so that the first frame does not trigger a sound.
    /// </summary>
    void Start()
    {
        _currentRotationDegree = Mathf.FloorToInt(transform.localEulerAngles.z);
    }

    // Update is called once per frame
    void Update()
    {
        currentRotationDegree = Mathf.FloorToInt(transform.localEulerAngles.z);
    }
}
