/*
 * Shows or hides a store page and its optional promo image, fills purchase buttons with products
 * by matching index, and enables or disables all buttons together.
 */
using UnityEngine;

public class StorePageUIController : MonoBehaviour
{
    [SerializeField]
    private GameObject promoImageParent;
    [SerializeField]
    private PurchaseButtonUIController[] purchaseButtons;

    public void Show(params Product[] products)
    {
        if (promoImageParent)
            promoImageParent.SetActive(true);
        gameObject.SetActive(true);

        // Products beyond the button count are dropped, and a null button slot skips its product
        // rather than shifting later products down.
        for (int i = 0; i < products.Length; i++)
        {
            if (i >= purchaseButtons.Length) break;
            if (purchaseButtons[i] == null) continue;
            purchaseButtons[i].Populate(products[i]);
        }
    }

    public void Hide()
    {
        if (promoImageParent)
            promoImageParent.SetActive(false);
        gameObject.SetActive(false);
    }

    public void EnableButtons(bool enable)
    {
        foreach(var purchaseButton in purchaseButtons)
        {
            if (purchaseButton == null) continue;
            purchaseButton.Enable(enable);
        }
    }
}
