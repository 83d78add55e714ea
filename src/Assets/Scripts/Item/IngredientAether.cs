/*
 * Represents an aether cost: the player must hold at least amount of aether, and the pot receives
 * a fresh aether item of exactly amount.
 */
using System;

using UnityEngine;

using Item;


[Serializable]
public class IngredientAether : Ingredient
{
    public IngredientAether() { }
    public IngredientAether(int amount)
    {
        this.amount = amount;
    }


    // The amount of aether required
    //
    public int amount;


    public override bool UsesItem(UserItem suppliedItem)
    {
        // A supplied stack qualifies only if it is aether and holds at least amount; with amount
        // 5, a stack of 3 is refused.
        if (suppliedItem.defn.key.Equals("CUR_Aether") && suppliedItem.Count >= amount)
        {
            return true;
        }

        return false;
    }

    public override bool PlayerHas()
    {
        if ( ItemManager.Instance.Aether.Count >= amount )
            return true;

        return false;
    }

    public override UserItem CreateItemForPot(UserItem suppliedItem)
    {
        if ( !PlayerHas() )
            return null;
        
        return new UserItem("CUR_Aether", amount);
    }

    public override void FromXML(XMLNode xmlNode)
    {
        amount = xmlNode.GetInteger("amount", 1);
    }
}
