/*
 * At start, adds a small trigger sphere one local unit above the object's origin and moves the
 * object onto the Audio layer.
 */
using UnityEngine;

public class FootStepCollider : MonoBehaviour
{
	private void Start()
	{
		SphereCollider sphereCollider = this.gameObject.AddComponent<SphereCollider>();
		sphereCollider.radius = 0.05f;
		sphereCollider.center = Vector3.up;
		sphereCollider.isTrigger = true;


		this.gameObject.layer = LayerMask.NameToLayer("Audio");
	}
}
