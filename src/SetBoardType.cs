/*
 * On click, sets the recipe board panel's category to this category if GetPanel returns a panel.
 */
using Item;
using UnityEngine;

public class SetBoardType : MonoBehaviour {

    public Item.ItemCategory category;

    void OnClick()
    {
        UIRecipeBoardPanel panel = UIGamePanelManager.Instance.GetPanel<UIRecipeBoardPanel>(true);
        if(panel != null)
        {
            panel.BoardCategory = category;
        }
    }
}
