using UnityEngine;
using Xunit;

public class J33_CodeRedemptionTests : EngineTest
{
    [Fact]
    public void J33_a_typed_code_is_refused_with_the_red_text_and_gives_nothing()
    {
        var go = new GameObject("RedeemButton");
        var button = go.AddComponent<RedeemCodeButton>();
        button.codeInput = new GameObject("CodeInput").AddComponent<UIInput>();
        button.logLabel = new GameObject("Log").AddComponent<UILabel>();
        button.codeInput.value = "FREE-AETHER-2024";
        EngineStandIn.Tick(0.1f);

        UICamera.Notify(go, "OnClick", null);

        Assert.StartsWith("[ff0000]The code was incorrect", button.logLabel.text);
        Assert.DoesNotContain(GameServerStandIn.ExtensionRequests, r => r.Cmd == "UPDATE_USER_TRANSACTION");
    }
}
