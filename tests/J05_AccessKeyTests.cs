/*
 * Sets MainMenu's private earlyAccess flag by reflection so that sign-up opens on the access key
 * page, then checks that a failed key sends the key without its surrounding spaces, shows a red
 * failure message and leaves the menu on that page.
 */
using System.Reflection;
using Xunit;

public class J05_AccessKeyTests : EngineTest
{
    [Fact]
    public void J05_AccessKeyIsRefusedAndTheRefusalIsShown()
    {
        MainMenu menu = LoginScreen.Open();
        // An early-access build: sign-up starts with the access key page.
        typeof(MainMenu).GetField("earlyAccess", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menu, true);
        LoginScreen.Click(menu, "Pages/Login/SignupLink");
        LoginScreen.WaitForPage(menu, PageType.AccessKey);
        // The spaces around the key are expected to be trimmed before the ACCESSKEY request is
        // sent.
        LoginScreen.Type(menu, "Pages/AccessKey/Key", " BETA-1234 ");
        LoginScreen.Click(menu, "Pages/AccessKey/RedeemButton");
        GameBoot.RunUntil(() => LoginScreen.Message(menu).text == "Access key authentication failed");

        Assert.Contains(GameServerStandIn.ExtensionRequests,
            r => r.Cmd == "ACCESS_KEY_AUTHENTICATION" && r.Params.GetUtfString("ACCESSKEY") == "BETA-1234");
        Assert.Equal(UnityEngine.Color.red, LoginScreen.Message(menu).color);
        Assert.Equal((int)PageType.AccessKey, menu.Pages.CurrentPage);
    }
}
