using UnityEngine;

// A tween of one value on a target object (its own object unless set); subclasses read and write the value.
// The initialise flags make a copy of the tween start or end at the value its target has.
public abstract class UIValueTweener : UITweener
{
	public bool initializeFromWithCurrent;
	public bool initializeToWithCurrent;

	protected virtual void Awake()
	{
		if (target == null)
		{
			target = gameObject;
		}
	}

	public void SetTarget(GameObject newTarget)
	{
		if (target == newTarget)
		{
			return;
		}
		target = newTarget;
		OnTargetChange();
	}

	// Gives a copy of this tween (made for another target) the same settings.
	protected virtual void FillCopy(UITweener copy)
	{
		copy.method = method;
		copy.style = style;
		copy.animationCurve = animationCurve;
		copy.ignoreTimeScale = ignoreTimeScale;
		copy.delay = delay;
		copy.duration = duration;
		copy.steeperCurves = steeperCurves;
		copy.tweenGroup = tweenGroup;

		var valueCopy = copy as UIValueTweener;
		if (valueCopy != null)
		{
			valueCopy.initializeFromWithCurrent = initializeFromWithCurrent;
			valueCopy.initializeToWithCurrent = initializeToWithCurrent;
		}
	}

	protected virtual void OnTargetChange()
	{
	}

	protected virtual void SetCurrentValueToStart()
	{
	}

	protected virtual void SetCurrentValueToEnd()
	{
	}
}
