/*
 * On Awake, destroys or deactivates its game object depending on whether the current platform is
 * listed and on the inclusion mode; Nothing does neither.
 */
using System;
using UnityEngine;

public class OnlyForPlatforms : MonoBehaviour
{
	private enum ActionType
	{
		Nothing,
		Destroy,
		SetInactive
	}

	private enum InclusionMode
	{
		IncludePlatforms,
		ExcludePlatforms
	}

	[SerializeField]
	private ActionType onAwake;

	[SerializeField]
	private InclusionMode mode;

	[SerializeField]
	private RuntimePlatform[] platforms;

	private void Awake()
	{
		// Exclude mode applies unless a listed platform matches; include mode needs a match, so an
		// empty list applies only in exclude mode.
		bool appliesHere = mode == InclusionMode.ExcludePlatforms;
		foreach (RuntimePlatform runtimePlatform in platforms)
		{
			if (mode == InclusionMode.IncludePlatforms && Utils.Platform == runtimePlatform)
			{
				appliesHere = true;
				break;
			}
			if (mode == InclusionMode.ExcludePlatforms && Utils.Platform == runtimePlatform)
			{
				appliesHere = false;
				break;
			}
		}
		if (!appliesHere)
		{
			return;
		}
		switch (onAwake)
		{
		case ActionType.Destroy:
			UnityEngine.Object.Destroy(base.gameObject);
			break;
		case ActionType.SetInactive:
			base.gameObject.SetActive(false);
			break;
		}
	}
}
