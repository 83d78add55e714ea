/*
 * Base marker that a MusicPlaylist counts as active while triggered. It waits for the
 * BundleManager to initialise before calling Initialise. Subclasses override Initialise to
 * subscribe to their events and call the base version when they are ready.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(MusicPlaylist))]

public class MusicCondition : MonoBehaviour
{
	public int priority;
	public bool canFail = true;
	protected MusicPlaylist playlist;

    public float TimeTriggered { get; private set; }

    public bool Initialised { get; private set; }

    void Awake()
	{
		playlist = GetComponent<MusicPlaylist>();
	}

	IEnumerator Start()
    {
		while (!Bundles.BundleManager.Instance.IsInitialized)
		{
			yield return null;
		}
		Initialise();
	}

	[ContextMenu("Test Trigger")]
	public void TriggerConditionMet()
	{
		TimeTriggered = Time.time;
		playlist.AddTriggeredCondition(this);
    }

	[ContextMenu("Test Trigger Fail")]
	public void TriggerConditionFail()
	{
		// A failure is ignored when canFail is false, so the condition stays triggered.
		if (canFail && playlist)
		{ 
			playlist.RemoveTriggeredCondition(this);
        }
	}

	protected virtual void Initialise()
	{
		Initialised = true;
	}
}
