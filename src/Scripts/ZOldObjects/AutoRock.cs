/*
 * Each frame moves the object along its forward axis by the change in
 * amplitude·sin(2π·frequency·t), so it oscillates there, and applies a small sinusoidal rotation
 * from rock.
 */
using UnityEngine;

public class AutoRock : MonoBehaviour {

	public float amplitude;
	public float frequency;
    public Vector3 rock = new Vector3(0f, 0f, 0f);
	// Update is called once per frame
	void Update () {
		transform.position += amplitude*(Mathf.Sin(2f*Mathf.PI*frequency*Time.time)-Mathf.Sin(2f*Mathf.PI*frequency*(Time.time-Time.deltaTime)))*transform.forward;

		transform.Rotate( rock.x * Mathf.Sin(Time.time), rock.y * Mathf.Sin(Time.time), rock.z * Mathf.Sin(rock.z * Time.time));	}
}
