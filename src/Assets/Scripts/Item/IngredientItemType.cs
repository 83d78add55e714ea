/*
 * Represents an ingredient met by any item whose definition's subCategory equals itemType, instead
 * of one fixed key; when it applies and the player owns a match, the pot receives one unit of the
 * supplied item.
 */
using System;

using UnityEngine;
using System.Collections.Generic;


using Item;

[Serializable]
public class IngredientItemType : Ingredient
{

    public string itemType;


    public IngredientItemType() { }
    public IngredientItemType(string type)
    {
        this.itemType = type;
    }

    public override bool UsesItem(UserItem suppliedItem)
    {
        // Items without a subcategory never match, which also keeps Equals from running on null.
        if ( suppliedItem.defn.subCategory == null )
        {
            return false;
        }

        return suppliedItem.defn.subCategory.Equals(itemType);
    }

    public override bool PlayerHas()
    {
        // Only weapon-category items are searched, so a subCategory held only by non-weapon items
        // never counts as owned; entries with a zero count are skipped too.
        List<UserItem> weapons = ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(), ItemCategory.Weapon);
        
        if ( weapons != null && weapons.Count > 0 )
        {
            for ( int i = 0; i < weapons.Count; ++ i )
            {
                if ( weapons[i].Count > 0 )
                {
                    if ( weapons[i].defn.subCategory == itemType )
                    {
                        return true;
                    }
                }
            }
        } 

        return false;
    }

    public override UserItem CreateItemForPot(UserItem suppliedItem)
    {
        if ( !UsesItem(suppliedItem) )
        {
            Debug.LogError("Can't use this item [" + suppliedItem.ItemKey + "]");
            return null;
        }

        if ( !PlayerHas() )
        {
            Debug.LogError("Player doesn't have this item [" + suppliedItem.ItemKey + "]");
            return null;
        }

        // Exactly one unit is taken, whatever the supplied stack size.
        return new UserItem(suppliedItem.ItemKey, 1);   
    }
    public override void FromXML(XMLNode xmlNode)
    {
        itemType = xmlNode.GetString("itemtype");
    }

}
