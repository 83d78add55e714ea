/*
 * Drives the login menu's sign-up, account activation and password-reset flows through clicks and
 * typing, with server handlers registered per test, then checks the requests the handlers receive
 * and the pages and messages shown. Each step waits on LoginScreen.WaitForPage, or on the message
 * text, before typing, so input always lands on the page actually shown.
 */
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

public class J03_SignupTests : EngineTest
{
    [Fact]
    public void J03_SignupRefusesAMismatchedConfirmationThenRegistersAndLogsIn()
    {
        // Stays null until the USER_REGISTRATION handler runs, so the null check after the first
        // attempt proves the mismatched passwords never reached the server.
        ISFSObject sent = null;
        GameServerStandIn.OnExtension("USER_REGISTRATION", (p, user) =>
        {
            sent = p;
            var answer = new SFSObject();
            answer.PutUtfString("RESULT_CODE", "OK");
            return answer;
        });
        MainMenu menu = LoginScreen.Open();
        // Sign-up passes through Customize, then AgeCheck, and only then reaches the Signup page.
        LoginScreen.Click(menu, "Pages/Login/SignupLink");
        LoginScreen.WaitForPage(menu, PageType.Customize);
        LoginScreen.Type(menu, "Pages/Customize/FirstName", "Nova");
        LoginScreen.Click(menu, "Pages/Customize/FinishButton");
        LoginScreen.WaitForPage(menu, PageType.AgeCheck);
        LoginScreen.Type(menu, "Pages/AgeCheck/Year", "2001");
        LoginScreen.Type(menu, "Pages/AgeCheck/Month", "5");
        LoginScreen.Type(menu, "Pages/AgeCheck/Day", "17");
        LoginScreen.Click(menu, "Pages/AgeCheck/ConfirmButton");
        LoginScreen.WaitForPage(menu, PageType.Signup);

        LoginScreen.Type(menu, "Pages/Signup/Username", "Nova");
        LoginScreen.Type(menu, "Pages/Signup/Password", "secret");
        // The confirmation differs from the password only by two swapped letters, which is enough
        // to be refused.
        LoginScreen.Type(menu, "Pages/Signup/ConfirmPassword", "secrte");
        LoginScreen.Type(menu, "Pages/Signup/Email", "nova@example.org");
        LoginScreen.Click(menu, "Pages/Signup/SignupButton");
        // A refused attempt changes no page, so the test advances one second of engine time before
        // reading the message.
        UnityEngine.EngineStandIn.Run(1f);
        Assert.Equal("The passwords don't match.", LoginScreen.Message(menu).text);
        Assert.Null(sent);

        // Only the confirmation is retyped; the other fields keep their values from the first
        // attempt.
        LoginScreen.Type(menu, "Pages/Signup/ConfirmPassword", "secret");
        LoginScreen.Click(menu, "Pages/Signup/SignupButton");
        LoginScreen.WaitForPage(menu, PageType.CharacterSelect);
        // The username is expected in lower case, while NAME keeps the typed first name joined
        // with MainMenu.lastName and the password is sent as its PasswordUtil.MD5Password hash.
        Assert.Equal("nova", sent.GetUtfString("USERNAME"));
        Assert.Equal("Nova " + MainMenu.lastName, sent.GetUtfString("NAME"));
        Assert.Equal(PasswordUtil.MD5Password("secret"), sent.GetUtfString("PASSWORD"));
        // The year typed as the text "2001" is expected to arrive as an int.
        Assert.Equal(2001, sent.GetInt("BIRTH_YEAR"));
        Assert.Equal("nova", GameCore.Instance.LocalUser.Name);
    }

    [Fact]
    public void J03_AccountNotYetActivatedGoesToTheActivatePageAndItsCodeActivatesIt()
    {
        // The login answer for this name is the not-activated error, which sends the menu to the
        // Activate page instead of character select.
        GameServerStandIn.RefuseLogin("nova", "ERROR_NOT_ACTIVATED");
        string code = null;
        GameServerStandIn.OnExtension("$SignUp.Activate", (p, user) =>
        {
            code = p.GetUtfString("activation_code");
            var answer = new SFSObject();
            answer.PutBool("success", true);
            return answer;
        });
        MainMenu menu = LoginScreen.Open();
        LoginScreen.Submit(menu, "Nova", "secret");
        LoginScreen.WaitForPage(menu, PageType.Activate);

        LoginScreen.Type(menu, "Pages/Activate/Code", "A1B2C3");
        LoginScreen.Click(menu, "Pages/Activate/ActivateButton");
        LoginScreen.WaitForPage(menu, PageType.Login);
        Assert.Equal("A1B2C3", code);
        // Two more seconds pass so that any delayed page change would already have happened; the
        // login page must still be active.
        UnityEngine.EngineStandIn.Run(2f);
        Assert.True(menu.transform.Find("Pages/Login").gameObject.activeSelf, "the login page stays");
    }

    [Fact]
    public void J03_ForgotPasswordSendsTheNameAndShowsTheFailureThenTheSuccess()
    {
        // No handler exists yet for the reset request, so the first send is expected to fail and
        // show a red message.
        MainMenu menu = LoginScreen.Open();
        LoginScreen.Click(menu, "Pages/Login/ForgotPasswordLink");
        LoginScreen.WaitForPage(menu, PageType.ForgotPassword);
        LoginScreen.Type(menu, "Pages/ForgotPassword/Username", "Nova");
        LoginScreen.Click(menu, "Pages/ForgotPassword/SendButton");
        GameBoot.RunUntil(() => LoginScreen.Message(menu).text == "Password reset failed");
        Assert.Equal(Color.red, LoginScreen.Message(menu).color);

        string sent = null;
        // Registering the handler mid-test makes the second click succeed; it records the HTTP
        // method and the UTF-8 decoded body.
        GameServerStandIn.OnWeb("/user/reset-request", (method, url, body) =>
        {
            sent = method + " " + System.Text.Encoding.UTF8.GetString(body);
            return (200, "{}");
        });
        LoginScreen.Click(menu, "Pages/ForgotPassword/SendButton");
        GameBoot.RunUntil(() => menu.GetComponentInChildren<GenericNotificationPanel>() != null);
        // The body carries the typed name in lower case as JSON, sent by POST.
        Assert.Equal("POST {\"username\":\"nova\"}", sent);
        GenericNotificationPanel notice = menu.GetComponentInChildren<GenericNotificationPanel>();
        Assert.Equal("SUCCESS", notice.transform.Find("Title").GetComponent<UILabel>().text);
        // Clicking the notice's button is what returns the menu to the Login page.
        UICamera.Notify(notice.transform.Find("Button").gameObject, "OnClick", null);
        LoginScreen.WaitForPage(menu, PageType.Login);
    }
}
