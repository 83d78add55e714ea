/*
 * Plays or stops sound groups on the target transform by the speed that a VisualAvatar reports; if
 * none is assigned, one is looked up in the parents. Each setting covers MinSpeed up to but not
 * including MaxSpeed. A group starts once when the speed enters its range and stops when it
 * leaves. A 0.2 second timer throttles this: speed updates are ignored while readyToPlay is false,
 * and each handled update restarts the timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioSwitchOnSpeedChange : MonoBehaviour
{
	[System.Serializable]
	public class SoundSpeedSetting
	{
		public string SoundGroup;
		[Range(0, 1)]
		public float Volume = 1;

		public float MinSpeed;
		public float MaxSpeed = 100;
		public float MaxDistanceToPlay;
	}

	public List<SoundSpeedSetting> soundSpeedSettings = new List<SoundSpeedSetting>();

	[SerializeField]
	private VisualAvatar targetVisualAvatar;

	[SerializeField]
	private Transform targetTransform;

    private bool readyToPlay;
	/// <summary>
	/// Groups this component has started, so a group already in range is not started again on each
	/// update.
	/// </summary>
	private List<string> soundGroupsPlaying = new List<string>();

    private const float TimerFrequency = 0.2f; // in seconds

    private void Awake()
    {
        if (targetTransform == null)
            targetTransform = transform;
    }

    private void Start()
	{
		if (targetVisualAvatar == null)
		{
			targetVisualAvatar = GetComponentInParent<VisualAvatar>();
		}
		if (targetVisualAvatar != null)
		{
			targetVisualAvatar.OnSpeedUpdate += OnSpeedUpdate;
		}

		foreach (SoundSpeedSetting setting in soundSpeedSettings)
		{
			if (!string.IsNullOrEmpty(setting.SoundGroup))
				AudioService.Instance.SFX.AddToSoundEffectsPool(setting.SoundGroup, Requests.RequestType.SoundEffectBundleDefault);
		}

        StartCoroutine(Timer());
	}

	private void OnSpeedUpdate(float speed)
	{
        if (readyToPlay == false)
            return;

        foreach (SoundSpeedSetting setting in soundSpeedSettings)
		{
			// e.g. with settings 0 to 2 and 2 to 100, a speed of 2 falls only in the second.
			if (speed >= setting.MinSpeed && speed < setting.MaxSpeed)
			{
                if (string.IsNullOrEmpty(setting.SoundGroup) == false && soundGroupsPlaying.Contains(setting.SoundGroup) == false)
				{
					AudioService.Instance.SFX.PlaySound(setting.SoundGroup, targetTransform, setting.Volume, 0);
					soundGroupsPlaying.Add(setting.SoundGroup);
				}
			}
			else
			{
                if (string.IsNullOrEmpty(setting.SoundGroup) == false)
				{
					AudioService.Instance.SFX.StopSoundOnTransform(setting.SoundGroup, targetTransform);
					soundGroupsPlaying.Remove(setting.SoundGroup);
				}
			}
		}

        StartCoroutine(Timer());
    }

    private IEnumerator Timer()
    {
        readyToPlay = false;
        yield return new WaitForSeconds(TimerFrequency);
        readyToPlay = true;
    }

	private void OnDisable()
	{
		foreach (SoundSpeedSetting setting in soundSpeedSettings)
		{
			if (string.IsNullOrEmpty(setting.SoundGroup) == false && AudioService.IsCreated)
				AudioService.Instance.SFX.StopSoundOnTransform(setting.SoundGroup, targetTransform);
		}
		soundGroupsPlaying.Clear();
		// Coroutines stop when the object is disabled, so this resets a flag that an unfinished
		// Timer may have left false.
		readyToPlay = true;
	}

	private void OnDestroy()
	{
		if (targetVisualAvatar != null)
		{
			targetVisualAvatar.OnSpeedUpdate -= OnSpeedUpdate;
		}
	}
}
