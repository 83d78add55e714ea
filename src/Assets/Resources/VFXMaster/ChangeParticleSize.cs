using UnityEngine;

public class ChangeParticleSize : MonoBehaviour {
    public float sizeChangeSpeed = 1;
    public ParticleSystem myParticle;

    // Update is called once per frame
    void Update () {
        // Grows by sizeChangeSpeed per second. startSize only affects particles emitted after the
        // change.
        myParticle.startSize += Time.deltaTime * sizeChangeSpeed;
	}
}
