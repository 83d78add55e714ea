// Menu panels opened by their PanelType (ShowGamePanel buttons, UIToggler): the panel view holds their
// contents and buttons; nothing else calls into them.

// The "send us feedback" panel of the HUD menu.
public class FeedbackPanel : UIGamePanel
{
}

// The panel that lists the game servers to change to (a ServerPopupList inside its view).
public class ChangeServerPanel : UIGamePanel
{
}

// The panel asking a new account for its activation code (the main menu sends it).
public class AccountActivationPanel : UIGamePanel
{
}
