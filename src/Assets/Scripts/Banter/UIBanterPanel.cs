/*
 * Drives one speech-bubble dialog panel around a UIDialog child. BeginDialog records the dialog
 * type and graph, and opens an "FGBanter" user transaction for foreground dialogs. It then hands
 * setup to the UIDialog. When the UIDialog reports its end, EndDialog raises the hiding event and
 * runs Hide, which hides the UIDialog, drops the graph and closes the transaction. Update keeps
 * background dialogs invisible while a modal is up or the HUD is in any mode other than Explorable
 * or Battle.
 */
using System;
using UnityEngine;
using BeldaRel;
using Requests;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using BeldaRel.FunGraph;
using Analytics;
using Rooms;
using BeldaRel.FunGraph.Definitions;
using com.bradatec.quest;

public class UIBanterPanel : UIGamePanel
{
    #region ***** Delegates *****

    public delegate void ViewUpdateHandler( BanterState state );

    #endregion

    #region ***** Events *****

    public enum BanterState { Creation, ShowingDialog, HidingDialog }

    /// <summary>
    /// Starts with an empty delegate so it can be raised without a null check when nothing has
    /// subscribed.
    /// </summary>
    public event ViewUpdateHandler onBanterChange = delegate { };

    #endregion
    #region Members
    public UIDialog.DialogType DialogType { get; private set; }

    /** The graph to execute when an entry is selected. */
    public ExecutionGraph dialogGraph;
    public UIDialog dialogUI;

    bool transactionOpen = false;

    public bool belongsToSelf = false;
    
    AnimatedAlpha animatedAlpha;
    #endregion
    // Use this for initialization

    void Awake()
    {
        dialogUI = GetComponentInChildren<UIDialog>();
        // The UIDialog calls back into EndDialog when it finishes, which is how the panel learns
        // to close.
        dialogUI.OnDialogEnd = new UIDialog.Callback( EndDialog );
        dialogUI.OnGiveItem = null;

        animatedAlpha = GetComponentInChildren<AnimatedAlpha>();

        onBanterChange( BanterState.Creation );
    }


    // Update is called once per frame
    void Update()
    {
        // Only background dialogs are faded this way; foreground ones stay visible under modals.
        if(DialogType == UIDialog.DialogType.Background && animatedAlpha != null)
        {
            if(UIGamePanelManager.Instance.IsModalShowing() || 
               (UIGamePanelManager.Instance.TheHUD.Mode != HUDMode.Explorable && UIGamePanelManager.Instance.TheHUD.Mode != HUDMode.Battle))
            {
                animatedAlpha.alpha = 0;
            }
            else
            {
                animatedAlpha.alpha = 1;
            }
        }
    }




    public void BeginDialog( ExecutionGraph graph, Transform actor, VisualAvatar avatar, UIDialog.DialogType dialogType, DialogOptions options = null, bool isPlayerChat = false )
    {
        Debug.Log("beginning dialog");
        
        onBanterChange( BanterState.ShowingDialog );

        // A foreground dialog starts a transaction on the user transaction stack, which Hide ends
        // in its finally block.
        if ( dialogType == UIDialog.DialogType.Foreground )
        {
            // Override any previous dialogs
            RequestManager.Instance.UserTransactionStack.Start( Singleton<GameCore>.Instance.SmartFox, "FGBanter" );
            transactionOpen = true;
        }

        DialogType = dialogType;

        dialogGraph = graph;

        dialogUI.SetUp( dialogType, graph, actor, avatar, options, isPlayerChatDialog:isPlayerChat );

        if ( options != null && options.originator == DialogOptions.Originator.player )
        {
            belongsToSelf = true;
        }
    }

    public void EndDialog()
    {
        onBanterChange( BanterState.HidingDialog );
        Hide();
    }

    public override void Hide()
    {
        // Repeat calls while already hiding return before the try, so the finally block and its
        // transaction end are not reached again.
        if ( IsHiding )
        {
            return;
        }

        try
        {
            dialogUI.Hide();

            dialogGraph = null;

            base.Hide();
        }
        catch(Exception e)
        {
            Debug.LogException( e );
        }
        finally
        {
            // Kept in finally so the transaction closes even when hiding the dialog or the base
            // panel throws, after the exception has been logged.
            if ( transactionOpen )
            {
                RequestManager.Instance.UserTransactionStack.End("FGBanter");
            }       
        }
    }
}
