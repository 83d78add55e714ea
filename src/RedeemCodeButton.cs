/*
 * Checks the typed code against a serialized list of codes, ignoring case. On the first match it
 * sends the listed items and any aether to the item manager as one package. It then writes a green
 * success message and invokes the callback stored by OnInitialise. When no code matches it writes
 * a red failure message instead. OnClick simply forwards to Redeem.
 */
using System.Linq;
using UnityEngine;

public class RedeemCodeButton : MonoBehaviour
{
    public UIInput codeInput;
    public UILabel logLabel;

    [SerializeField]
    private CodeKeyPair[] codeKeys;

    private System.Action onRedeem;

    public void OnInitialise(System.Action onRedeem)
    {
        this.onRedeem = onRedeem;
    }

    void OnClick()
    {
        this.Redeem();
    }

    public void Redeem()
    {
        if (!this.codeInput)
        {
            return;
        }

        foreach (var pair in this.codeKeys)
        {
            // Both sides are lowered, so "Gift" matches "GIFT". The return stops at the first
            // matching entry, so the callback runs only after items are given and never runs for a
            // wrong code.
            if (this.codeInput.value.ToLower() == pair.code.ToLower())
            {
                this.GiveItems(pair.itemKeys, pair.aether);

                if (this.onRedeem != null)
                {
                    this.onRedeem();
                }
                return;
            }
        }

        this.IncorrectCode();
    }

    private void GiveItems(string[] itemKeys, int aether)
    {
        // Each key becomes a quantity-1 entry. Aether is appended as a "CUR_Aether" entry only
        // when positive.
        var items = itemKeys.Select(i => new Item.PackageItem(i, 1)).ToList();

        if (aether > 0)
        {
            items.Add(new Item.PackageItem("CUR_Aether", aether));
        }
        

        Item.ItemManager.Instance.AddPackage(new Item.Package(items));

        this.logLabel.text = StringUtil.NguiEncase(Color.green, "Success! Check your inventory for your new stuff.");
    }

    private void IncorrectCode()
    {
        this.logLabel.text = StringUtil.NguiEncase(Color.red, "The code was incorrect, are you sure you have the right code?");
    }

    [System.Serializable]
    private struct CodeKeyPair
    {
        public string[] itemKeys;
        public int aether;
        public string code;
    }
}
