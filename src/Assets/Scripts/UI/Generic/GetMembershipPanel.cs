/*
 * Keeps the local player hidden until the user gains membership. On Start it turns off the local
 * player's object and listens for SmartFox user-variable updates. When an update for the local
 * user changes "membership" to true, it removes the listener, turns the player back on and hides
 * itself. GoToStore opens the store as a non-modal panel.
 */
using UnityEngine;
using System.Collections;

public class GetMembershipPanel : UIGamePanel {
    public UILabel description;

    // Use this for initialization
    void Start() {
        ExplorableRoomLogic.instance.localPlayer.gameObject.SetActive(false);
        Singleton<GameCore>.Instance.SmartFox.AddEventListener(Sfs2X.Core.SFSEvent.USER_VARIABLES_UPDATE, OnUserVariableUpdate);
    }

    public void GoToStore() {
        UIGamePanelManager.Instance.Show<StorePanel>(false);
    }

    public override void Show() {
        base.Show();
    }

    public override void Hide() {
        base.Hide();
    }

    void OnUserVariableUpdate(Sfs2X.Core.BaseEvent evt) {
        var changedVars = (System.Collections.ArrayList)evt.Params["changedVars"];
        var user = (Sfs2X.Entities.SFSUser)evt.Params["user"];
        // Updates for other users or other variables, or a membership value of false, keep the
        // listener in place.
        if (user == Singleton<GameCore>.Instance.LocalUser && changedVars.Contains("membership")) {
            bool hasMembership = user.GetVariable("membership").GetBoolValue();
            if (hasMembership) {
                Singleton<GameCore>.Instance.SmartFox.RemoveEventListener(Sfs2X.Core.SFSEvent.USER_VARIABLES_UPDATE, OnUserVariableUpdate);
                ExplorableRoomLogic.instance.localPlayer.gameObject.SetActive(true);
                Hide();
            }
        }
    }
}
