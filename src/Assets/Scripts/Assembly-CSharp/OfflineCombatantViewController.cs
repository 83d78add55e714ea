/*
 * Builds an offline combatant from the Prefabs/OfflineCombatant resource and then sets up its
 * avatar over several frames. When a parent is given, the instance sits at the parent's origin
 * with no local rotation. The avatar then takes the given config, and the animator controller is
 * created only once Avatar.Ready turns true.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using System.Collections;
using UnityEngine.Rendering;

namespace Battle
{
	public class OfflineCombatantViewController : CombatantViewController
	{

		private static OfflineCombatantViewController CreateCombatant(Transform parent)
		{
			GameObject newPlayer = Instantiate(Resources.Load("Prefabs/OfflineCombatant")) as GameObject;
			if (parent)
			{
				newPlayer.transform.parent = parent;
				newPlayer.transform.localPosition = Vector3.zero;
				newPlayer.transform.localRotation = Quaternion.identity;
			}

			return newPlayer.GetComponent<OfflineCombatantViewController>();
		}

		public static OfflineCombatantViewController CreatePlayableCombatant(AvatarConfig avatarConfig, Transform parent)
		{
			OfflineCombatantViewController viewController = OfflineCombatantViewController.CreateCombatant(parent);
			viewController.InitialisePlayer(avatarConfig);
			return viewController;
		}

		private void InitialisePlayer(AvatarConfig avatarConfig)
		{
			// Returns at once, so CreatePlayableCombatant hands back a controller whose avatar may
			// not be ready yet.
			this.StartCoroutine(InitialisePlayerCoroutine(avatarConfig));
		}

		private IEnumerator InitialisePlayerCoroutine(AvatarConfig avatarConfig)
		{
			Avatar.ChangePc(avatarConfig);
			while (!Avatar.Ready) yield return null;

			Avatar.CreateAnimatorController();

		}
	}
}
