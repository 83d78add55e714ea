// The game's GameObject helpers: transforms, vectors and animation curves to and from XMLNode, finding objects by name,
// and placing NGUI widgets over points of the 3D world.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class GameObjectUtil
{
	public const string CurveKeyNodeName = "k";
	private const string PositionNodeName = "p";
	private const string RotationNodeName = "r";
	private const string ScaleNodeName = "s";

	#region XML
	// <name x=".." y=".." z=".."/>, read back by XMLNode.GetVector3.
	public static XMLNode Vector3ToXml(Vector3 v, string nodeName)
	{
		XMLNode node = new XMLNode(nodeName);
		node.SetAttribute("x", Format(v.x));
		node.SetAttribute("y", Format(v.y));
		node.SetAttribute("z", Format(v.z));
		return node;
	}

	// <name><k t v i o/>...</name>, one k per key (time, value, in and out tangents), read back by XMLNode.TryGetAnimationCurve.
	public static XMLNode AnimationCurveToXml(AnimationCurve curve, string nodeName)
	{
		XMLNode node = new XMLNode(nodeName);
		if (curve == null)
			return node;
		foreach (Keyframe key in curve.keys)
		{
			XMLNode keyNode = new XMLNode(CurveKeyNodeName);
			keyNode.SetAttribute("t", Format(key.time));
			keyNode.SetAttribute("v", Format(key.value));
			keyNode.SetAttribute("i", Format(key.inTangent));
			keyNode.SetAttribute("o", Format(key.outTangent));
			node.AddNode(keyNode);
		}
		return node;
	}

	// <trans><p/><r/><s/></trans> with the local position, rotation (euler angles) and scale asked for.
	public static XMLNode TransformToXML(Transform t, bool position = true, bool rotation = true, bool scale = false)
	{
		XMLNode node = new XMLNode("trans");
		if (position)
			node.AddNode(Vector3ToXml(t.localPosition, PositionNodeName));
		if (rotation)
			node.AddNode(Vector3ToXml(t.localEulerAngles, RotationNodeName));
		if (scale)
			node.AddNode(Vector3ToXml(t.localScale, ScaleNodeName));
		return node;
	}

	// Applies what a trans node holds to the local position, rotation and scale; missing parts are left alone.
	public static void XMLToTrans(XMLNode node, Transform t)
	{
		if (node == null || t == null)
			return;
		XMLNode p = node.GetFirstNodeOfType(PositionNodeName);
		XMLNode r = node.GetFirstNodeOfType(RotationNodeName);
		XMLNode s = node.GetFirstNodeOfType(ScaleNodeName);
		if (p != null)
			t.localPosition = p.GetVector3();
		if (r != null)
			t.localEulerAngles = r.GetVector3();
		if (s != null)
			t.localScale = s.GetVector3();
	}

	private static string Format(float f)
	{
		return f.ToString("R", CultureInfo.InvariantCulture);
	}
	#endregion

	#region Finding
	public static List<GameObject> FindAllOrphanedGameObjects()
	{
		List<GameObject> roots = new List<GameObject>();
		foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
		{
			if (go.transform.parent == null)
				roots.Add(go);
		}
		return roots;
	}

	public static List<GameObject> FindAllGameObjectsWithPrefix(string prefix)
	{
		List<GameObject> found = new List<GameObject>();
		foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
		{
			if (go.name.StartsWith(prefix))
				found.Add(go);
		}
		return found;
	}
	#endregion

	#region NGUI
	// The NGUI world position (under the UI camera) that covers the given point of the 3D world.
	public static Vector3 WorldToNGUIScreen(Vector3 worldPosition)
	{
		return WorldToUI(worldPosition, UICamera.mainCamera);
	}

	public static void SetNGUITransfromFromWorldPoint(Transform t, Vector3 worldPoint)
	{
		t.position = WorldToUI(worldPoint, NGUITools.FindCameraForLayer(t.gameObject.layer));
	}

	// Like SetNGUITransfromFromWorldPoint but returned (plus offset), in the space of t's parent when local.
	public static Vector3 NGUIVector3FromWorldPoint(Transform t, Vector3 worldPoint, Vector3 offset, bool local)
	{
		Vector3 position = WorldToUI(worldPoint, NGUITools.FindCameraForLayer(t.gameObject.layer));
		if (local && t.parent != null)
			position = t.parent.InverseTransformPoint(position);
		return position + offset;
	}

	private static Vector3 WorldToUI(Vector3 worldPosition, Camera uiCamera)
	{
		Camera worldCamera = Camera.main;
		if (worldCamera == null || uiCamera == null)
			return worldPosition;
		Vector3 position = uiCamera.ViewportToWorldPoint(worldCamera.WorldToViewportPoint(worldPosition));
		position.z = 0f;
		return position;
	}
	#endregion
}
