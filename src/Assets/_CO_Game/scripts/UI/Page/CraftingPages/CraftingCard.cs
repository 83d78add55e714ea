/*
 * Builds the cost sheet for crafting one item from a recipe item: the target item, its ingredient
 * list and any aether cost. The recipe XML supplies the target and ingredients, then item counts
 * are scaled by the player's crafting stat. Repair mode cuts the current costs further, and
 * leaving repair mode rebuilds the sheet from the recipe.
 */
using UnityEngine;
using System.Collections.Generic;
using Item;
using Logger;
using System;

[System.Serializable]
public class CraftingCard
{
	public Ingredient craftingCardIngredent;
	public PageTypeUtil.CraftingPageType pageType;

	public Item.UserItem recipeItem;
	public Item.UserItem item;
	public List<Ingredient> ingredients;
	public IngredientAether aether;

	public int AetherCost
	{
		get 
		{
			if (aether == null) {
				return 0;
			}
			return aether.amount;
		}
	}

	public bool PlayerHasAether
	{
		get
		{
			if (aether == null)
				return false;

			return aether.PlayerHas();
		}
	}

	public bool PlayerHasIngredients
	{
		get 
		{
			// An empty ingredient list counts as having everything.
			foreach(Ingredient p in ingredients) {
				if (!p.PlayerHas())
					return false;
			}
			return true;
		}
	}

	public bool Validate(Dictionary<string, Item.UserItem> itemsUsed)
	{
		return true;
	}

	public bool isRepairing;
	public bool gotBonus;

	public CraftingCard(){
		isRepairing = false;
		gotBonus = false;
	}

	public void ReduceCosts(float percOff)
	{
		List<Ingredient> toRemove = new List<Ingredient>();
		foreach(Ingredient i in ingredients){
			IngredientItem ii = i as IngredientItem;
			if (ii != null && ii.item != null) {
				// Counts are floored and changed in place: 5 at 0.5 becomes 2, and 1 at 0.5
				// becomes 0 and is removed.
				ii.item.Count = Mathf.FloorToInt(ii.item.Count * percOff);
				if (ii.item.Count <= 0) {
					ii.item.Count = 0;
					toRemove.Add(i);
				}
			}
		}
		// This holds only when every ingredient is an item cut to zero. toRemove keeps list order,
		// so its first entry is ingredients[0], which stays at count 1.
		if(ingredients.Count > 0 && toRemove.Count == ingredients.Count) {
			var item = ingredients[0] as IngredientItem;
			item.item.Count = 1;
			toRemove.RemoveAt(0);
		}
		//now if any items being used by the recipe are 0.
		foreach(Ingredient i in toRemove){
			ingredients.Remove(i);
		}
	}

	public void SetAsRepairable(bool repair, float percOff)
	{
		// A repeated repair request is ignored so that the reductions do not stack.
		if(isRepairing && repair){
			return;
		}
		this.isRepairing = repair;

		if(!repair){
			InitialiseFromRecipe(recipeItem);
		}
		else{
			ReduceCosts(percOff);
		}
	}

	public CraftingCard(UserItem recipe){
		InitialiseFromRecipe(recipe);
	}

	void InitialiseFromRecipe(UserItem recipe)
	{
		//Find all the items needed to make the recipe
		if (recipe.defn == null)
			return;

		isRepairing = false;
		gotBonus = false;
		XMLNode n = recipe.defn.details.GetFirstNodeOfType("recipe");
		this.recipeItem = recipe;
		
		if (n == null)
		{
			Debug.LogError("Terminal.  No target to build user item from. Possibly using old item from database. Trying to search for craft instead of recipe.");
			n = recipe.defn.details.GetFirstNodeOfType("craft");
		}
		
		this.item = new UserItem(n.GetString("target"), 1);
		
		pageType = PageTypeUtil.TestForType(item.defn);
		if(item != null && item.defn != null){
			var itemCat = item.defn.category;
		}else{
			Debug.Log("Item is null. ");
			return;
		}
		
		if(item.defn.category == ItemCategory.DyePack){
			// Dye pack targets get a count of 3.
			item.Count = 3;
		}
		
		int levelOfRecipe = 0;
		
		if(recipe.Details != null) {
			levelOfRecipe = recipe.Details.GetInteger("actualLevel", 0);
		}
		
		this.ingredients = new List<Ingredient>();
		
		// A weapon recipe with actualLevel above 0 keeps only item-type ingredients and adds 10
		// ITM_Cog, with no stat reduction and without setting aether.
		if(item.defn.category == ItemCategory.Weapon && levelOfRecipe > 0){
			foreach(var i in n.GetNodesOfType("ing")) {
				var ing = Ingredient.CreateFromXML(i);
				var iType = ing as IngredientItemType;
				if(iType != null){
					ingredients.Add(ing);
				}

			}
			
			var cogs = new IngredientItem(new UserItem("ITM_Cog", 10));
			ingredients.Add(cogs);

		}else{
			foreach(var i in n.GetNodesOfType("ing")) {
				var ing = Ingredient.CreateFromXML(i);
				
				ingredients.Add(ing);

				if(ing is IngredientAether) {
					// If several aether ingredients appear, the last one is kept.
					aether = ing as IngredientAether;
				}
			}
			// A modifier of 1.25 gives 0.75, so 4 of an item becomes 3; any modifier up to 1 gives
			// 1 and leaves counts unchanged.
			float percOff = Mathf.Clamp01(2 - StatsManager.Instance.GetStatModifier(StatsManager.Stat.Crafting));
			ReduceCosts(percOff);
		}
	}
}
