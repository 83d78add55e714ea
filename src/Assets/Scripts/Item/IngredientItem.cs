/*
 * Represents an ingredient that needs one specific item, matched by definition key, in at least
 * the count stored on item; ItemManager's inventory is checked before the pot gets its copy.
 */
using System;

using System.Linq;

using UnityEngine;



using Item;

[Serializable]
public class IngredientItem : Ingredient
{
    public IngredientItem() { }
    public IngredientItem(UserItem item)
    {
        Debug.Log("now setting ingredent item " + item.defn.name);
        this.item = item;
    }

    public UserItem item;


    public override bool UsesItem(UserItem suppliedItem)
    {
        return suppliedItem.defn.key.Equals(item.defn.key);
    }

    public override bool PlayerHas()
    {
        // SingleOrDefault expects at most one inventory entry per key, and two matching entries
        // make it throw rather than return.
        UserItem playerItem = ItemManager.Instance.UserItemsToList().SingleOrDefault(x => x.defn != null && x.defn.key == item.defn.key);
        if ( playerItem != null && playerItem.Count >= item.Count)
            return true;

        return false;
        
    }

    public override UserItem CreateItemForPot(UserItem suppliedItem)
    {
        if ( ! UsesItem(suppliedItem) )
        {
            Debug.LogWarning("Can't use this item [" + suppliedItem.ItemKey  + "] Original item is    " + item.ItemKey);
            return null;
        }

        if ( ! PlayerHas() )
        {
            Debug.LogWarning("Player doesn't have this item [" + suppliedItem.ItemKey + "]" );
            return null;
        }


        // The pot gets the required count, not the supplied one: needing 3 while supplying a stack
        // of 10 yields an item of 3.
        return new UserItem(suppliedItem.ItemKey, item.Count);
    }

    public override void FromXML(XMLNode xmlNode)
    {
        ItemDefn temp = ItemManager.Instance.GetItemDefinition(xmlNode.GetString("key"));

        item = new UserItem(
            xmlNode.GetString("key"),
            xmlNode.GetInteger("amount", 1)
        );

    }

}
