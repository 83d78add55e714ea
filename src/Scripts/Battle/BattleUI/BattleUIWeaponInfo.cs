/*
 * Panel that fills itself from a weapon item: its icon, name and full description, plus
 * descriptions of the normal and special actions from the item's battle behaviour.
 */
using Battle;
using Item;
using UnityEngine;

public class BattleUIWeaponInfo : UIGamePanel
{
    public BattleUIAttackDescription StandardAttackDescription;
    public BattleUIAttackDescription SpecialAttackDescription;
    public UIUserItem UIuserItem;
    public UILabel Title;
    public UILabel Descriptor;

    public void Create(UserItem item)
    {
        // Create the image
        UIuserItem.SetItem(item, false, false);
        
        // Create the Title
        Title.text = item.defn.name;
        
        // Create the Description
        Descriptor.text = item.defn.FullDescription;
        
        // Create the Standard / Special atacks data.
        if (item.defn.BattleBehaviour == null)
        {
            // The icon, title and description are already updated at this point. The two attack
            // descriptions keep whatever they showed before.
            Debug.LogError("Weapon \"" + item.defn.key + "\" has no battle behaviour, please set this up in Articy!");
            return;
        }
        
        StandardAttackDescription.Create(item.defn.BattleBehaviour.NormalAction, "Normal");
        SpecialAttackDescription.Create(item.defn.BattleBehaviour.SpecialAction, "Special");
    }
}
