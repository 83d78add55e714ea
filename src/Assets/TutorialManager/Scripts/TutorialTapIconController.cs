using UnityEngine;

// The tutorial's tapping hand: pressed and released on demand, or tapping on its own while it loops; it
// stands off to the side of its target when offset, and shows the primary or the secondary action.
public class TutorialTapIconController : MonoBehaviour
{
	public bool loop;
	public bool offsetIcon;
	public bool performPrimary = true;
	public Transform icon;
	public Vector3 iconOffset = new Vector3(20f, -20f, 0f);
	public float tapInterval = 0.5f;
	public GameObject primaryIcon;
	public GameObject secondaryIcon;

	public bool IsPressed { get; private set; }
	private float tapTimer;

	public void Press()
	{
		IsPressed = true;
		tapTimer = 0f;
	}

	public void Release()
	{
		IsPressed = false;
		tapTimer = 0f;
	}

	private void Update()
	{
		if (icon != null)
		{
			icon.localPosition = offsetIcon ? iconOffset : Vector3.zero;
		}
		if (primaryIcon != null) primaryIcon.SetActive(performPrimary);
		if (secondaryIcon != null) secondaryIcon.SetActive(!performPrimary);
		if (!loop)
		{
			return;
		}
		tapTimer += Time.deltaTime;
		if (tapTimer >= tapInterval)
		{
			IsPressed = !IsPressed;
			tapTimer = 0f;
		}
	}
}
