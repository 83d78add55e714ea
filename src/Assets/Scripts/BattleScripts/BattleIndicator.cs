using UnityEngine;

/// <summary>
/// Links a scene object back to its Mob; it has no behaviour of its own.
/// </summary>
public class BattleIndicator : MonoBehaviour
{
    //mob that is associated
    public Mob mob;
}
