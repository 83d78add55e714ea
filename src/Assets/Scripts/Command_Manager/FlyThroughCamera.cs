using UnityEngine;

// The developer console's free camera: turned on, its camera renders instead of the room camera.
public class FlyThroughCamera : MonoBehaviour
{
	public Camera cam;

	public void TurnOn() { SetOn(true); }
	public void TurnOff() { SetOn(false); }

	private void SetOn(bool on)
	{
		if (!cam) cam = GetComponent<Camera>();
		if (cam) cam.enabled = on;
	}
}
