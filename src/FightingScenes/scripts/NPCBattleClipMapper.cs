/*
 * Holds a battle idle clip and a list of attack clips. GetClip returns the first attack clip whose
 * name matches exactly, or null when none matches.
 */
using UnityEngine;
using System.Collections.Generic;

public class NPCBattleClipMapper : MonoBehaviour 
{
	public AnimationClip battleIdleClip;
	public List<AnimationClip> attackAnimationClips = new List<AnimationClip>();

	public AnimationClip GetClip(string clipName)
	{
		foreach(AnimationClip a in attackAnimationClips) 
		{
			if(a.name == clipName)
				return a;
		}

		return null;
	}

}
