/*
 * Moves the object along its own forward axis at speed units per second.
 */
using UnityEngine;

public class MoveForward : MonoBehaviour {

	public float speed = 6F;
	private Vector3 vertical;
	
	void Start () {
		
	}
	
	public void Update() {	
		transform.Translate(Vector3.forward * speed * Time.deltaTime);
	}

}
