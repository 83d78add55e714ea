// Stand-in for the Trail script (a particle trail renderer): draws nothing; keeps whether it emits, and
// Cleanup removes the trail's object.
using UnityEngine;

public class Trail : MonoBehaviour
{
    public bool emit = true;

    public void Cleanup() => Destroy(gameObject);
}
