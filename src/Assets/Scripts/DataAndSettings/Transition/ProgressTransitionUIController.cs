/*
 * Shows a loading screen with a caller-supplied background image. InstantiateFromPrefab adds the
 * prefab under a parent and sets the texture. Show and Destroy act on the root object.
 */
using System;
using UnityEngine;

namespace Transition
{
	public class ProgressTransitionUIController : TransitionUIController
	{
		[SerializeField]
		private GameObject parentObj;

		[SerializeField]
		private UITexture backgroundTexture;

		[SerializeField]
		private UIScrollBar progressBar;

		[SerializeField]
		private UILabel progressLabel;


		void Awake()
		{
			// All four Inspector references must be set; if any is missing, an error is logged and
			// the initial progress update is skipped.
			if (parentObj == null || backgroundTexture == null || progressBar == null || progressLabel == null)
			{
				Debug.LogError("[" + GetType().Name + "] Inspector has unset members, set them all now!");
				return;
			}


			UpdateProgress(0);
		}

		public static ProgressTransitionUIController InstantiateFromPrefab(GameObject parent, Texture2D bg)
		{
			GameObject iconBannerPrefab = Resources.Load("Prefabs/Loading/Progress Transition") as GameObject;
			ProgressTransitionUIController con = NGUITools.AddChild(parent, iconBannerPrefab).GetComponent<ProgressTransitionUIController>();
			con.backgroundTexture.mainTexture = bg;
			// A white tint shows the background texture with its own colours.
			con.backgroundTexture.color = Color.white;
			return con;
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
