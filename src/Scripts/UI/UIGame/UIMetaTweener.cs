using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// A tween that drives other tweens (`tweens`): subclasses give the tweens they manage (e.g. copies of
// `tweens` made for other objects), which run along with it and are switched on and off with it.
public abstract class UIMetaTweener : UIValueTweener
{
	public List<UITweener> tweens = new List<UITweener>();

	protected abstract IEnumerable<UITweener> ManagedTweens { get; }

	// True when the managed tweens move other targets than the ones `tweens` were made for.
	public virtual bool ManagesSubTweenTargets { get { return false; } }

	public new virtual bool enabled
	{
		get { return base.enabled; }
		set { base.enabled = value; }
	}

	protected virtual void Start()
	{
		foreach (var tween in ManagedTweens)
		{
			tween.enabled = enabled;
		}
	}

	// The managed tweens advance themselves; the meta tween only carries their common time.
	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (isFinished)
		{
			foreach (var tween in ManagedTweens)
			{
				tween.tweenFactor = factor;
			}
		}
	}
}

public static class UITweenerCopyExtensions
{
	// Adds a tween like this one to another object, moving that object, with the same settings.
	public static UITweener CopyTo(this UITweener tween, GameObject go)
	{
		if (tween == null || go == null)
		{
			return null;
		}
		var copy = (UITweener)go.AddComponent(tween.GetType());
		var valueTween = tween as UIValueTweener;
		if (valueTween == null)
		{
			for (var t = tween.GetType(); t != typeof(UITweener); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					f.SetValue(copy, f.GetValue(tween));
				}
			}
			copy.method = tween.method;
			copy.style = tween.style;
			copy.animationCurve = tween.animationCurve;
			copy.ignoreTimeScale = tween.ignoreTimeScale;
			copy.delay = tween.delay;
			copy.duration = tween.duration;
			copy.steeperCurves = tween.steeperCurves;
			copy.tweenGroup = tween.tweenGroup;
			copy.target = go;
			return copy;
		}
		((UIValueTweener)copy).SetTarget(go);
		typeof(UIValueTweener).GetMethod("FillCopy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tween, new object[] { copy });
		return copy;
	}
}
