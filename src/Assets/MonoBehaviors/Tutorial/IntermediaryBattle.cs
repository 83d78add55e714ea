/*
 * Drives the battle part of the tutorial from battle state names and opened panels, using the
 * tutorial manager's teachingBattle counter (0, 1 or 2) as the current lesson. StateChanged,
 * subscribed to BattleRoomLogic.stateChanged, points the tutorial helpers at the enemy, at a
 * weapon or at a fixed position, and turns them off as rounds end. Lessons 0 and 2 advance when
 * the battle is won. Lessons 1 and 2 can also advance in HandlePanelShow once the player opens the
 * expected info panel. Winning a battle, or advancing through a panel, removes StateChanged from
 * stateChanged, so later state changes no longer reach this code.
 */
using System;
using UnityEngine;
using Battle;

public class IntermediaryBattle : MonoBehaviour
{
    public TutorialManager tutorialManager;

    /// <summary>
    /// StateChanged compares against five of these names as plain strings rather than as enum
    /// values.
    /// </summary>
    public enum BattleState
    {
        InRoundState,
        EndingRoundState,
        SpinnerShow,
        SpinnerClose,
        PlayerAttacks,
        LeavingBattleState
    };

    /// <summary>
    /// Offset handed to SetTarget when lesson 1 points at the enemy.
    /// </summary>
    public Vector3 automatonOffset = new Vector3(36.2f, 109.3f, 0);

    // Use this for initialization
    private void Start()
    {
        // Replaces any inspector-assigned manager with the HUD's tutorial. After this, reads
        // through tutorialManager and writes through UIGamePanelManager.Instance.TheHUD.UITutorial
        // hit the same object.
        tutorialManager = UIGamePanelManager.Instance.TheHUD.UITutorial;
    }

    /// <summary>
    /// Read live on every use, so an increment made elsewhere changes which branch later calls
    /// take.
    /// </summary>
    private int currentState
    {
        get { return tutorialManager.teachingBattle; }
    }

    /// <summary>
    /// A recognised state name with a matching lesson does its work; any other name or lesson does
    /// nothing.
    /// </summary>
    public void StateChanged(string s)
    {
            if (s == "InRoundState")
            {
                Debug.Log("InRoundState " + s + " " + currentState);
                // Lesson 0 sets the inventory drag target for weapons to the enemy's object; if no
                // living enemy is found, nothing is set.
                if (currentState == 0)
                {
                    CombatantViewController enemy = FetchEnemy();
                    GameObject g = enemy != null ? enemy.gameObject : null;

                    if (g != null)
                    {
                        tutorialManager.SetInventoryDragTarget(Item.ItemCategory.Weapon, g);
                    }
                    return;
                }
                else if (currentState == 1 )
                {
                    CombatantViewController enemy = FetchEnemy();
                    GameObject g = enemy != null ? enemy.gameObject : null;

                    if (g != null)
                    {
                        // Lesson 1 points at the enemy itself, shifted by automatonOffset.
                        tutorialManager.SetTarget(g, false, 0, offset: automatonOffset);
                    }
                    return;
                
                }
                else if( currentState == 2)
                {
                    // Lesson 2 targets the weapon item category instead of a scene object.
                    tutorialManager.SetTarget(Item.ItemCategory.Weapon, 1);
                    return;
                }
                

            }

            if (s == "EndingRoundState")
            {
                if (currentState == 0)
                {
                    UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.SetHelperStateOff();
                    tutorialManager.switchOnTapHelper(false);
                    return;
                }
            }
        

        if (s == "SpinnerShow")
        {
            // Only lessons 0 and 1 move the pointer to a fixed position while the spinner shows.
            if (currentState == 0 || currentState == 1)
            {
                UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(new Vector3(150, -59));
                Debug.Log("setting target to vector3 zero");
            }
            return;
        }

        if (s == "SpinnerClose")
        {
            tutorialManager.switchOnTapHelper(false);
            UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.SetHelperStateOff();
            UIGamePanelManager.Instance.TheHUD.UITutorial.switchOnTapHelper(false);
            return;
        }

        if (s == "PlayerAttacks")
        {
            tutorialManager.switchOnTapHelper(false);
        }

        if (s == "ShowingWinBattleState")
        {
            UIGamePanelManager.Instance.TheHUD.UITutorial.switchOnTapHelper(false);
            UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.SetHelperStateOff();
            // Unsubscribing here means no further state changes are handled until something
            // subscribes StateChanged again.
            Singleton<BattleRoomLogic>.Instance.stateChanged -= tutorialManager.intermediaryBattle.StateChanged;

            // Lesson 1 is not advanced on a win; it advances only when the enemy info panel opens.
            // Example: teachingBattle 0 becomes 1, and 2 becomes 3.
            if ((currentState == 0) || currentState == 2)
            {
                UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBattle++;

            }

            if (UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBanterInteraction)
            { 
            UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBanterInteraction = false;
            }
            
            if(UIGamePanelManager.Instance.TheHUD.UITutorial.teachingHUDInteraction)
            { 
            UIGamePanelManager.Instance.TheHUD.UITutorial.teachingHUDInteraction = false;
            }
            return;
        }
    }

    /// <summary>
    /// Called when a UI panel shows. Only the panel type expected by the current lesson advances
    /// it; any other panel is ignored.
    /// </summary>
    public void HandlePanelShow(UIGamePanel panel)
    {
        Debug.Log("Panel show");
        if (currentState == 1)
        {
            if (panel is BattleUIEnemyInfo)
            {
                Debug.Log("player opened enemy info, advancing");
                // Adds one to teachingBattle (1 becomes 2) and shuts the helper off. The lesson 2
                // branch runs once StateChanged is subscribed again.
                UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBattle = tutorialManager.teachingBattle + 1;
                UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.SetHelperStateOff();
                UIGamePanelManager.Instance.TheHUD.UITutorial.switchOnTapHelper(false);
                Singleton<BattleRoomLogic>.Instance.stateChanged -= tutorialManager.intermediaryBattle.StateChanged;
                Debug.Log("Unsubscribing");
                return;
            }
        }
        else if (currentState == 2)
        {
            if (panel is UIItemDescriptionPanel)
            {
                Debug.Log("player opened weapon info, advancing");
                UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBattle = tutorialManager.teachingBattle + 1;
                UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.SetHelperStateOff();
                UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.ShowPointer(false);
                Singleton<BattleRoomLogic>.Instance.stateChanged -= tutorialManager.intermediaryBattle.StateChanged;
                return;
            }
        }
    }

    /// <summary>
    /// Returns the last living non-ally in the order GetComponentsInChildren gives, or null if
    /// there is none. Example: [ally A, enemy B, enemy C] is reversed to [C, B, A], which returns C
    /// if C is alive and otherwise B.
    /// </summary>
    private CombatantViewController FetchEnemy()
    {
        CombatantViewController[] combatants = Singleton<BattleRoomLogic>.Instance.GetComponentsInChildren<CombatantViewController>();
        Array.Reverse(combatants);

        foreach (CombatantViewController c in combatants)
        {
            if ((c.IsAlly == false) && (c.IsAlive == true))
            {
                return c;
            }
        }
        return null;
    }

}
