/*
 * Moves this object forward along its own axis while its speed decays by 1.75 times itself per
 * second. At intervals, it also turns the object about world up by a random angle within plus or
 * minus angleRange.
 */
using UnityEngine;

public class SpreadingFireBehavior : MonoBehaviour {
    public float speed = 1f;
    public float angleRange = 75;
    public float changeDirectionFrequency = 0.2f;
    public float baseRandomFactor = 0.1f;
    public float increaseFrequency = 0.2f;
    public float increaseTimer = 0.002f;

    public float changeDirectionTimer;
    public float randomFactor = 0.1f;

	// Use this for initialization
	void Awake () {
        randomFactor = Random.Range(baseRandomFactor * 0.5f, baseRandomFactor);
	}
	
	// Update is called once per frame
	void Update () {
        increaseTimer += Time.deltaTime;
        changeDirectionTimer += Time.deltaTime;

        // The interval shrinks as increaseTimer grows: with frequency 0.2, increaseTimer 0.5 and
        // randomFactor 0.05, the threshold is 0.2 - 0.1 + 0.05 = 0.15 seconds.
        if ( changeDirectionTimer >= 
            changeDirectionFrequency - changeDirectionFrequency * increaseTimer + randomFactor )
        {
            transform.Rotate(Vector3.up * Random.Range(-angleRange, angleRange), Space.World);
            changeDirectionTimer = 0;
            randomFactor = Random.Range(0, baseRandomFactor);
        }

        transform.Translate(Vector3.forward * speed * Time.deltaTime, Space.Self);

        speed -= speed * 1.75f * Time.deltaTime;
	}
}
