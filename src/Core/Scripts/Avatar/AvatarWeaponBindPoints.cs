/*
 * Holds the hand transform a weapon hangs from and up to five extra attachment points on that
 * weapon.
 */
using UnityEngine;

public class AvatarWeaponBindPoints
{
    public Transform WeaponHand;

    public Transform W_BP_01;
    public Transform W_BP_02;
    public Transform W_BP_03;
    public Transform W_BP_04;
    public Transform W_BP_05;
}
