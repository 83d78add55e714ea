/*
 * Drives a toast with a message, a progress label and a slider. Show activates it, resets it to
 * empty text and zero progress, and returns UpdateProgress so the caller can move the bar until
 * Hide.
 */
using UnityEngine;

// A message bar with a progress bar, for long downloads; Show returns the handler that moves the bar.
public class ProgressToastUIController : MonoBehaviour
{
    public delegate void UpdateToastProgressHandler(string progressText, float progress);

    [SerializeField]
    private UILabel messageLabel;

    [SerializeField]
    private UILabel progressLabel;

    [SerializeField]
    private UISlider progressBar;

    public UpdateToastProgressHandler Show(string message)
    {
        gameObject.SetActive(true);
        messageLabel.text = message;
        UpdateProgress("", 0f);
        return UpdateProgress;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void UpdateProgress(string progressText, float progress)
    {
        if (progressLabel != null)
        {
            progressLabel.text = progressText;
        }
        if (progressBar != null)
        {
            // Progress is clamped to 0..1, so 1.4 shows a full bar; a missing label or slider is
            // skipped.
            progressBar.value = Mathf.Clamp01(progress);
        }
    }
}
