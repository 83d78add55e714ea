/*
 * Holds five weapon bind point transforms and marks each with a small yellow sphere in the editor
 * scene view.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponBindPointMapper : MonoBehaviour
{
    public Transform W_BP_01;
    public Transform W_BP_02;
    public Transform W_BP_03;
    public Transform W_BP_04;
    public Transform W_BP_05;

    void OnDrawGizmos()
    {
        var list = new List<Transform>() {W_BP_01, W_BP_02, W_BP_03, W_BP_04, W_BP_05};

        foreach (Transform bp in list)
        {
            // A null slot ends the drawing, so later slots are skipped too, e.g. with W_BP_03
            // empty only the first two show.
            if (bp == null)
            {
                return;
            }

            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(bp.transform.position, 0.03f);
            Gizmos.color = Color.white;
        }
    }
}
