/*
 * Floats a name tag over a player and shows a smoothed health bar, a mute or level badge, a
 * profession icon and a crew colour. Initialise binds the label to a player and its network user.
 * Player variable updates on that user refresh the target health. Each frame, Update moves the tag
 * for other players to their screen position and hides it when it is off screen. The displayed
 * health then eases toward the target.
 */
using System;
using Sfs2X.Entities;
using UnityEngine;
using System.Collections;
using UI;

public class ExrPlayerLabel : MonoBehaviour {
    /// <summary>
    /// The displayed health fraction, which is eased each frame toward realValue.
    /// </summary>
    [Range(0, 1)] public float NormalizedValue = 1;
    /// <summary>
    /// The target health, read from the user's "Health" variable.
    /// </summary>
    public float realValue = 1;

    public string playerName = "";
    public UILabel Name;
    public GameObject TagGameObject;
    public GameObject LevelGameObject;
    public UILabel LevelText;
    public UISprite rampSprite;
    public UISprite teamSprite;
    public GameObject MuteSprite;
    public GameObject ClassSprite;
    
    public UISprite[] ClassSpriteIcons;
    
    [SerializeField] private float yOffset = 2f;
    
    private BasePlayer player;
    private bool isMe;
    public UIWidget HealthBar;
    public UIScrollBar bar;
    public User user;

    private void OnEnable() {
        Singleton<GameCore>.Instance.OnLocalUserVariableUpdate += OnUserVarUpdate;
    }
    
    private void OnDisable() {
        Singleton<GameCore>.Instance.OnLocalUserVariableUpdate -= OnUserVarUpdate;
    }

    /// <summary>
    /// Ignores updates for every user except the one bound in Initialise.
    /// </summary>
    private void OnUserVarUpdate(User updatedUser, ArrayList changedVars) {
        if (updatedUser == user) {
            ParseRealHealthFromUser();
        }
    }

    private void ParseRealHealthFromUser() {
        try {
            string healthString = user.GetVariable("Health").GetStringValue();
            // A missing variable or unparsable text throws and lands in the catch, which resets
            // the target to full health.
            realValue = float.Parse(healthString);
        } catch (Exception) {
            realValue = 1;
        }
    }

    private Transform trans;

    private Vector2 dimensions;
    private Vector2 uiDimensions;

    private void Awake() {

        trans = transform;
        // The off-screen margin is twice the ramp sprite's size on each axis.
        dimensions = new Vector2(rampSprite.width, rampSprite.height) * 2;
        // These are the half extents of the UI space, 1365.33 by 768.
        uiDimensions = new Vector2(2730.6667f, 1536f) / 2f;
    }

    private void Update() {
        // The local player's own tag is never repositioned or hidden here, and no positioning
        // happens before Initialise sets a player.
        if (player != null && !isMe) {
            UpdatePosition();

            bool visible = IsVisible();

            if (visible != TagGameObject.activeSelf) {
                TagGameObject.SetActive(visible);
            }
        }

        // With the factor deltaTime*5, at 60 fps each frame closes about 8% of the remaining gap
        // to realValue.
        NormalizedValue = Mathf.Lerp(NormalizedValue, realValue, Time.deltaTime * 5);

        bar.barSize = NormalizedValue;
    }

    /// <summary>
    /// Worked example: with a ramp width of 100, xd is 200, so the tag counts as visible for local
    /// x between -1565.33 and 1565.33.
    /// </summary>
    private bool IsVisible() {
        float x = trans.localPosition.x;
        float xd = dimensions.x;
        if (x < -uiDimensions.x - xd || x > uiDimensions.x + xd) {
            return false;
        }

        float y = trans.localPosition.y;
        float yd = dimensions.y;
        if (y < -uiDimensions.y - yd || y > uiDimensions.y + yd) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// This must run before Update can position the tag, and it seeds the health from the user's
    /// current variables.
    /// </summary>
    public void Initialise(BasePlayer player, User u) {
        user = u;
        playerName = u.Name;
        this.player = player;
        isMe = u.IsItMe;
        Name.text = UIPlayerInfoPanel.GetDisplayableCharacterName(u);
        if (u.IsItMe) {
            // Shares the local player's display name with the chat box.
            UIChatBox.myPlayerName = Name.text;
        }
        
        ParseRealHealthFromUser();
    }

    private void UpdatePosition() {
        trans.position = GameObjectUtil.WorldToNGUIScreen(player.transform.position + Vector3.up * yOffset);
    }

    /// <summary>
    /// Checks whether the local player's "mute" variable text contains this player's name. If it
    /// does, shows the mute icon in place of the level and returns true; otherwise restores the
    /// level badge only when level text is present.
    /// </summary>
    public bool CheckMuteStatus()
    {
        var lp = ExplorableRoomLogic.instance.localPlayer;
        
        if (lp.user.ContainsVariable("mute") && lp.user.GetVariable("mute").GetStringValue().Contains(playerName))
        {
            MuteSprite.SetActive(true);
            LevelGameObject.SetActive(false);
            return true;
        }
        

        if (LevelText.text.Length > 0)
        {
            LevelGameObject.SetActive(true);
        }
        else
        {
            LevelGameObject.SetActive(false);
        }

        
        MuteSprite.SetActive(false);
        return false;
    }

    public void ChangeProfession(StatsManager.Profession prof)
    {
        Debug.Log("Changing profession to: " + prof);
        // These two professions hide the class icon entirely.
        if (prof == StatsManager.Profession.None || prof == StatsManager.Profession.Nomad)
        {
            ClassSprite.SetActive(false);
            return;
        }

        // The icon index is the enum's integer value minus 2, so a profession whose value is 2
        // lights ClassSpriteIcons[0].
        var i = (int) prof - 2;

        foreach (var spr in ClassSpriteIcons)
        {
            spr.enabled = false;
        }

        ClassSpriteIcons[i].enabled = true;
        ClassSprite.SetActive(true);
    }

    public void ChangeLevel(int level)
    {
        // A muted player keeps the mute icon, and the level text is not updated while muted.
        if (CheckMuteStatus()) return;

        if (level > 0)
        {
            LevelGameObject.SetActive(true);
            LevelText.text = level.ToString();
        }
        else
        {
            LevelGameObject.SetActive(false);
        }
    }

    public void ChangeCrew(string crew)
    {
        // Unlisted crew names keep the previous colour, but the sprite name is still set to the
        // crew string.
        if (crew == "None")
            teamSprite.color = Color.clear;
        if (crew == "Riggers")
            teamSprite.color = Color.green;

        if (crew == "Engineers")
            teamSprite.color = Color.yellow;

        if (crew == "Navigators")
            teamSprite.color = Color.blue;

        if (crew == "Gunners")
            teamSprite.color = Color.red;

        teamSprite.spriteName = crew;
    }


    public void OnClick()
    {
        Type playerType = player.GetType();
        
        // Only a secondary action reacts; a plain click does nothing.
        if (InputManager.Instance.HasSecondaryActionOccurred())
        {
            // Compares exact runtime types, so subclasses of these player types match neither
            // branch.
            if (playerType == typeof(NetworkedPlayer))
            {
                (player as NetworkedPlayer).CreatePlayerInfoPanel();
            }
            else if (playerType == typeof(LocalPlayer))
            {
                Debug.Log("Local Player, ignoring click");
            }
        }
    }
}
