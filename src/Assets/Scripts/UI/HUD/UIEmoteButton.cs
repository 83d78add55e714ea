/*
 * Runs a press-to-open emote menu whose choice is sent as a chat command such as "/Wave". The open
 * state, the selection guard and the Animator are static, so all instances share them. OnPress
 * opens the menu and marks it as just opened. The first mouse release then leaves it open, so
 * press-drag-release selection works, and a later release closes it. EmoteSelected submits at most
 * one command per opening.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Core.Input;

/// <summary>
/// UI emote button.
/// </summary>
public class UIEmoteButton : MonoBehaviour {
    public List<SelectableEmote> selectableEmotes;

    public SelectableEmote centralEmote;

    string currentEmoteKey;

    public enum EmoteType
    {
        Wave,
        Shrug,
        Beckon,
        Dance
    }

    static int nameHash = Animator.StringToHash("EmoteControllerIdle");
    private static Animator _anim;

    /// <summary>
    /// Looks up the GameObject named "EmotesButton" on first use and caches its Animator.
    /// </summary>
    public static Animator anim
    {
        get
        {
            if(_anim == null)
            {
                _anim = GameObject.Find("EmotesButton").GetComponent<Animator>();
            }
            return _anim;
        }
    }

    /// <summary>
    /// Shared by all instances, so one button's state affects the others.
    /// </summary>
    static bool menuShowing = false;
    static bool emoteAlreadySelected = false;

    bool menuJustOpened;

	void OnEnable () 
    {
        // Fills the icons only on the first enable of each instance.
        if(emotesLoaded == false)
            LoadEmotes();
	}

    bool emotesLoaded = false;

    void LoadEmotes()
    {
         var PlayersEmotes = new List<EmoteType>();
        PlayersEmotes.Add(EmoteType.Wave);
        PlayersEmotes.Add(EmoteType.Dance);
        PlayersEmotes.Add(EmoteType.Shrug);
        PlayersEmotes.Add(EmoteType.Beckon);

        LoadPlayersEmotes(PlayersEmotes);
        emotesLoaded = true;
    }

    /// <summary>
    /// A non-central child at list position i takes PlayersEmotes[i-1], so the central emote is
    /// expected to be first among the children found. With the default list, child 1 gets Wave and
    /// child 2 gets Dance, and the central icon also gets PlayersEmotes[0].
    /// </summary>
    public void LoadPlayersEmotes(List<EmoteType> PlayersEmotes)
    {
        selectableEmotes = GetComponentsInChildren<SelectableEmote>().ToList();

        for(int i = 0; i < selectableEmotes.Count; i++)
        {
            if(selectableEmotes[i].gameObject.GetInstanceID() != centralEmote.gameObject.GetInstanceID())
            {
                selectableEmotes[i].UpdateEmoteIcon(PlayersEmotes[i-1]);
            }
        }

        centralEmote.UpdateEmoteIcon(PlayersEmotes[0]);
    }

    public static void ShowEmoteMenu(bool b)
    {
        Debug.Log("Show menu " + b.ToString());
        anim.SetBool("ShowMenu", b);
        menuShowing = b;

        if(b == true)
        {
            AudioService.Instance.UI.PlayUIAudio("Emote");
            // Opening re-arms the guard so that one emote can be chosen in this opening.
            emoteAlreadySelected = false;
        }
    }

    public static void EmoteSelected(EmoteType t)
    {
        Debug.Log("Emote type: " + t.ToString());
        ShowEmoteMenu(false);

        // Stops a second selection in the same opening from sending another command.
        if(emoteAlreadySelected == false)
        {
            emoteAlreadySelected = true;
            UIChatBox.instance.SubmitChatCommand("/" + t.ToString());
        }
    }

    public void UpdateCentralEmote(EmoteType t)
    {
        centralEmote.UpdateEmoteIcon(t);
    }



    public void OnPress(bool isPressed)
    {
        // A press while the menu is already open clears the flag, so the following release closes
        // the menu.
        if(isPressed == true && menuShowing == false)
        {
            ShowEmoteMenu(true);
            menuJustOpened = true;
        }
        else if(isPressed == true && menuShowing == true)
        {
            menuJustOpened = false;
        }
    }

    void Update()
    {
        if(UnityEngine.Input.GetMouseButtonUp(0))
        {
            //if the menu is showing, close it when we stop clicking, only if the menu wasn't just opened (so that drag and release it works normally)
            if(menuShowing == true && menuJustOpened == false)
            {
                ShowEmoteMenu(false);
            }

            // After the first release the flag is cleared, so any later release anywhere closes
            // the menu.
            if(menuJustOpened == true)
            {
                menuJustOpened = false;
            }
        }
    }
}
