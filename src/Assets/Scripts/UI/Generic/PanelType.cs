/*
 * Maps each value of the global PanelType enum to the component type that implements that panel,
 * through a single extension method. A value with no case makes the method throw rather than
 * return null.
 */
using UnityEngine;
using System;

#region Enums
public static class PanelTypeExtensions
{
    /// <summary>
    /// Gets the result from one switch and returns a Type, not an instance. For example,
    /// PanelType.Map yields typeof(UIMapPanel). The enum value names do not always match the class
    /// names: CustomizationPanel maps to WardrobeManagerPanel, and ChatInputPanel maps to
    /// UIChatPanel.
    /// </summary>
    public static Type ToType(this PanelType panelType)
    {
        switch(panelType)
        {
		case PanelType.Crafting:
                return typeof(UICraftingPanel);
		case PanelType.ItemGet:
			return typeof(UIItemGetPanel);
		case PanelType.ItemGetSmall:
			return typeof(UIItemGetSmallPanel);
		case PanelType.ItemDescription:
			return typeof (UIItemDescriptionPanel);
		case PanelType.LevelUp:
			    return typeof(UILevelUpPanel);
        case PanelType.Map:
                return typeof(UIMapPanel);
        case PanelType.CustomizationPanel:
            return typeof(WardrobeManagerPanel);
	    case PanelType.BattleUI:
		    return typeof(Battle.UIBattlePanel);
		case PanelType.BattleWin:
			return typeof(UIBattleWinPanel);
		case PanelType.BattleLose:
			return typeof(UIBattleLosePanel);
		case PanelType.BattleWeaponInfo:
			return typeof(BattleUIWeaponInfo);
		case PanelType.BattlePlayerInfo:
			return typeof(BattleUIPlayerInfo);
		case PanelType.SideQuest:
			return typeof(UISideQuestPanel);
		case PanelType.SideQuestComplete:
			return typeof(UISideQuestCompletePanel);
		case PanelType.RecipeBoard:
			return typeof(UIRecipeBoardPanel);
		case PanelType.MissionBoard:
			return typeof(UIMissionBoardPanel);
        case PanelType.GenericNotification:
            return typeof(GenericNotificationPanel);
        case PanelType.GenericConfirmation:
            return typeof(GenericConfirmationPanel);
		case PanelType.Feedback:
			return typeof(FeedbackPanel);
		case PanelType.Options:
			return typeof(OptionsPanel);
		case PanelType.ChangeServerPanel:
			return typeof(ChangeServerPanel);
		case PanelType.AccountActivation:
			return typeof(AccountActivationPanel);
        case PanelType.GetMembership:
			return typeof(GetMembershipPanel);
		case PanelType.Store:
            return typeof(StorePanel);
		case PanelType.Payment:
            return typeof(PaymentPanel);
		case PanelType.PaymentFeedback:
            return typeof(PaymentFeedbackPanel);
		case PanelType.PlayerInfoPanel:
			return typeof(UIPlayerInfoPanel);
		case PanelType.Dialog:
			return typeof(UIDialogPanel);
		case PanelType.Banter:
			return typeof(UIBanterPanel);
		case PanelType.ChatInputPanel:
			return typeof(UIChatPanel);
		case PanelType.NpcIntroSplash:
			return typeof(UINpcSplashPanel);
		case PanelType.EpisodePaywall:
						return typeof (UIEpisodePaywallPanel);
		case PanelType.EpisodeTeaser:
						return typeof (UIEpisodeTeaserPanel);
		case PanelType.EpisodeTransition:
						return typeof (UIEpisodeTransitionPanel);
		
		// Resistance Academy Panels
		case PanelType.RAComparisonEnginePanel:
			// These cases resolve into the ResistanceAcademy namespace, except
			// RAFictionEnginePanel, which maps to a FictionEnginePanel reached without that
			// prefix.
			return typeof (ResistanceAcademy.ComparisonEnginePanelController);
		case PanelType.RAActionLearningPanel:
			return typeof (ResistanceAcademy.ActionLearningPanel);
		case PanelType.RALearningMachinePanel:
			return typeof (ResistanceAcademy.LearningMachineController);
		case PanelType.RAFictionEnginePanel:
			return typeof (FictionEnginePanel);
		case PanelType.RAActivityCompletePanel:
			return typeof (ResistanceAcademy.ActivityCompletePanel);
		case PanelType.RAThemeMachinePanel:
			return typeof (ResistanceAcademy.ThemeMachineController);
		case PanelType.RAPostmansJournalPanel:
			return typeof (ResistanceAcademy.PostmansJournalController);
		case PanelType.RABibleReader:
			return typeof (ResistanceAcademy.BibleWindowController );
		case PanelType.RACallToActionPanel:
            return typeof(ResistanceAcademy.CallToActionPanel);
        case PanelType.OverworldSpinner:
            return typeof(Battle.UIOverworldSpinnerPanel);
        // Any enum value without a case throws NotSupportedException. A new PanelType member
        // therefore needs a matching case here, or a call with it fails at runtime.
        default:
            throw new NotSupportedException();
        }
    }
}
#endregion
