/*
 * Declares only a private SpringPanel field and defines no methods.
 */
using UnityEngine;

public class ScrollViewMinder : MonoBehaviour
{
    private SpringPanel spring;
}
