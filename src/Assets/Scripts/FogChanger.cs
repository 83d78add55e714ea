/*
 * Blends the global fog colour toward fogColor or back to originalColor over speed seconds. A
 * blend starts on the Q or W key, or when a Player-tagged collider enters or leaves the trigger.
 */
using UnityEngine;

public class FogChanger : MonoBehaviour
{
	public float speed;
	public Color originalColor;
	public Color fogColor;

	private float elasped;
	private Color current;
	private Color target;

	void Awake()
	{
		originalColor = RenderSettings.fogColor;
		current = originalColor;
		target = originalColor;
	}

	void Update()
	{
		if (Input.GetKeyDown("q"))
		{
			current = RenderSettings.fogColor;
			target = fogColor;
			elasped = 0;
		}

		if (Input.GetKeyDown("w"))
		{
			current = RenderSettings.fogColor;
			target = originalColor;
			elasped = 0;
		}

		// Each blend starts from the live fog colour, so a switch in mid-blend carries on
		// smoothly. For example, a speed of 2 reaches halfway after 1 second.
		if (elasped / speed < 1)
		{
			elasped += Time.deltaTime;
			RenderSettings.fogColor = Color.Lerp(current, target, elasped / speed);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		Debug.Log("enter" + other);
		if (other.tag == "Player")
		{
			current = RenderSettings.fogColor;
			target = fogColor;
			elasped = 0;
		}
	}

	void OnTriggerExit(Collider other)
	{
		Debug.Log("exit" + other);
		if(other.tag == "Player")
		{
			current = RenderSettings.fogColor;
			target = originalColor;
			elasped = 0;
		}
	}
}
