using UnityEngine;

namespace Battle
{
	/// <summary>
	///   Handles timer hand and its updation
	/// </summary>
	public class TimerHandController : MonoBehaviour
	{
		[SerializeField] private float minRotation  = 150f;	//starting rotation of the hand
		[SerializeField] private float maxRotation = -150f;	//ending rotation of the hand

		[SerializeField] private Transform hand = null;		//hand transform to rotate

		//set to min rotation point
		private void Awake()
		{
			this.RotateHand(this.minRotation);
		}

		//set the actual euler angles for the hand 
		private void RotateHand(float angle)
		{
			if (this.hand)
			{
				this.hand.transform.eulerAngles = Vector3.forward * angle;
			}
		}

		//update hand according to percentage provided (count/max)
		public void UpdateHand(float percentage)
		{
			// This interpolates linearly from 150 to -150, so 0.5 gives 0 degrees. Values outside
			// 0 to 1 are not clamped and turn the hand past either end.
			this.RotateHand(this.minRotation + (this.maxRotation - this.minRotation) * percentage);
		}
	}
}
