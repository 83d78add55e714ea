/*
 * Shows a battle loading screen with particle effects that outlive it. InstantiateFromPrefab
 * builds the screen under a parent and binds its anchors to that parent. Show toggles the root
 * object and starts or stops the particles. On start, each particle system is detached from the
 * hierarchy and kept alive across scene loads. On stop or Destroy, each one is moved to the GUI 2D
 * layer and handed to an auto-destruct component.
 */
using System.Collections;
using UnityEngine;

namespace Transition
{
	public class BattleTransitionUIController : TransitionUIController
	{
		[SerializeField]
		private GameObject parentObj;

		/// <summary>
		/// Emptied at the first stop, so later Show(false) or Destroy calls do nothing to the
		/// particles.
		/// </summary>
		[SerializeField]
		private ParticleSystem[] particles;


		void Awake()
		{
			// With parentObj unset, the error is logged and the initial progress update is
			// skipped.
			if (parentObj == null)
			{
				Debug.LogError("[" + GetType().Name + "] Inspector has unset members, set them all now!");
				return;
			}


			UpdateProgress(0);
		}

		public static BattleTransitionUIController InstantiateFromPrefab(GameObject parent)
		{
			GameObject iconBannerPrefab = Resources.Load("Prefabs/Loading/Battle Transition") as GameObject;
			GameObject gameObject = NGUITools.AddChild(parent, iconBannerPrefab);

			// The true argument includes inactive children, so every anchor in the prefab now
			// positions itself against the parent.
			foreach (var anchor in gameObject.GetComponentsInChildren<UIAnchor>(true))
			{
				anchor.container = parent;
				anchor.enabled = true;
			}

			return gameObject.GetComponent<BattleTransitionUIController>();
		}

		public override void UpdateProgress(float progress)
		{

		}

		public override void Show(bool show)
		{
			parentObj.SetActive(show);
			if (show) StartCoroutine(StartParticles());
			else StopParticles();
		}

		public override void Destroy()
		{
			// Stopped before parentObj is destroyed, because the started particles are no longer
			// its children and would otherwise survive.
			StopParticles();
			Destroy(parentObj);
		}

		private IEnumerator StartParticles()
		{
			if (particles != null)
			{
				// One frame passes before the particles are detached and played.
				yield return 0;
				for (int i = 0; i < particles.Length; ++i)
				{
					var particle = particles[i];
					particle.transform.parent = null;
					particle.Play();
					DontDestroyOnLoad(particle.gameObject);
				}
			}
		}

		private void StopParticles()
		{
			if (particles != null)
			{
				var layer = LayerMask.NameToLayer("GUI 2D");
				for (int i = 0; i < particles.Length; ++i)
				{
					var particle = particles[i];
					particle.gameObject.layer = layer;
					// Enumerating a Transform gives only its direct children, so deeper
					// descendants keep their old layer.
					foreach (var t in particle.transform)
						((Transform)t).gameObject.layer = layer;
					particle.Stop();
					particle.gameObject.AddComponent<CFX_AutoDestructShuriken>();
				}

				particles = null;
			}
		}
	}
}
