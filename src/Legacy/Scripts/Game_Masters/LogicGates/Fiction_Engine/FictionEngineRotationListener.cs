/*
 * Plays a sound while a transform rotates, about once per threshold degrees of z rotation. Update
 * feeds the floored local z angle into a setter, and the setter stores the new angle only when it
 * plays a sound.
 */
using UnityEngine;

public class FictionEngineRotationListener : MonoBehaviour
{
	[SerializeField]
	private int threshold = 5;

	[SerializeField]
	private string soundName;

	private int _currentRotationDegree;

	public Transform transformPoint;

	private int currentRotationDegree
	{
		set
		{
			// Triggers when the angle changed and either jumped by more than threshold or landed
			// on a multiple of it. Example with threshold 5 and stored 10: a new angle of 12 does
			// nothing, 15 plays and is stored, and from 15 a new angle of 21 plays because the
			// jump is 6.
			if (this._currentRotationDegree != value && (Mathf.Abs(this._currentRotationDegree - value) > this.threshold | (float)value % (float)this.threshold == 0f))
			{
				this.MakeSound();
				this._currentRotationDegree = value;
			}
		}
	}

	private void Awake()
	{
		if (this.transformPoint == null)
		{
			this.transformPoint = base.GetComponent<Transform>();
		}
	}

	private void Update()
	{
		this.currentRotationDegree = Mathf.FloorToInt(this.transformPoint.transform.localEulerAngles.z);
	}

	private void MakeSound()
	{
		if (!string.IsNullOrEmpty(this.soundName))
		{
			AudioService.Instance.SFX.PlaySound(this.soundName, this.transformPoint, 1f, 0f, true);
		}
	}
}
