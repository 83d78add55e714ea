/*
 * Plays registered UI clips by ID through a fixed pool of 16 AudioSources created in Awake on one
 * child object. Clips must be registered with AddUIAudioClip before PlayUIAudio or StopUIAudio can
 * find them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIAudioManager : MonoBehaviour
{
	List<AudioSource> uiAudioSourcePool = new List<AudioSource>();
	private const int uiAudioSourcePoolSize = 16;

	Dictionary<string, UIAudioInitialiser.UIAudioClip> uiAudioClips = new Dictionary<string, UIAudioInitialiser.UIAudioClip>();

	void Awake()
	{
		GameObject uiAudioParentObject = new GameObject("UIAudioSources");
		gameObject.AddChild(uiAudioParentObject, true);
		for (int i = 0; i < uiAudioSourcePoolSize; i++)
		{
			AudioSource newAudioSource = uiAudioParentObject.AddComponent<AudioSource>();
			newAudioSource.playOnAwake = false;
			// These sources bypass the effects applied on the listener.
			newAudioSource.bypassListenerEffects = true;
			uiAudioSourcePool.Add(newAudioSource);
		}
	}

	/// <summary>
	/// Returns the first idle source. When all 16 are busy, source 0 is taken and its current sound
	/// is cut off.
	/// </summary>
	AudioSource GetUIAudioSourceFromPool()
	{
		for (int i = 0; i < uiAudioSourcePool.Count; i++)
		{
			if (!uiAudioSourcePool[i].isPlaying)
			{
				return uiAudioSourcePool[i];
			}
		}

		// Reuse the first source if none are available.
		return uiAudioSourcePool[0];
	}

	public void AddUIAudioClip(string clipID, UIAudioInitialiser.UIAudioClip clip)
	{
		// Only add if new. Replacing and storing old values isn't a use case right now.
		if (!uiAudioClips.ContainsKey(clipID))
		{
			uiAudioClips.Add(clipID, clip);
		}
	}

	public void RemoveUIAudioClip(string clipID)
	{
		if (uiAudioClips.ContainsKey(clipID))
		{
			uiAudioClips.Remove(clipID);
		}
	}

	public void PlayUIAudio(string clipID, float delayTime = 0)
	{
		if (uiAudioClips.ContainsKey(clipID))
		{
			UIAudioInitialiser.UIAudioClip clip = uiAudioClips[clipID];
			// The caller's delay and the clip's own delay add up, so 0.5 plus 0.25 waits 0.75 s.
			float delay = delayTime + clip.delayTime;

			StartCoroutine(PlayUIAudioCoroutine(clip, delay));
		}
		else
		{
			AudioService.Instance.DebugAudioError("Couldn't play UIAudioClip " + clipID + " as it wasn't loaded.");
		}
	}
	public void StopUIAudio(string clipID, float delayTime = 0)
	{
		StartCoroutine(StopUIAudioCoroutine(clipID, delayTime));
	}

	IEnumerator PlayUIAudioCoroutine(UIAudioInitialiser.UIAudioClip clip, float delayTime)
	{
		if(delayTime > 0)
		{
			yield return new WaitForSeconds(delayTime);
		}

		AudioSource uiAudioSource = GetUIAudioSourceFromPool();
		uiAudioSource.volume = clip.volume;
		uiAudioSource.clip = clip.clip;
		uiAudioSource.loop = clip.loop;
		uiAudioSource.Play();
	}

	IEnumerator StopUIAudioCoroutine(string clipID, float delayTime)
	{
		if (delayTime > 0)
		{
			yield return new WaitForSeconds(delayTime);
		}

		// The lookup happens after the delay, so a clip removed in the meantime logs an error.
		if (uiAudioClips.ContainsKey(clipID))
		{
			UIAudioInitialiser.UIAudioClip clip = uiAudioClips[clipID];
			// Stops every pooled source playing the same AudioClip, including sources started
			// under another ID that shares it.
			foreach (var source in uiAudioSourcePool)
			{
				if(source.isPlaying && source.clip == clip.clip)
				{
					source.Stop();
				}
			}
		}
		else
		{
			AudioService.Instance.DebugAudioError("Couldn't stop UIAudioClip " + clipID + " as it wasn't loaded.");
		}
	}
}
