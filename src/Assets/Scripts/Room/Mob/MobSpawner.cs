using UnityEngine;

/// <summary>
/// Mob spawner for initialising world mobs - instantiate these on minimize & detroy all mobs
/// </summary>
public class MobSpawner : MonoBehaviour {
    /// <summary>
    /// Holds inspector values only; this class has no behaviour of its own.
    /// </summary>
    public string Key;
    public string Name;
    public string AvatarConfig = "Prefab:Prefabs/NPC/ENM_Bombardier"; // in future this may be a full xml spec
    public string BattleConfig;
    public float Speed = 0.5f;
    public Transform[] patrolPoints; // some stuff about adding these in the editor
}
