/*
 * Logs in with login data that marks the trial as ended, which brings up the code panel instead of
 * a room. An empty submit is refused with red text and sends no REDEEM_CODE request. A typed code
 * is sent under CODE and refused, the panel stays open and no room is joined.
 */
using UnityEngine;
using Xunit;

public class J33_CodeRedemptionTests : EngineTest
{
    [Fact]
    public void J33_a_trial_ended_login_shows_the_code_panel_and_a_typed_code_is_refused_with_the_red_text()
    {
        MainMenu menu = LoginScreen.Open();
        GameServerStandIn.LoginData.PutUtfString("USER_STATUS", "TRIAL_ENDED");
        LoginScreen.Submit(menu, "Ann", "secret");
        GameBoot.RunUntil(() => menu.GetComponentInChildren<CodeRedeemPanel>() != null);
        CodeRedeemPanel panel = menu.GetComponentInChildren<CodeRedeemPanel>();
        UILabel message = panel.transform.Find("Message").GetComponent<UILabel>();

        UICamera.Notify(panel.transform.Find("RedeemButton").gameObject, "OnClick", null);
        Assert.Equal("[ff0000]Please enter a code.[-]", message.text);
        Assert.DoesNotContain(GameServerStandIn.ExtensionRequests, r => r.Cmd == "REDEEM_CODE");

        panel.transform.Find("Code").GetComponent<UIInput>().value = "FREE-AETHER-2024";
        UICamera.Notify(panel.transform.Find("RedeemButton").gameObject, "OnClick", null);
        // The wait ends when the message changes, that is, when the refusal replaces the
        // empty-code text.
        GameBoot.RunUntil(() => message.text != "[ff0000]Please enter a code.[-]");

        Assert.Equal("[ff0000]This code is not valid.[-]", message.text);
        Assert.Contains(GameServerStandIn.ExtensionRequests, r => r.Cmd == "REDEEM_CODE" && r.Params.GetUtfString("CODE") == "FREE-AETHER-2024");
        Assert.True(panel != null && panel.gameObject.activeInHierarchy);
        EngineStandIn.Run(1f);
        Assert.Null(GameCore.Instance.SmartFox.LastJoinedRoom);
    }
}
