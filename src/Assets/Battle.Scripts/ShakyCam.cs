/*
 * Makes this object drift in rotation: every speed seconds it picks a new random target offset
 * from the starting local angles, and each frame it eases the current angles toward that target.
 */
using UnityEngine;

public class ShakyCam : MonoBehaviour {

	public float speed = 1;
	public float speedVariability = 1;
	private Vector3 baseRotation;
	private float timer;

	public Vector3 moveSize = Vector3.one;

	private Vector3 target;


	// Use this for initialization
	void Start () {
		baseRotation = transform.localEulerAngles;
		target = baseRotation;
	}
	
	// Update is called once per frame
	void Update () {
		timer += Time.deltaTime;
		if(timer >= speed)
		{
			target = baseRotation + new Vector3(Random.Range(0, moveSize.x), Random.Range(0, moveSize.y), Random.Range(0, moveSize.z));
			timer = 0;
		}

		// The lerp factor is deltaTime/speed, so with speed 2 at 60 fps each frame closes about
		// 0.8% of the remaining gap.
		transform.localEulerAngles = Vector3.Lerp(transform.localEulerAngles, target, Time.deltaTime * (1 / speed));
	}

	private void SetConstraints(Vector3 constraint, float damping)
	{
		moveSize = constraint;
		speed = damping;
	}
}
