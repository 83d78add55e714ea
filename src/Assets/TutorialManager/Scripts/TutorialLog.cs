/*
 * Static logging helpers. Normal messages print only while reporting is set, errors always print,
 * and both also log TapHelper.state.
 */
using UnityEngine;

public class TutorialLog : MonoBehaviour
{
	public static bool reporting;
	public TweenPosition tweenPosition;
	public static void UpdateLog(object state)
    {
		if (reporting)
        {
			Debug.Log(state);

			Debug.Log(TapHelper.state);
        }
    }
    
	public static void UpdateErrorLog(object state)
    {
		Debug.LogError(state);
		Debug.Log(TapHelper.state);
	}
}
