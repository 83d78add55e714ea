/*
 * Transforms assigned in the editor that name attachment points on an avatar, such as head,
 * weapon, offhand and shadow.
 */
using UnityEngine;

public class AvatarBindPointMapper : MonoBehaviour 
{
	public Transform Head;
	public Transform Centre;
	public Transform Weapon;
	public Transform Offhand;
	public Transform Alt_BP_A;
	public Transform Alt_BP_B;
	public Transform Alt_BP_C;
	public Transform Shadow;
}
