/*
 * Holds an avatar's attachment transforms; Weapon and Offhand each start with their own empty
 * weapon set.
 */
using UnityEngine;

public class AvatarBindPoints
{
    public Transform Head;
    public Transform Centre;

    public AvatarWeaponBindPoints Weapon = new AvatarWeaponBindPoints();
    public AvatarWeaponBindPoints Offhand = new AvatarWeaponBindPoints();

    public Transform Alt_BP_A;
    public Transform Alt_BP_B;
    public Transform Alt_BP_C;
    public Transform BeneathSlot;
    public Transform Shadow;
}
