using UnityEngine;

// The name shown over an NPC or avatar; Toggle shows or hides it (its child visuals) while the tag itself stays findable.
public class NameTag : MonoBehaviour
{
	public void Toggle(bool show)
	{
		foreach (Transform child in transform)
			child.gameObject.SetActive(show);
	}
}
