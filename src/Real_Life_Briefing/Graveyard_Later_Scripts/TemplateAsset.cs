/*
 * Stores, as an asset, a template ID and its module records for each of the two journal slots.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TemplateAsset : ScriptableObject {

    public int SlotATemplateID, SlotBTemplateID;
    public List<ModuleData> SlotA, SlotB;
    
}
