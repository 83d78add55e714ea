/*
 * Recipe ingredients are built from XML: CreateFromXML reads the node's type attribute,
 * CreateIngredient maps it to a subclass, and that subclass then fills its own fields through
 * FromXML.
 */
using System;

using UnityEngine;

using Item;

[Serializable]
public abstract class Ingredient
{
    public abstract bool PlayerHas();

    public virtual bool UsesItem(UserItem suppliedItem)
    {
        return false;
    }

    public virtual UserItem CreateItemForPot(UserItem suppliedItem)
    {
        return null;
    }

    public virtual void FromXML(XMLNode xmlNode)
    {
    }

    public static Ingredient CreateFromXML(XMLNode node)
    {
        Ingredient ingredient = CreateIngredient(node.GetString("type"));
        ingredient.FromXML(node);
        return ingredient;
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so any other string, such as "Item", throws.
    /// </summary>
    public static Ingredient CreateIngredient(string type)
    {
        if (type.Equals("item"))
            return new IngredientItem();

        if (type.Equals("type"))
            return new IngredientItemType();

        if (type.Equals("aether"))
            return new IngredientAether();

        throw new Exception("Unknown ingredient type: " + type);
    }
}
