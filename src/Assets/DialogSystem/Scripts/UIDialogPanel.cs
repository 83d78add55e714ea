/*
 * Presents a UIDialog as a game panel for cutscene conversations. BeginDialog finds the child
 * dialog, points its end callback back at Hide, hides the HUD and inventory bar, starts the dialog
 * with tap-to-dismiss and blends the camera to the cutscene settings. Hide undoes this once: it
 * blends the camera back with the settings' timing, shows the HUD unless ShowHUDAfter is false,
 * then hides the dialog before the base panel. Finished lets callers poll for the end.
 */
using BeldaRel;
using InteractionSystem.Actions;
using UnityEngine;

public class UIDialogPanel : UIGamePanel
{
    public bool Finished { get; private set; }

    public ExecutionGraph dialogGraph;
    UIDialog dialog;
    CutsceneCameraSettings camSettings;

    public void BeginDialog(CutsceneCameraSettings camSettings, ExecutionGraph graph, float autoCompleteTime = 0.0f)
    {
        Finished = false;

        if (!dialog)
        {
            dialog = GetComponentInChildren<UIDialog>();
        }

        dialog.OnDialogEnd = EndDialog;

        UIGamePanelManager.Instance.HideHUD();


        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(true);

        dialogGraph = graph;

        DialogOptions options = new DialogOptions();
        options.autoCompleteTime = autoCompleteTime;
        // A positive autoCompleteTime makes a Background dialog that advances by itself. Zero
        // makes a Foreground dialog that waits for taps.
        dialog.SetUp(autoCompleteTime > 0 ? UIDialog.DialogType.Background : UIDialog.DialogType.Foreground, graph, null, null, options, true);
        this.camSettings = camSettings;
        ExplorableRoomLogic.instance.playerCamera.BlendToTarget(camSettings);
    }

    public override void Hide()
    {
        // Guards against a second pass, for example when the dialog ends while the panel is
        // already hiding.
        if (this.IsHiding)
            return;

        Finished = true;

        dialogGraph = null;
        if (this.camSettings != null)
        {
            ExplorableRoomLogic.instance.playerCamera.BlendToTarget(null, this.camSettings.TimeToSwitch, this.camSettings.EasingFunc);
        }
        else
        {
            ExplorableRoomLogic.instance.playerCamera.BlendToTarget((Transform)null);
        }

        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(false);

        // Shows the HUD when no camera settings were given or when they ask for ShowHUDAfter.
        if (this.camSettings == null || (this.camSettings != null && this.camSettings.ShowHUDAfter ))
        {
            UIGamePanelManager.Instance.ShowHUD();
            UIGamePanelManager.Instance.TheHUD.ShowElement(HUDElement.InventoryBar);
        }
        else
        {
            UIGamePanelManager.Instance.HideHUD();
        }

        camSettings = null;





        
        if (dialog != null)
        {
            dialog.Hide();
        }
        base.Hide();
    }

    public void EndDialog()
    {
        Hide();
    }
}
