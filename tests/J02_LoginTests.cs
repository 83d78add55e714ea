using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class J02_LoginTests : EngineTest
{
    [Fact]
    public void J02_LoginPageRefusesAnEmptyNameThenLogsInToTheCharacterPage()
    {
        MainMenu menu = LoginScreen.Open();
        LoginScreen.Type(menu, "Pages/Login/Password", "secret");
        LoginScreen.Click(menu, "Pages/Login/LoginButton");
        // The message is polled for. If it never appears, RunUntil fails the test with "timed out"
        // after 30 simulated seconds.
        GameBoot.RunUntil(() => LoginScreen.Message(menu).text == "Please enter your username.");
        Assert.Equal(Color.red, LoginScreen.Message(menu).color);

        LoginScreen.Type(menu, "Pages/Login/Username", "Ann");
        LoginScreen.Click(menu, "Pages/Login/LoginButton");
        LoginScreen.WaitForPage(menu, PageType.CharacterSelect);
        // "Ann" was typed but "ann" is expected, both in GameCore.Username and on the first
        // character slot label.
        Assert.Equal("ann", GameCore.Instance.Username);
        Assert.Equal("ann", LoginScreen.Text(menu, "Pages/CharacterSelect/Slot1/Name/Label"));
    }

    [Fact]
    public void J02_LoginRefusedByTheServerIsShownAndThePageTakesInputAgain()
    {
        GameServerStandIn.RefuseLogin("bob", "Wrong username or password.");
        MainMenu menu = LoginScreen.Open();
        LoginScreen.Submit(menu, "Bob", "guess");
        GameBoot.RunUntil(() => LoginScreen.Message(menu).text == "Wrong username or password.");

        Assert.Equal(Color.red, LoginScreen.Message(menu).color);
        // After a refusal the button is enabled again and the page stays on Login, so another
        // attempt can be made.
        Assert.True(menu.transform.Find("Pages/Login/LoginButton").GetComponent<UIButton>().isEnabled);
        Assert.Equal((int)PageType.Login, menu.Pages.CurrentPage);
    }

    [Fact]
    public void J02_AnOutOfDateClientRefusedByTheServerShowsTheUpdateNotice()
    {
        GameServerStandIn.RefuseLogin("ann", "ERROR_CLIENT_VERSION");
        MainMenu menu = LoginScreen.Open();
        LoginScreen.Submit(menu, "Ann", "secret");
        GameBoot.RunUntil(() => menu.GetComponentInChildren<GenericNotificationPanel>() != null);

        GenericNotificationPanel notice = menu.GetComponentInChildren<GenericNotificationPanel>();
        Assert.Equal(GameStatus.NeedsUpdate, GameCore.Instance.Status);
        Assert.Equal("UPDATE NEEDED", notice.transform.Find("Title").GetComponent<UILabel>().text);
        // The notice's button is clicked through NGUI messaging. The assertion then looks for the
        // game's web URL among the URLs EngineStandIn.OpenedUrls holds.
        UICamera.Notify(notice.transform.Find("Button").gameObject, "OnClick", null);
        Assert.Contains(GameCore.Instance.gameVersion.aetherlightWebUrl, EngineStandIn.OpenedUrls);
    }
}

// The login scene as the host creates it (MainMenu and its widgets from their view), and a person's typing and clicks.
public static class LoginScreen
{
    public static MainMenu Open()
    {
        // Resources.Load returns a plain Object, so it is cast to GameObject before GetComponent.
        var menu = ((GameObject)Object.Instantiate(Resources.Load("Prefabs/Login/MainMenu"))).GetComponent<MainMenu>();
        // The login page takes input once the game has connected to the login zone.
        GameBoot.RunUntil(() => GameCore.IsCreated && GameCore.Instance.Status == GameStatus.LoggedIn
            && menu.transform.Find("Pages/Login/LoginButton").GetComponent<UIButton>().isEnabled);
        return menu;
    }

    public static MainMenu LogIn(string name)
    {
        MainMenu menu = Open();
        Submit(menu, name, "secret");
        WaitForPage(menu, PageType.CharacterSelect);
        return menu;
    }

    // The name and password typed into the login page, and Login clicked.
    public static void Submit(MainMenu menu, string name, string password)
    {
        Type(menu, "Pages/Login/Username", name);
        Type(menu, "Pages/Login/Password", password);
        Click(menu, "Pages/Login/LoginButton");
    }

    public static void WaitForPage(MainMenu menu, PageType page)
    {
        GameBoot.RunUntil(() => menu.Pages.CurrentPage == (int)page);
        // Runs half a second more once the page index matches. The first test reads the character
        // slot label right after this wait.
        EngineStandIn.Run(0.5f);
    }

    public static void Type(MainMenu menu, string path, string text)
    {
        // Sets the UIInput value directly. No key presses or submit are simulated.
        menu.transform.Find(path).GetComponent<UIInput>().value = text;
    }

    public static void Click(MainMenu menu, string path)
    {
        GameObject target = menu.transform.Find(path).gameObject;
        // A target that is not active in the hierarchy fails the test with its path, instead of
        // receiving an OnClick a person could not give.
        Assert.True(target.activeInHierarchy, path + " is not shown");
        UICamera.Notify(target, "OnClick", null);
    }

    public static UILabel Message(MainMenu menu)
    {
        // Message is a direct child of the menu root, not of a page, so the same label is read
        // whichever page is current.
        return menu.transform.Find("Message").GetComponent<UILabel>();
    }

    public static string Text(MainMenu menu, string path)
    {
        return menu.transform.Find(path).GetComponent<UILabel>().text;
    }
}
