using UnityEngine;

// Turns the wardrobe avatar about its vertical axis by the dragged amount; with momentum kept, the turn
// goes on and slows down after the drag.
public class WardrobeAvatarRotation : MonoBehaviour
{
	public Transform target;
	public float speed = 1f;
	public float damping = 5f;

	private float mVelocity;

	public void RotateByAmount(float amount, bool keepMomentum)
	{
		Turn(amount);
		mVelocity = keepMomentum ? amount : 0f;
	}

	void Update()
	{
		if (mVelocity == 0f) return;
		mVelocity = Mathf.Lerp(mVelocity, 0f, damping * Time.deltaTime);
		if (Mathf.Abs(mVelocity) < 0.01f) mVelocity = 0f;
		Turn(mVelocity);
	}

	private void Turn(float amount)
	{
		(target != null ? target : transform).Rotate(0f, amount * speed, 0f);
	}
}
