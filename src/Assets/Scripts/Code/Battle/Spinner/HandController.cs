/*
 * Turns the spinner hand each frame at a given speed, either in a fixed direction or flipping
 * direction at random intervals, and exposes its angle for hit tests against wedges.
 */
using UnityEngine;

namespace Battle
{
	public class HandController : MonoBehaviour
	{
		private const float MinDirectionChangeTime = 0.3f;
		private const float MaxDirectionChangeTime = 0.8f;
		private const float BaseSpeedMultiplier = 900.0f;

		private float nextDirectionChangeTime;
		private int direction = 1;
		private float currentAngle;
		/// <summary>
		/// Stored as 90 minus the public value, so raising CurrentAngle lowers the local z
		/// rotation; a CurrentAngle of 0 gives a z rotation of 90.
		/// </summary>
		public float CurrentAngle
		{
			get
			{
				return 90.0f - currentAngle;
			}
			private set
			{
				currentAngle = 90.0f - value;
				this.transform.localRotation = Quaternion.Euler(0, 0, currentAngle);
			}
		}

		private static float GetNextDirectionChangeTime()
		{
			return Time.time + Random.Range(MinDirectionChangeTime, MaxDirectionChangeTime);
		}

		public void UpdateHand(float speed, SpinnerData.HandModeType mode)
		{
			switch (mode)
			{
			case SpinnerData.HandModeType.Normal:
				direction = 1;
				break;
			case SpinnerData.HandModeType.Reverse:
				direction = -1;
				break;
			case SpinnerData.HandModeType.PingPong:
				// nextDirectionChangeTime starts at 0, so the first PingPong frame flips direction
				// at once.
				if (Time.time >= this.nextDirectionChangeTime)
				{
					direction *= -1;
					nextDirectionChangeTime = HandController.GetNextDirectionChangeTime();
				}
				break;
			}
			// Example: speed 1 over a 0.016 s frame moves the angle 1 × 0.016 × 900 = 14.4
			// degrees. The angle is not wrapped to 0–360.
			CurrentAngle += (float)direction * Time.deltaTime * speed * HandController.BaseSpeedMultiplier;
		}

		public void ResetRotation()
		{
			CurrentAngle = Random.Range(0f, 360f);
		}
	}
}
