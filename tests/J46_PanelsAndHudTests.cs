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

        StatsManager.Instance.AssignClass(3);
        EngineStandIn.Run(2f);
        Assert.False(ui.IsPanelShowing<UILevelUpPanel>());

        UICamera.Notify(options.transform.Find("Close").gameObject, "OnClick", null);
        GameBoot.RunUntil(() => ui.IsPanelShowing<UILevelUpPanel>(), 5f);
        Assert.False(ui.IsPanelShowing<OptionsPanel>());
        Assert.Equal("3",
            ui.GetPanel<UILevelUpPanel>(true).transform.Find("Badge/Level").GetComponent<UILabel>().text);

        hud.Mode = HUDMode.Battle;
        Assert.False(hud.UIMenuButton.isShowing);
        Assert.False(hud.UIMenuButton.gameObject.activeSelf);
        hud.Mode = HUDMode.Explorable;
        Assert.True(hud.UIMenuButton.isShowing);
    }
}
