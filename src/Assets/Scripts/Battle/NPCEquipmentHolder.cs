/*
 * Shows and hides equipment objects on a character by switching their active state, chosen by
 * position in an inspector-filled list. A list of flags can set many entries at once, matched
 * index by index.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCEquipmentHolder : MonoBehaviour
{
    public List<GameObject> equipmentList;

    public void Equip(int index)
    {
        equipmentList[index].SetActive(true);
    }

    public void UnEquip(int index)
    {
        equipmentList[index].SetActive(false);
    }

    public void UnequipAll()
    {
        foreach(GameObject go in equipmentList)
        {
            go.SetActive(false);
        }
    }

    public void EquipAll()
    {
        foreach (GameObject go in equipmentList)
        {
            go.SetActive(true);
        }
    }

    public void SetActiveFromValues(List<bool> values)
    {
        // Stops at the shorter list, so extra flags are ignored and entries with no flag keep
        // their state; null entries are skipped here.
        for (int i = 0; i < values.Count && i < equipmentList.Count; ++i)
        {
            if (equipmentList[i] != null)
            {
                if (values[i])
                {
                    Equip(i);
                }
                else if (!values[i])
                {
                    UnEquip(i);
                }
            }
        }
    }
}
