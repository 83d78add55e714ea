/*
 * Shows a plain loading screen: InstantiateFromPrefab adds the prefab under a parent, Show toggles
 * its root object, and Destroy removes it.
 */
using UnityEngine;

namespace Transition
{
	public class SimpleTransitionUIController : TransitionUIController
	{
		[SerializeField]
		private GameObject parentObj;

		void Awake()
		{
			if (parentObj == null)
			{
				Debug.LogError("[" + GetType().Name + "] Inspector has unset members, set them all now!");
				return;
			}

			UpdateProgress(0);
		}

		public static SimpleTransitionUIController InstantiateFromPrefab(GameObject parent)
		{
			GameObject iconBannerPrefab = Resources.Load("Prefabs/Loading/Simple Transition") as GameObject;
			return NGUITools.AddChild(parent, iconBannerPrefab).GetComponent<SimpleTransitionUIController>();
		}

		public override void UpdateProgress(float progress)
		{

		}

		public override void Show(bool show)
		{
			parentObj.SetActive(show);
		}

		public override void Destroy()
		{
			Destroy(parentObj);
		}
	}
}
