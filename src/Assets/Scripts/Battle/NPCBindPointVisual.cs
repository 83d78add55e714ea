/*
 * Scene-view gizmo hook that draws nothing; the component holds no data.
 */
using UnityEngine;

public class NPCBindPointVisual : MonoBehaviour
{
    void OnDrawGizmos()
    {
    }
}
