/*
 * Moves a transform to a random offset every frame with a strength that decays over time, then
 * puts it back where it stood before the shake began. Shake sets the strength and starts the
 * coroutine. The coroutine scales a random point inside the unit sphere by ShakeAmount times the
 * remaining strength, and stops when the strength reaches zero.
 */
using System.Collections;
using UnityEngine;

public class CameraShakeTwoDimensions : MonoBehaviour
{
    public float shake;
    public float ShakeAmount = 1f, decreaseFactor = 1.0f;
    Vector3 startingPosition = Vector3.zero;

    Vector3 originalPos;
    public Camera _cam;
    public Transform shakePoint;

    public Camera cam
    {
        get
        {
            if (_cam == null)
            {
                _cam = GetComponentInParent<Camera>();
            }

            return _cam;
        }
    }

    public void Shake(float amount)
    {
        // The resting position is captured only while no shake is running, so a call in the middle
        // of a shake keeps the first resting position and not a displaced one.
        if (shake <= 0)
        {
            originalPos = shakePoint.position;
        }

        shake = amount;
        StartCoroutine(Shake());
    }

    void Awake()
    {
        if (shakePoint == null)
        {
            shakePoint = this.transform;
        }
    }

    IEnumerator Shake()
    {
        while (shake > 0)
        {
            Vector3 shakeVectorRandom = (Random.insideUnitSphere * ShakeAmount * shake);
            shakeVectorRandom.z = startingPosition.z;

            shakePoint.transform.localPosition = shakeVectorRandom;
            // Strength falls by decreaseFactor per second, so with decreaseFactor 1 a call with
            // 0.5 lasts about half a second.
            shake -= Time.deltaTime * decreaseFactor;
            yield return null;
        }

        shake = 0.0f;
        shakePoint.position = originalPos;
    }

    // used for testing
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.A))
        {
            Shake(0.5f);
        }
    }
}
