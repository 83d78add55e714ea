/*
 * Returns the player to login. ChangeRoom starts a login into "Login" and reports success at once.
 * LoadCoroutine destroys each quest, prop, stats and permission manager that exists, loads
 * LoginScene, then sets progress to 1 after one frame.
 */
using System.Collections;
using UnityEngine;

namespace Transition
{
	public class LogoutTransition : BaseTransition
	{
		public override string RoomKey { get { return "Login"; } }

		public override Bundles.BundleKey ToBundleKey()
		{
			// No bundle is needed for this transition.
			return null;
		}

		public override void ChangeRoom(System.Action<bool> onFinish)
		{
			base.ChangeRoom(onFinish);

			Singleton<GameCore>.Instance.Login(RoomKey, null, null, null);
			onFinish(true);
		}

		public override IEnumerator LoadCoroutine()
		{
			if (QuestSystem.QuestManager.IsCreated)
				Object.Destroy(QuestSystem.QuestManager.Instance.gameObject);
			if (InteractionSystem.Manager.PropManager.Exists)
				Object.Destroy(InteractionSystem.Manager.PropManager.Instance.gameObject);
			if (StatsManager.Exists)
				Object.Destroy(StatsManager.Instance.gameObject);
			if (Singleton<PermissionManager>.IsCreated)
				Object.Destroy(Singleton<PermissionManager>.Instance.gameObject);

			// LoadLevel replaces all loaded scenes rather than adding to them.
			Application.LoadLevel("LoginScene");
			yield return null;

			Progress = 1.0f;
		}
	}
}
