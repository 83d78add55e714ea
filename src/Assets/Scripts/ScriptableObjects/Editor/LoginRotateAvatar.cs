/*
 * Turns an avatar pivot around world Y while dragged, then eases the spin out over later frames
 * with a coroutine chosen by direction. Each new rotation stops any running ease before it may
 * start another.
 */
using UnityEngine;
using System.Collections;

public class LoginRotateAvatar : MonoBehaviour 
{
	public Transform rotationPivot;
	public float rotationAmount;
	
	private void Start()
	{
		if (rotationPivot == null) 
		{
			rotationPivot = GameObject.Find ("Avatar").transform;
		}
	}	
	
	private void OnDrag(Vector2 dragAmount)
	{
		// A drag of 30 is clamped to 20 and negated to -20; RotateByAmount halves that, turns the
		// pivot by -10 degrees and starts the negative ease-out.
		dragAmount.x = Mathf.Clamp(dragAmount.x, -20f, 20f);
		RotateByAmount (-dragAmount.x);
	}

	public void RotateByAmount(float rotationAmount, bool falloff = true)
	{
		rotationAmount /= 2;
		this.rotationAmount = rotationAmount;
		rotationPivot.Rotate (0f, rotationAmount, 0f, Space.World);
		
		// Coroutines are started by name so that these name-based stops can end them.
		StopCoroutine ("FallOffRotationPositive");
        StopCoroutine ("FallOffRotationNegative");
		
		if (falloff) 
		{
			if (rotationAmount > 0) 
			{
				StartCoroutine("FallOffRotationPositive");
			}
			
			if (rotationAmount < 0) 
			{
				StartCoroutine("FallOffRotationNegative");
			}
		}
	}

	IEnumerator FallOffRotationPositive()
	{	
		// The positive ease halves the stored amount again: 10 starts at 5, and nothing eases when
		// that value is under 1.5.
		float rotation = rotationAmount / 2;
		if (rotation >= 1.5f) 
		{
			float i = 0;

			while (rotation > 0.3f) 
			{
				// The lerp factor i grows by frame time, so each frame keeps a smaller share of
				// the rotation until it falls to 0.3 or less.
				i += Time.deltaTime;
				rotation = Mathf.Lerp(rotation, 0, i);
				rotationPivot.Rotate (0f, rotation, 0f, Space.World);
				yield return new WaitForEndOfFrame ();
			}
		}
	}

    IEnumerator FallOffRotationNegative()
    {
		float rotation = rotationAmount;
        if (rotation <= -1.5f)
        {
			float i = 0;
            while (rotation < -0.3f)
            {
				i += Time.deltaTime;
				rotation = Mathf.Lerp(rotation, 0, i);
                rotationPivot.Rotate(0f, rotation, 0f, Space.World);
                yield return new WaitForEndOfFrame();
            }
        }
	}
}
