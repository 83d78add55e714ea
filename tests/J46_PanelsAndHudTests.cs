/*
 * Checks the HUD's panel order and modes in the default room. A class assigned while Options is
 * open leaves the level-up panel waiting until Options closes. Switching the HUD to battle mode
 * hides and deactivates the menu button, which returns in explorable mode. The second test presses
 * Quit in Options, reads the confirmation dialog with its fade behind, and declines, which leaves
 * the game in its ready state.
 */
using UnityEngine;
using Xunit;

public class J46_PanelsAndHudTests : EngineTest
{
    [Fact]
    public void J46_Options_open_over_the_HUD_a_level_up_waits_its_turn_and_battle_mode_trims_the_HUD()
    {
        RoomHost.EnterDefaultRoom();
        UIGamePanelManager ui = UIGamePanelManager.Instance;
        UIHUDPanel hud = ui.TheHUD;
        Assert.Equal(HUDMode.Explorable, hud.Mode);
        Assert.True(hud.UIMenuButton.isShowing && hud.UIChatBox.isShowing);

        UICamera.Notify(hud.SettingsButton, "OnClick", null);
        var options = ui.GetPanel<OptionsPanel>(true);
        Assert.NotNull(options);

        // Assigning class 3 is expected to level the player up; two seconds pass to show that the
        // level-up panel stays queued behind Options.
        StatsManager.Instance.AssignClass(3);
        EngineStandIn.Run(2f);
        Assert.False(ui.IsPanelShowing<UILevelUpPanel>());

        UICamera.Notify(hud.SettingsButton, "OnClick", null);   // the settings button again closes Options
        // The level-up panel has to appear within five seconds once Options is gone.
        GameBoot.RunUntil(() => ui.IsPanelShowing<UILevelUpPanel>(), 5f);
        Assert.False(ui.IsPanelShowing<OptionsPanel>());
        Assert.Equal("3",
            ui.GetPanel<UILevelUpPanel>(true).transform.Find("Badge/Level").GetComponent<UILabel>().text);

        hud.Mode = HUDMode.Battle;
        Assert.False(hud.UIMenuButton.isShowing);
        // In battle mode the button is also deactivated, not only marked as hidden.
        Assert.False(hud.UIMenuButton.gameObject.activeSelf);
        hud.Mode = HUDMode.Explorable;
        Assert.True(hud.UIMenuButton.isShowing);
    }

    [Fact]
    public void J46_Quit_asks_for_confirmation_and_declining_keeps_the_game()
    {
        RoomHost.EnterDefaultRoom();
        UIGamePanelManager ui = UIGamePanelManager.Instance;
        var options = ui.Show<OptionsPanel>(true);

        UICamera.Notify(options.transform.Find("Quit").gameObject, "OnClick", null);
        var confirm = ui.GetPanel<GenericConfirmationPanel>();
        Assert.Equal("Are you sure you want to quit the game?", confirm.transform.Find("Description").GetComponent<UILabel>().text);
        Assert.Equal("Cancel", confirm.transform.Find("Decline/Label").GetComponent<UILabel>().text);
        // The fade on Options is shown beneath the dialog while the dialog is open.
        Assert.True(options.transform.Find("ConfirmFade").gameObject.activeSelf);

        UICamera.Notify(confirm.transform.Find("Decline").gameObject, "OnClick", null);
        EngineStandIn.Tick(GameBoot.Frame);
        Assert.False(ui.IsPanelShowing<GenericConfirmationPanel>());
        Assert.False(options.transform.Find("ConfirmFade").gameObject.activeSelf);
        // Declining closes both the dialog and the fade, and the game stays Ready.
        Assert.Equal(GameStatus.Ready, GameCore.Instance.Status);
    }
}
