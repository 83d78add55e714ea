/*
 * On Awake outside the test environment, destroys its game object when set to Destroy; inside the
 * test environment nothing happens.
 */
using UnityEngine;

public class OnlyForTesting : MonoBehaviour
{
	private enum ActionType
	{
		Nothing,
		Destroy
	}

	[SerializeField]
	private ActionType onAwake;

	private void Awake()
	{
		if (Singleton<GameCore>.Instance.InTestEnvironment)
		{
			return;
		}
		switch (onAwake)
		{
		case ActionType.Destroy:
			Object.Destroy(base.gameObject);
			break;
		}
	}
}
