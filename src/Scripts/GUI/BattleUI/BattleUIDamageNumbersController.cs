/*
 * Spawns floating number prefabs under spawnOffset and gives each a random vertical slot from 0 to
 * 4, along with RemoveNumberFromSlot as the callback the number calls when it finishes. usedSlots
 * is keyed by slot number, and this class only checks and removes entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleUIDamageNumbersController : MonoBehaviour
{
    public GameObject DamageNumberPrefab;
    public GameObject spawnOffset;
    public Dictionary<int, int> usedSlots = new Dictionary<int, int>();
    public void GenerateHit(int amount, bool moveWest, string damageType)
    {
        var damageNumber = NGUITools.AddChild(spawnOffset, DamageNumberPrefab);
        damageNumber.GetComponent<BattleUIDamageNumber>().Set(amount, ProvideRandomUnusedSlot(), RemoveNumberFromSlot, moveWest, damageType); //go should destroy itself, by calling back here
    }

    public void GenerateStatusEffectHit(string text)
    {
        var damageNumber = NGUITools.AddChild(spawnOffset, DamageNumberPrefab);
        damageNumber.GetComponent<BattleUIDamageNumber>().Set(text, RemoveNumberFromSlot, ProvideRandomUnusedSlot());
    }

    public void RemoveNumberFromSlot(int i)
    {
        if (usedSlots.ContainsKey(i))
        {
            usedSlots.Remove(i);
        }
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper one, so draws are 0 to 4; while the draw is
    /// a key of usedSlots it redraws, and after 21 redraws it returns the last draw even if that
    /// slot is taken.
    /// </summary>
    public int ProvideRandomUnusedSlot()
    {
        int fail = 0; //if the only slot after random ones are not empty we need this to avoid endless loop
        int i = Random.Range(0,5);
        while (usedSlots.ContainsKey(i))
        {
            i = Random.Range(0, 5);
            if (fail == 20) { break; }
            fail++;
        }

        return i;
    }
}
