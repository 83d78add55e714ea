// The host's part of the start: the objects the (unwritten) scenes hold, and a person's typing and clicks.
using UnityEngine;

static class Host
{
    public const string LoginScene = "LoginScene";
    static bool clickedLogin;

    public static void CreateSceneObjects(string scene)
    {
        if (scene == LoginScene)
        {
            Object.Instantiate(Resources.Load("Prefabs/Login/MainMenu")).name = "MainMenu";
            Object.Instantiate(Resources.Load("Prefabs/Login/MasterAudio")).name = "MasterAudio";
        }
        else if (Resources.Load("Rooms/" + scene) is GameObject room)
        {
            Object.Instantiate(room).name = "Level";
        }
    }

    // The login page's button is enabled once the game has connected and logged in to the login zone.
    public static bool LoginZoneReady(MainMenu menu)
    {
        return GameCore.IsCreated && GameCore.Instance.Status == GameStatus.LoggedIn
            && menu.transform.Find("Pages/Login/LoginButton").GetComponent<UIButton>().isEnabled;
    }

    public static void TypeAndClickLogin(MainMenu menu, string name, string password)
    {
        menu.transform.Find("Pages/Login/Username").GetComponent<UIInput>().value = name;
        menu.transform.Find("Pages/Login/Password").GetComponent<UIInput>().value = password;
        clickedLogin = true;
        Click(menu.transform.Find("Pages/Login/LoginButton").gameObject);
    }

    public static void Click(GameObject target)
    {
        UICamera.Notify(target, "OnClick", null);
    }

    // A press and release of the mouse over a place in the room, which NGUI hands to its fall-through object.
    public static void PressAt(Vector3 world)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(world);
        UICamera.Notify(UICamera.fallThrough, "OnPress", true);
        EngineStandIn.Run(0.2f);
        UICamera.Notify(UICamera.fallThrough, "OnPress", false);
    }

    // A right click (a long press on touch screens): the press, a frame, the release.
    public static void RightClick(GameObject target)
    {
        UICamera.currentTouch = new UICamera.MouseOrTouch();
        UICamera.currentTouchID = -2;
        UICamera.Notify(target, "OnPress", true);
        EngineStandIn.Tick(1f / 30f);
        UICamera.Notify(target, "OnPress", false);
        UICamera.currentTouch = null;
        UICamera.currentTouchID = -1;
    }

    public static void PressReturn()
    {
        Input.SetKey(KeyCode.Return, true);
        EngineStandIn.Tick(1f / 30f);
        Input.SetKey(KeyCode.Return, false);
    }

    public static string Message(MainMenu menu)
    {
        return menu.transform.Find("Message").GetComponent<UILabel>().text;
    }

    public static bool LoginRefused(MainMenu menu)
    {
        return clickedLogin && menu.transform.Find("Message").GetComponent<UILabel>().color == Color.red
            && !string.IsNullOrEmpty(Message(menu));
    }

    public static bool InRoom()
    {
        return GameCore.IsCreated && GameCore.Instance.CurrentRoomObject != null && GameCore.Instance.CurrentRoomObject.IsReady;
    }
}
