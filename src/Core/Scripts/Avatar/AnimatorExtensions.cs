// Swaps a clip of an Animator's controller through an AnimatorOverrideController and plays the state that uses it.
using UnityEngine;

public static class AnimatorExtensions
{
	/// <summary>
	/// Everything SwitchAndPlayOverrideAnimation needs: the new clip, the name of the clip it
	/// replaces, and the state, blend time and layer to cross-fade to.
	/// </summary>
	public class AnimOverrideData
	{
		public AnimationClip clip;
		public string originalClipName;
		public string stateName;
		public float blendTime;
		public int layer;

		public AnimOverrideData(AnimationClip clip, string originalClipName, string stateName, float blendTime, int layer = 0)
		{
			this.clip = clip;
			this.originalClipName = originalClipName;
			this.stateName = stateName;
			this.blendTime = blendTime;
			this.layer = layer;
		}
	}

	// Replaces the clip named originalClipName in the animator's controller with clip.
	public static void SwitchOverrideAnimation(this Animator animator, AnimationClip clip, string originalClipName)
	{
		if (animator == null || clip == null)
			return;

		// An existing override controller is reused so earlier swaps are kept. Otherwise the
		// current controller is wrapped once and assigned.
		AnimatorOverrideController overrides = animator.runtimeAnimatorController as AnimatorOverrideController;
		if (overrides == null)
		{
			overrides = new AnimatorOverrideController(animator.runtimeAnimatorController);
			animator.runtimeAnimatorController = overrides;
		}
		// The name must match a clip used by the base controller.
		overrides[originalClipName] = clip;
	}

	public static void SwitchAndPlayOverrideAnimation(this Animator animator, AnimOverrideData data)
	{
		if (animator == null || data == null)
			return;

		animator.SwitchOverrideAnimation(data.clip, data.originalClipName);
		// The clip is swapped before the cross-fade, so the state starts with the new clip.
		animator.CrossFade(data.stateName, data.blendTime, data.layer);
	}
}
