using UnityEngine;

public class RotateObject : MonoBehaviour
{
    public Vector3 Amount;

    /// <summary>
    /// Time.deltaTime returns the fixed timestep here, so Amount is in degrees per second.
    /// </summary>
    void FixedUpdate()
    {
        //Only manipulates the rotation of our object
        transform.eulerAngles += Amount * Time.deltaTime;
    }
}
