/*
 * Only logs a message when its collider receives a mouse press.
 */
using UnityEngine;

public class EmailPostmanScript : MonoBehaviour {
	
	void OnMouseDown()
	{
		Debug.Log ("MouseDown - send email");
	}
}
