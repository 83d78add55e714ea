/*
 * ScriptableObject asset that stores one AnimationClip reference.
 */
using UnityEngine;

public class AnimationClipAsset : ScriptableObject 
{
	public AnimationClip animationClip;
}
