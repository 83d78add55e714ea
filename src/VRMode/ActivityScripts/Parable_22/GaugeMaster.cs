using UnityEngine;

public class GaugeMaster : MonoBehaviour 
{
	private GaugeAnimationController[] gaugeAnimationControllers;
	// Use this for initialization
	void Start () 
	{
		gaugeAnimationControllers = GetComponentsInChildren<GaugeAnimationController>();
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	/// <summary>
	/// Every child gauge gets the same fraction, with sounds on. The array is only filled in Start.
	/// </summary>
	public void SetGauges(float percentPicketsCorrect)
	{
		foreach(GaugeAnimationController g in gaugeAnimationControllers)
		{
			g.SetGauge(percentPicketsCorrect);
		}
	}
}
