/*
 * Applies a membership-needed result with a message, which opens the membership prompt and
 * deactivates the local player. The test then follows the prompt to the store, buys the second
 * membership and submits card details. The server declines the payment. The test checks the
 * request sent, the error shown on the payment panel, that no feedback panel is showing, and that
 * the player is still hidden.
 */
using System.Linq;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

public class J48_StoreTests : EngineTest
{
    /// <summary>
    /// Find returns null for a missing path, so reading gameObject throws.
    /// </summary>
    static void Click(Component panel, string path) => UICamera.Notify(panel.transform.Find(path).gameObject, "OnClick", null);

    [Fact]
    public void J48_Membership_prompt_leads_to_the_store_and_the_unpaid_payment_shows_its_failure()
    {
        RoomHost.EnterDefaultRoom();
        UIGamePanelManager ui = UIGamePanelManager.Instance;
        var outcome = new SFSObject();
        outcome.PutUtfString("MESSAGE", "Only members may enter the Dreamweaver's hall.");
        GameCore.Instance.CreateMembershipNeededTransactionElement().Apply(outcome);

        var prompt = ui.GetPanel<GetMembershipPanel>(true);
        Assert.Equal("Only members may enter the Dreamweaver's hall.", prompt.description.text);
        EngineStandIn.Tick(GameBoot.Frame);
        Assert.False(ExplorableRoomLogic.instance.localPlayer.gameObject.activeSelf);

        Click(prompt, "Store");
        var store = ui.GetPanel<StorePanel>();
        // The store should list three memberships once the grid fills.
        GameBoot.RunUntil(() => store.grid.transform.childCount == 3, 2f);
        var rows = store.grid.GetComponentsInChildren<StoreMembership>();
        Assert.Equal(new[] { "One month $5.99", "Six months $29.99", "One year $49.99" }, rows.Select(r => r.name.text + " " + r.price.text));

        Click(rows[1], "Buy");
        var payment = ui.GetPanel<PaymentPanel>();
        // The second row maps to membership id 2, which is carried into the payment request.
        Assert.Equal(2, payment.storeMembershipId);
        foreach (var input in new[] { payment.cardNumber1, payment.cardNumber2, payment.cardNumber3, payment.cardNumber4 })
            input.value = "4242";
        payment.expirationMonth.value = "12";
        payment.expirationYear.value = "30";
        payment.cvc.value = "123";
        Click(payment, "Submit");
        // The submit button being enabled again is taken as the point where the reply has been
        // handled.
        GameBoot.RunUntil(() => payment.submitButton.isEnabled, 2f);

        var sent = GameServerStandIn.ExtensionRequests.Single(r => r.Cmd == "PAYMENT").Params;
        // The four card fields are joined in order into one 16-digit number.
        Assert.Equal("4242424242424242", sent.GetUtfString("card_number"));
        Assert.Equal(2, sent.GetInt("membershipId"));
        Assert.Equal("Payment declined: the server takes no payments.", payment.errorFeedback.text);
        Assert.False(ui.IsPanelShowing<PaymentFeedbackPanel>());
        Assert.False(ExplorableRoomLogic.instance.localPlayer.gameObject.activeSelf);
    }
}
