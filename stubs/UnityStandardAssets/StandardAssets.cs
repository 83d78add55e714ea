// Stand-ins for Unity's Standard Assets scripts that the callers name: AutoMoveAndRotate (moves and turns its
// object every frame) and the SepiaTone image effect (draws nothing), plus the imported namespaces.
using UnityEngine;

public class AutoMoveAndRotate : MonoBehaviour
{
    public Vector3 moveUnitsPerSecond;
    public Vector3 rotateDegreesPerSecond;

    private void Update()
    {
        transform.Translate(moveUnitsPerSecond * Time.deltaTime, Space.Self);
        transform.Rotate(rotateDegreesPerSecond * Time.deltaTime, Space.Self);
    }
}

public class SepiaToneEffect : MonoBehaviour { }

namespace UnityStandardAssets.Effects
{
    // The callers import this namespace but use nothing from it; this marker makes it exist.
    public static class NamespaceMarker { }
}

namespace UnityStandardAssets.ImageEffects
{
    // The callers import this namespace but use nothing from it; this marker makes it exist.
    public static class NamespaceMarker { }
}
