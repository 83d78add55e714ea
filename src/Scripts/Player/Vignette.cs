/*
 * Defines an empty Unity component, which adds no behaviour to any GameObject it is attached to.
 */
using UnityEngine;

public class Vignette : MonoBehaviour {
}
