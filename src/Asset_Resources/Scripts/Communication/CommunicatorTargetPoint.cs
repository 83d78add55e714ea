/*
 * Empty component with no members; it adds nothing but its presence on a GameObject.
 */
using UnityEngine;

public class CommunicatorTargetPoint : MonoBehaviour
{
}
