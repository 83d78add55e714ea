/*
 * Shows a product's price on a button: Populate stores the product and starts a per-frame
 * coroutine that animates a loading label until the price string is non-empty.
 */
using System.Collections;
using UnityEngine;
using System;

public class PurchaseButtonUIController : MonoBehaviour
{
    [SerializeField]
    private UILabel priceLabel;
    [SerializeField]
    private UIButton button;

    private Product product;
    private string price;

    public void Populate(Product product)
    {
        this.product = product;
        price = null;
        StartCoroutine(LoadingPriceCoroutine());
    }

    public void Enable(bool enable)
    {
        button.isEnabled = enable;
    }

    IEnumerator LoadingPriceCoroutine()
    {
        while (String.IsNullOrEmpty(product.PriceString))
        {
            // For example, at Time.time 2.5 the fraction 0.5 divided by a third gives 1.5, so two
            // dots are shown.
            var dotsNumber = Mathf.CeilToInt(Time.time % 1 / (1.0f / 3.0f)); //this will return value from 0 to 3 
            string dots = String.Empty;
            for (int dot = 0; dot < dotsNumber; dot++)
                dots += ".";

            priceLabel.text = "Loading price" + dots;
            yield return null;
        }
        priceLabel.text = product.PriceString;
    }
}
