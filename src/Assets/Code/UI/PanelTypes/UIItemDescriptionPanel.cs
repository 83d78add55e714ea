/*
 * Fills an item description panel from an item definition and plays the item's sound. Populate
 * stores the definition in defn and chooses a layout. Definitions with a popup hide Container and
 * show the full-size UserItemFull view. Other definitions show the compact icon with a body chosen
 * by category: weapon stats through battleUIWeaponInfo, clothing durability and stat percentages,
 * or the plain description. UseItem acts on the item that Populate placed in the UserItem widget,
 * and metaString reads defn, so both assume Populate has already run.
 */
using System;
using UnityEngine;
using Item;
using Requests;

public class UIItemDescriptionPanel : UIGamePanel
{
    private ItemDefn defn;

    public UIUserItem UserItem;
    public UILabel ItemName;
    public UILabel ItemWeaponDescription;
    public UILabel ItemStandardDescription;
    public UILabel ItemMetaData;
    public UIUserItem UserItemFull;
    
    public GameObject ItemDescriptor;
    public GameObject UseButton;
    public GameObject Container;
    public GameObject BattleSubset;
    public BattleUIWeaponInfo battleUIWeaponInfo;
    public GameObject StandardSubset;
    
    /// <summary>
    /// Builds the two-line "Type:" and "Subtype:" text from defn, so it needs Populate to have set
    /// defn first.
    /// </summary>
    string metaString
    {
        get
        {
            string s = "";
            s += "Type: " + defn.category.ToString() + "\n";
            s += "Subtype: " + defn.subCategory + "\n";
            return s;
        }
    }
    public override void Show()
    {
        base.Show();
        // The Animation component is optional; without one the panel is shown with no clip played.
        if (GetComponent<Animation>())
            GetComponent<Animation>().Play();
    }

    public void Populate(ItemDefn defn)
    {
        this.defn = defn;

        // The compact layout is used only for definitions without a popup; UserItemFull is hidden
        // here because the panel may have been shown earlier in the popup layout.
        if(!this.defn.HasPopup)
        {
            UserItem uItem = new UserItem(defn);
            // The recipe flag comes from the item key and is passed as the last argument of
            // SetItem.
            bool isRecipe = ItemDefn.CheckIfRecipe(uItem.ItemKey);
            UserItem.SetItem(uItem, false, false, RequestType.UITextureBundleCritical,isRecipe);
            UserItemFull.gameObject.SetActive(false);

            if (UserItem.UserItem.defn.category == ItemCategory.Weapon)
            {
                BattleSubset.SetActive(true);
                battleUIWeaponInfo.Create(UserItem.UserItem);
            }
            else if (UserItem.UserItem.defn.category == ItemCategory.Clothes)
            {
                StandardSubset.SetActive(true);

                ItemName.text = defn.name;

                // Durability and extra bonuses come from the player's own copy of the item when
                // ItemManager has one; otherwise they come from the definition's details node.
                UserItem user = ItemManager.Instance.GetUserItem(uItem.ItemKey);
                XMLNode node = user == null? ItemManager.Instance.GetItemDefinition(uItem.ItemKey).details : user.Details;

                int? currentDurability = node.GetInteger("Durability");
                int durabilityValue = 0;
                int maxDurability = defn.statBonuses[ItemDefn.DurabilityLabel];
                // A missing Durability attribute counts as full durability, so a maximum of 100
                // with no attribute shows "Durability: 100/100".
                if (!currentDurability.HasValue)
                {
                    durabilityValue = maxDurability;
                }
                else
                {
                    durabilityValue = currentDurability.Value;
                }
                    
                
                ItemStandardDescription.text = ItemDefn.DurabilityLabel + ": " + durabilityValue + "/" + maxDurability + "\n";
                ItemStandardDescription.text += defn.FullDescription;

                foreach (var stat in defn.statBonuses.Keys)
                {
                    if (stat != ItemDefn.DurabilityLabel)
                    {
                        // Stat bonuses are stored as percentages of the base value, where 100
                        // means no change: 120 shows "+20%", 85 shows "-15%", and 100 is skipped.
                        int value = defn.statBonuses[stat] - 100;
                        if (value != 0)
                        {
                            ItemStandardDescription.text += "\n" + StatsManager.GetStatFriendlyName(stat) + ": " + (value > 0 ? "+" : "") + value + "%";
                        }
                    }
                }

                // Bonuses is a comma-separated list. Each entry is parsed on its own by StatBonus,
                // so a malformed entry is logged and skipped while the rest still show.
                string bonuses = node.GetAttribute("Bonuses");
                if (bonuses != null)
                {
                    ItemStandardDescription.text += "\nAdditional Bonuses:";
                    
                    string[] bonusArray = bonuses.Split(new char[] { ',' });
                    foreach(string b in bonusArray)
                    {
                        try
                        {
                            StatsManager.StatBonus bonus = new StatsManager.StatBonus(b);
                            // A multiplicative bonus gets an "x" before its sign, so a multiply
                            // value of 10 shows "x+10%" and an additive -5 shows "-5%".
                            ItemStandardDescription.text += "\n" + StatsManager.GetStatFriendlyName(bonus.StatName) + ": " +
                                (bonus.modifierType == StatsManager.ModifierType.multiply ? "x" : "") +
                                (bonus.ModifierValue > 0 ? "+" : "") + bonus.ModifierValue + "%";
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e);
                        }
                    }
                }
		    }
            else
            {
                StandardSubset.SetActive(true);
                ItemName.text = defn.name;
                ItemStandardDescription.text = defn.FullDescription;
            }

            // In crafting mode the Use button is always hidden; otherwise it shows only for items
            // with a functional use.
            if (UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Crafting)
                UseButton.SetActive(false);
            else
                UseButton.SetActive(ItemManager.Instance.HasFunctionalUse(UserItem.UserItem.ItemKey));

            // ItemMetaData is optional; the Unity object check skips it when the label isn't
            // assigned.
            if (ItemMetaData)
                ItemMetaData.text = metaString;
        }
        else
        {
            UserItemFull.gameObject.SetActive(true);
            Container.SetActive(false);
            UserItemFull.SetItem(new UserItem(this.defn), true, false, RequestType.UITextureBundleCritical,false);
        }

        // An empty or null soundKey falls back to the default sound for this definition.
        string sound = string.IsNullOrEmpty(defn.soundKey) ? AudioService.Instance.SFX.GetDefaultItemSound(defn) : defn.soundKey;
        AudioService.Instance.SFX.RequestAndPlaySound(sound, transform);
    }

    public void UseItem()
    {
        // Does nothing if the widget or its item is missing; on success the panel hides right
        // after the use request.
        if (UserItem != null && UserItem.UserItem != null)
        {
            ItemManager.Instance.TryUseFunctionalItem(UserItem.UserItem.ItemKey);
            Hide();
        }
    }
}
