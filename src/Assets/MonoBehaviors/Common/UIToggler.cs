using System;
using UnityEngine;

public class UIToggler : MonoBehaviour {
#if UNITY_EDITOR || UNITY_STANDALONE || UNITY_WEBGL
#pragma warning disable 0649
    [SerializeField] private KeyCode hudToggleKey = KeyCode.H;
    [SerializeField] private KeyCode aethermeterToggleKey = KeyCode.A;
    [SerializeField] private KeyCode aethermeterFillKey = KeyCode.F;
    [SerializeField] private int amountAetherToFill = 100;
    [SerializeField] private KeyCode rpBarToggleKey = KeyCode.B;
    [SerializeField] private KeyCode pauseEditorKey = KeyCode.P;

    [Serializable]
    private class UIPanelToggle {
        public PanelType Type;
        public KeyCode Key;

        [NonSerialized]
        public UIGamePanel Panel;
    }

    [SerializeField] private UIGamePanelManager manager;
    [SerializeField] private UIPanelToggle[] panelsToToggle;

#pragma warning restore 0649

    void Update() {
        if (manager == null) return;

        if (Input.GetKeyDown(hudToggleKey)){
            if (manager.TheHUD != null && manager.TheHUD.IsShowing) {
                manager.HideHUD();
            }
            else {
                manager.ShowHUD();
            }
        }

        if (Input.GetKeyDown(aethermeterToggleKey)) {
            if (!manager.TheHUD.UIAetherMeter.isShowing) {
                if (!manager.TheHUD.IsShowing) {
                    manager.ShowHUD();
                }

                manager.TheHUD.DebugShowElement(HUDElement.Aether);
            }
            else {
                manager.TheHUD.HideElement(HUDElement.Aether);
            }
        }

        if (Input.GetKeyDown(aethermeterFillKey)) {
            manager.TheHUD.UIAetherMeter.DebugSetAether(amountAetherToFill);
        }

        if (Input.GetKeyDown(rpBarToggleKey)){
            if (!manager.TheHUD.UIRPBar.isShowing){
                manager.TheHUD.DebugShowElement(HUDElement.RP);
            }
            else {
                manager.TheHUD.HideElement(HUDElement.RP);
            }
        }


        foreach(UIPanelToggle toggle in panelsToToggle) {
            if (Input.GetKeyDown(toggle.Key)) {
                manager.Toggle(toggle.Type.ToType(), false);
            }
        }
    }
#endif // UNITY_EDITOR || UNITY_STANDALONE || UNITY_WEBGL
}
