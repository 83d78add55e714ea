/*
 * A single selectable dialog choice. Clicks and drops are ignored until a wait time has passed
 * since the label was set or SetWaitTime ran. After that, a click either finishes the dialog's
 * typewriter text or, once the dialog is ready, sends ChoiceId to UIDialog.Next. The choice shows
 * either a text label or a quest category icon, and each setter hides the other.
 */
using UnityEngine;
using Bundles;

public class UIChoice : MonoBehaviour
{
    public UIDialog dialog;
    public UILabel label;
    public UITexture labeltexture;
	public int ChoiceId;
	public bool forwardPressesToLocalPlayer = false;

    TweenScale[] scales;
    private float timeStarted;

	void OnClick()
	{
        if (Time.time - timeStarted < waitTime)
        {
            return;
        }

        // A click during typing only completes the text, so a second click is needed to advance.
        if (dialog && !dialog.IsReady)
        {
            dialog.phrase.Typewriter.End();
        }
        else
        {
            Next();
        }

        // Runs after either branch, so a forwarded click also reaches the local player.
        if (forwardPressesToLocalPlayer)
        {
            ExplorableRoomLogic.instance.localPlayer.FakeItemClick();
        }
	}

	void OnDrop(GameObject go)
	{
        if (Time.time - timeStarted < waitTime)
        {
            return;
        }

        if (forwardPressesToLocalPlayer)
		{
			// A drop counts as a click only when the local player accepts it.
			if (ExplorableRoomLogic.instance.localPlayer.FakeDrop())
			{
				OnClick();
			}
		}
	}
	
    void OnEnable()
    {
        scales = GetComponentsInChildren<TweenScale>();
    }

    /// <summary>
    /// Puts each child TweenScale back at its from scale and rewinds it, so the choice animates
    /// again on its next enable.
    /// </summary>
    void OnDisable()
    {
        if (scales != null)
        {
            for (int i = 0; i < scales.Length; i++)
            {
                scales[i].transform.localScale = scales[i].from;
                scales[i].enabled = true;
                scales[i].ResetToBeginning();
            }
        }
    }

    public void SetWaitTime()
    {
        timeStarted = Time.time;
        // The first call on this choice waits 0.25 seconds, and later calls wait 0.15.
        waitTime = firstWait ? 0.25f : 0.15f;
        firstWait = false;
    }

	public void SetID(int id)
	{
		ChoiceId = id;
	}

    public void SetLabel(string choice)
    {
        if (!label)
        {
            Debug.LogError("UIChoice: No UILabel set!");
            return;
        }

        if (labeltexture)
        {
            labeltexture.gameObject.SetActive(false);
        }
        label.gameObject.SetActive(true);
        label.text = choice;

        timeStarted = Time.time;
        // A freshly set text label blocks input for 0.7 seconds.
        waitTime = 0.7f;
    }

    private bool firstWait = true;
    private float waitTime = 0.9f;

    public void SetQuestLabel(QuestSystem.Quest.CategoryIconType categoryIcon)
    {
        if (!labeltexture)
        {
            Debug.LogError("UIChoice: No UITexture set!");
            return;
        }

        if (label)
        {
            label.gameObject.SetActive(false);
        }
        labeltexture.gameObject.SetActive(true);
        BundleKey bundleKey = QuestSystem.Quest.CreateCategoryIconBundleKey(categoryIcon);
		StartCoroutine(BundleManager.Instance.DownloadAndSetUITexture(labeltexture, bundleKey));
    }

    private void Next()
    {
		dialog.Next( ChoiceId );
    }
}
