/*
 * Represents one emote option. UpdateEmoteIcon sets the sprite to the atlas entry named after the
 * emote type and resizes it to that sprite's size. A press reports the type to UIEmoteButton and
 * updates the parent's central emote.
 */
using UnityEngine;

public class SelectableEmote : MonoBehaviour
{
    public UIEmoteButton.EmoteType type;

    public UISprite emoteIcon;

    public void UpdateEmoteIcon(UIEmoteButton.EmoteType key)
    {
        if (emoteIcon == null)
        {
            emoteIcon = GetComponent<UISprite>();
        }
        emoteIcon.spriteName = "UI_HUD_Emote_" + key.ToString();
        emoteIcon.height = emoteIcon.GetAtlasSprite().height;
        emoteIcon.width = emoteIcon.GetAtlasSprite().width;
        this.type = key;
    }

    public void OnPress(bool isPressed)
    {
        UIEmoteButton.EmoteSelected(type);

        GetComponentInParent<UIEmoteButton>().UpdateCentralEmote(type);
    }
}
