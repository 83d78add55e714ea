// The game's extension methods on engine types: position setters, adding children, recursive find and layer, copying a transform,
// rewinding and reversing animations, renderer visibility and list shuffling.
using System.Collections.Generic;
using UnityEngine;

public static class TransformExtensions
{
	public static void SetXPos(this Transform t, float x) { Vector3 p = t.position; p.x = x; t.position = p; }
	public static void SetYPos(this Transform t, float y) { Vector3 p = t.position; p.y = y; t.position = p; }
	public static void SetZPos(this Transform t, float z) { Vector3 p = t.position; p.z = z; t.position = p; }
	public static void SetXPosLocal(this Transform t, float x) { Vector3 p = t.localPosition; p.x = x; t.localPosition = p; }
	public static void SetYPosLocal(this Transform t, float y) { Vector3 p = t.localPosition; p.y = y; t.localPosition = p; }

	// Parents the child keeping its local position, rotation and scale; optionally puts it (and its children) on the parent's layer.
	public static void AddChild(this Transform parent, Transform child, bool matchLayer = false)
	{
		child.SetParent(parent, false);
		if (matchLayer)
			child.gameObject.SetLayerRecursively(parent.gameObject.layer);
	}

	// Depth-first search of all descendants for one with the given name.
	public static Transform FindChildRecursively(this Transform t, string name)
	{
		foreach (Transform child in t)
		{
			if (child.name == name)
				return child;
			Transform found = child.FindChildRecursively(name);
			if (found != null)
				return found;
		}
		return null;
	}

	// Copies position, rotation and scale from another transform, in world or local space.
	public static void Set(this Transform t, Transform source, bool local)
	{
		if (local)
		{
			t.localPosition = source.localPosition;
			t.localRotation = source.localRotation;
		}
		else
		{
			t.position = source.position;
			t.rotation = source.rotation;
		}
		t.localScale = source.localScale;
	}
}

public static class GameObjectExtensions
{
	public static void AddChild(this GameObject parent, GameObject child, bool matchLayer = false)
	{
		parent.transform.AddChild(child.transform, matchLayer);
	}

	public static void SetLayerRecursively(this GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform)
			child.gameObject.SetLayerRecursively(layer);
	}
}

public static class AnimationExtensions
{
	// Rewinds every state to its start, playing forwards.
	public static void Reset(this Animation animation)
	{
		foreach (AnimationState state in animation)
		{
			state.time = 0f;
			state.speed = Mathf.Abs(state.speed);
		}
	}

	// Plays every state backwards from where it is (from its end if it is at the start).
	public static void Reverse(this Animation animation)
	{
		foreach (AnimationState state in animation)
		{
			if (state.time <= 0f)
				state.time = state.length;
			state.speed = -Mathf.Abs(state.speed);
		}
		animation.Play();
	}
}

public static class RendererExtensions
{
	// Whether the renderer's position is inside the camera's view, between its near and far clip planes.
	public static bool IsVisibleFrom(this Renderer renderer, Camera camera)
	{
		Vector3 viewport = camera.WorldToViewportPoint(renderer.transform.position);
		return viewport.z >= camera.nearClipPlane && viewport.z <= camera.farClipPlane && viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
	}
}

public static class ListExtensions
{
	// Fisher-Yates shuffle in place.
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}
}
