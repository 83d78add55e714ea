/*
 * Counts a label up from StartNumber to EndNumber at TicksPerSec, starting in Start. The value is
 * shown as a truncated integer and stops exactly at the end value.
 */
using UnityEngine;

public class TweenLabel : MonoBehaviour {
    public UILabel label;
    public float TicksPerSec = 30;
    public float StartNumber = 0;
    public float EndNumber = 25;

    private float currentNumber = 0;

    private bool begin = false;
    public int DecimalPlace = 1;

    public void SetCount(int count, int startCount = 0) {
        StartNumber = startCount;
        EndNumber = count;
        // The rate equals the target, so counting from 0 always takes about one second; from
        // startCount it takes (count - startCount) / count seconds.
        TicksPerSec = EndNumber;
    }

    /// <summary>
    /// SetCount must be called before Start runs to take effect. Without a label the count never
    /// starts.
    /// </summary>
    private void Start() {
        if (!label) return;

        label.text = StartNumber.ToString();

        currentNumber = StartNumber;
        begin = true;
    }

    private void Update() {
        if (!begin) {
            return;
        }

        currentNumber = currentNumber + TicksPerSec * Time.deltaTime;

        // Clamps the last step so that the final label shows EndNumber exactly.
        if (currentNumber >= EndNumber) {
            currentNumber = EndNumber;

            begin = false;
        }

        label.text = ((int) currentNumber).ToString();
    }
}
