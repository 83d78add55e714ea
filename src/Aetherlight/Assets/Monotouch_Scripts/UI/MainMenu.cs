/*
 * Runs the front-end account flow: login, signup (customize avatar, then age check, then signup
 * form), activation, password reset, and a character-select page holding up to four characters per
 * account. Start subscribes to GameCore status and message events, and OnGameStatusUpdate turns
 * those into reconnect handling, the post-login device and content checks, and locking of the UI
 * through EnterNetworkSensitiveMode. Most server actions first make sure the client is logged into
 * the "Login" zone with LoginToLoginZoneAndDoCoroutine. They then send a SmartFox extension
 * request and register an EXTENSION_RESPONSE listener that removes itself once its own cmd
 * arrives. Character data sits in five static parallel lists. PopulateCharacterSlots turns those
 * lists into characterDict, keyed by slot, and characterUiToSlot, which maps visible UI slots onto
 * those keys. Page changes go through GoToPage, which records pageType for GoBack.
 */
using System.Text;
using Bundles;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text.RegularExpressions;

using Tracking;

public partial class MainMenu : MonoBehaviour
{
    // Status Messages
    private const string stringSigningUp = "Signing up...";
    private const string stringActivating = "Activating...";
    private const string stringLogInSuccessful = "Log in successful!";
    private const string stringSignupSuccessful = "Sign up successful!";
    private const string stringActivationSuccessful = "Activation successful!";
    private const string stringLogInFailed = "Log in failed.";
    private const string stringSignupFailed = "Sign up failed.";
    private const string stringActivationFailed = "Activation failed";
    private const string stringSentPasswordSuccessful = "A new password has been sent to your email!";

	// Network
	private const string CMD_SUBMIT = "$SignUp.Submit";
    /// <summary>
    /// Activate sends this command name, and OnActivate matches replies against the same constant,
    /// so both must change together.
    /// </summary>
    private const string CMD_ACTIVATE = "$SignUp.Activate";
    private const string CMD_RECOVER = "$SignUp.Recover";
    private const string CMD_RESENDEMAIL = "$SignUp.ResendEmail";

    // UI Element References
    [SerializeField]
    private UILabel messageLabel;               // Used to display error/status messages

    /// <summary>
    /// GoToPage casts PageType to int and passes it here; a false return means the page does not
    /// exist and the navigation is dropped.
    /// </summary>
    public PageHandler Pages;
    public CustomizeAvatarLook customiseUI;

    [SerializeField]
    private GameObject fullscreenBlocker;

    [SerializeField]
    private GenericNotificationPanel loginNotificationPrefab;

    [SerializeField]
    private OptionsPanel loginOptionsPrefab;

    [SerializeField]
    private GameObject signupColumn;

    [SerializeField]
    private CodeRedeemPanel codeRedeemPanelPrefab;

    /// <summary>
    /// TryParseAge reads these three inputs through their label text, not through a separate value
    /// property.
    /// </summary>
    [SerializeField]
    private UIInput ageInputY;
    [SerializeField]
    private UIInput ageInputM;
    [SerializeField]
    private UIInput ageInputD;
    [SerializeField]
    private UILabel emailLabel;


    public GameObject Avatar;

    /// <summary>
    /// Ages at or below this value switch emailLabel to the parent prompt, so with the default an
    /// age of 13 gets the parent text and 14 gets the player's own.
    /// </summary>
    [SerializeField]
    private int maxAgeToUseParentsEmailAddress = 13;
    [SerializeField]
    private string textToUseParentsEmailAddress = "[b]ENTER YOUR PARENT'S EMAIL[/b]";
    [SerializeField]
    private string textToUseEmailAddress = "[b]ENTER YOUR EMAIL[/b]";

    [SerializeField]
    private UIValueTweener avatarTween;

    [SerializeField]
    private bool earlyAccess = false;

    [SerializeField]
    private GameObject loadingAvatarUIParent;

    /// <summary>
    /// These buttons are disabled while EnterNetworkSensitiveMode(true) is in effect and enabled
    /// again when it is left.
    /// </summary>
    [SerializeField]
    private UIButton[] buttonsRequiringNetwork;

    [SerializeField]
    private UIPopupList serverPopup;

    [SerializeField]
    private ToastUIController toast;

    [SerializeField]
    private ProgressToastUIController progressToast;

    [SerializeField]
    public AvatarCameraController avCamController;

    // Signup Info
    public static string lastName;
    public static string firstName;
    public SignupButton signupButton;

    public TweenAlpha blackFade3d;
    public GameObject movieSequenceObject;
    public GameObject mainMenuCamera;

    [SerializeField]
    private LoginButton loginButton;

    [SerializeField]
    private Color errorMessageColor = Color.red;

    /// <summary>
    /// Set when a login fails with error code 43; while it is true, finishing customization sends
    /// AVATAR_CRTN instead of moving on to the age check.
    /// </summary>
    public bool createAvatarAndLoginAfterCustomizeOverride;
    /// <summary>
    /// True while an extra character is being customized from character select; it selects
    /// CHARACTER_CRTN in CreateAvatar and makes GoBack return to character select.
    /// </summary>
    public bool creatingNewCharacter;

    [SerializeField]
    private UILabel versionLabel;

    // Character select data
    public static List<string> characters;
    public static List<string> avatars;
    public static List<string> character_names;
    public static List<int> character_professions; // Professions can be converted to StatsManager.Professions
    public static List<int> character_levels;

    // Character slots for the UI
    [SerializeField] public List<GameObject> characterSlots;
    /// <summary>
    /// The key is the character's slot number: 0 for the main character, otherwise the final digit
    /// of a username that contains an underscore.
    /// </summary>
    private Dictionary<int, CharacterInfo> characterDict = new Dictionary<int, CharacterInfo>(); // Holds the data for the characters on the account
    /// <summary>
    /// Maps a visible UI slot index to a characterDict key. With keys {0,2,3}, UI 1 maps to 2 and
    /// UI 2 maps to 3, so gaps left by deletions never show as empty rows.
    /// </summary>
    private Dictionary<int, int> characterUiToSlot = new Dictionary<int, int>(); // So people can delete characters without screwing up other characters

    // For character deletion
    [SerializeField] public GameObject confirmDeletionDialog;
    [SerializeField] public UIInput characterDeleteInput;

    // For the level/profession display
    [SerializeField] public UILabel characterLevelLabel;

    /// <summary>
    /// One CharacterInfo is built per index of the static parallel lists.
    /// </summary>
    private class CharacterInfo
    {
        public string username;
        public string avatar;
        public string name;
        public StatsManager.Profession profession;
        public int level;
    };

    /// <summary>
    /// The backing field for inCharacterSelectScreen; its setter logs each assignment.
    /// </summary>
    private static bool _inCharacterSelectScreen; // indicates character select screen

    public static bool inCharacterSelectScreen
    {
        set
        {
            Debug.Log("setting to " + value.ToString());
            _inCharacterSelectScreen = value;
        }
        get
        {
            return _inCharacterSelectScreen;
        }
    }

    private string username;
    private string password;
    private string email;
    private string betakey;

    private bool isShowingErrorMessage = false;
    private Color defaultMessageColor;

    private static bool HasCheckedDeviceCompatibility = false;

    public static string gender = "M";

    private bool isAvatarShowing = false;
    private bool waitForAvatar = false;//For avoiding a co-routine may be left running: if PageType.CustomiseAvatar is left before the avatar is loaded.

    /// <summary>
    /// The last page GoToPage actually opened; GoBack decides where to go by switching on it.
    /// </summary>
    private PageType pageType = new PageType();

    private bool isShowingMovieSequence = false;

    /// <summary>
    /// Set only by EnterNetworkSensitiveMode; while false, OnGameStatusUpdate ignores the
    /// Connecting, Disconnected and FailedToConnect statuses.
    /// </summary>
    private bool doICareAboutDisconnection = true;

    /// <summary>
    /// While true, a disconnection does not start HandleDisconnectionCoroutine, so a drop during a
    /// content download shows no retry toast.
    /// </summary>
    private bool isDownloadingContent = false;

    /// <summary>
    /// True while LoginToLoginZoneAndDoCoroutine is waiting, so reaching LoggedIn in the "Login"
    /// zone does not rerun the device and content checks.
    /// </summary>
    private bool isSilentlyReconnecting = false;

    /// <summary>
    /// Counts disconnects and failed connects since the last LoggedIn status; once it exceeds 1,
    /// the disconnection toast also offers a support button.
    /// </summary>
    private int numConnectionAttemptsSinceLastReconnect = 0;

    private bool hasCheckedContent = false;

    /// <summary>
    /// Holds a characterDict key (a slot number), not a UI index.
    /// </summary>
    private int chosenCharacter = 0;

    /// <summary>
    /// Blocks repeated Play clicks from starting a second PlayTheGame coroutine.
    /// </summary>
    private bool startedPlayingGame = false;

    /// <summary>
    /// Recorded when the deletion request is sent, so OnCharacterDeletion knows whether another
    /// character must take the main slot.
    /// </summary>
    private bool deletingMainCharacter = false;

    /// <summary>
    /// Blocks a second CHARACTER_DLTN request until the reply to the first one arrives.
    /// </summary>
    private bool alreadyDeletingCharacter = false;

    public VisualAvatar charSelectAvatar;

    /// <summary>
    /// Filled by TryParseAge when the age is confirmed and sent later by Signup.
    /// </summary>
    private int age;
    private int year;
    private int month;
    private int day;

    public GameObject customizeConfirmButton;
    
    /// <summary>
    /// Reads the client from GameCore on every access rather than caching it.
    /// </summary>
    private SmartFox SmartFox
    {
        get { return GameCore.Instance.SmartFox; }
    }

    private string MessageText
    {
        get { return messageLabel.text; }
        set { messageLabel.text = value; }
    }

    /// <summary>
    /// Captures the label's starting colour so that non-error messages can restore it after an
    /// error has tinted it.
    /// </summary>
    void Awake()
    {
        defaultMessageColor = messageLabel.color;

        doICareAboutDisconnection = true;
    }

    /// <summary>
    /// The login page is shown and the UI locked first. Each handler is then called once with the
    /// current status or message, so the menu reacts to a state GameCore reached before the menu
    /// existed.
    /// </summary>
    void Start()
    {
        GoToPage(PageType.Login);
        EnterNetworkSensitiveMode(true);

        GameCore.Instance.OnGameStatusUpdate += OnGameStatusUpdate;
        OnGameStatusUpdate(GameCore.Instance.Status);

        GameCore.Instance.OnMessageUpdate += OnMessageUpdate;
        OnMessageUpdate(GameCore.Instance.LastMessage);

        GameCore.Instance.OnLoginResponseEvent.Subscribe(OnLoginResponse);

        GameCore.Instance.OnFirstLoginResponseEvent.Subscribe(OnFirstLoginResponse);

        GameCore.Instance.AdminMessageEvent.Subscribe(OnAdminMessage);

        AvatarListenerAdjustment.Create();

        // The email prompt starts with the parent text; TryParseAge swaps it once an age is known.
        if(emailLabel)
        {
             emailLabel.text = textToUseParentsEmailAddress;
        }
        
        if(versionLabel)
        {
            versionLabel.text = "Version: " + GameCore.Instance.gameVersion.ApplicationVersion;
        }


    }

    /// <summary>
    /// The IsCreated guard keeps teardown from touching a GameCore that no longer exists. The
    /// static signup fields are reset so that a later menu instance starts empty.
    /// </summary>
    void OnDestroy()
    {
        if (GameCore.IsCreated)
        {
            GameCore.Instance.OnFirstLoginResponseEvent.Unsubscribe(OnFirstLoginResponse);
            GameCore.Instance.OnLoginResponseEvent.Unsubscribe(OnLoginResponse);
            GameCore.Instance.AdminMessageEvent.Unsubscribe(OnAdminMessage);

            GameCore.Instance.OnGameStatusUpdate -= OnGameStatusUpdate;
            GameCore.Instance.OnMessageUpdate -= OnMessageUpdate;
        }

        firstName = null;
        lastName = null;
        gender = Gender.MALE.name;
    }

    /// <summary>
    /// Only ACCOUNT_RESET is handled. The screen is blocked and the notice's confirm action logs
    /// straight back into the "Aetherlight" zone with the stored username and password.
    /// </summary>
    private void OnAdminMessage(string type)
    {
        if(type == "ACCOUNT_RESET")
        {
			if(fullscreenBlocker)
			{
				fullscreenBlocker.SetActive(true);
			}
			if(!loginNotificationPrefab)
			{
				return;
			}
            OnMessageUpdate();
			GenericNotificationPanel panel = ShowPanel(loginNotificationPrefab, 0.5f);
			panel.Populate(AetherlightMessage.ResetAccountNotice, ()=>
			{
				StartLoginToAetherlightZone(username, password);
			});
        }
    }

    /// <summary>
    /// Turns each GameCore status into menu behaviour; statuses not listed in the switch are
    /// ignored here.
    /// </summary>
    private void OnGameStatusUpdate(GameStatus status)
    {
        switch (status)
        {
            case GameStatus.StartingUp:
                GameCore.Instance.InitialiseAndConnect();
                break;

            case GameStatus.Connecting:
                // The connecting text and the UI lock apply only while the menu is listening for
                // network changes.
                if (doICareAboutDisconnection)
                {
                    OnMessageUpdate("Connecting to server...");
                    EnterNetworkSensitiveMode(true);
                }
                break;

            case GameStatus.Disconnected:
            case GameStatus.FailedToConnect:
                if (doICareAboutDisconnection && !isDownloadingContent)
                {
                    // Counted before the handler runs, so the first failure has a count of 1 and
                    // shows only Retry.
                    numConnectionAttemptsSinceLastReconnect++;
                    StartCoroutine(HandleDisconnectionCoroutine());
                }
                break;

            case GameStatus.LoggedIn:
                numConnectionAttemptsSinceLastReconnect = 0;
                // A normal login to the "Login" zone runs the device and content checks; logging
                // into "Aetherlight" keeps the buttons locked.
                if (SmartFox.CurrentZone == "Login" && !isSilentlyReconnecting)
                {
                    StartCoroutine(OnLoginZoneLoginCoroutine());
                }
                else if (SmartFox.CurrentZone == "Aetherlight")
                {
                    EnterNetworkSensitiveMode(true);
                }
                break;

            // Locks the UI, clears the status text and shows the client-update panel at half
            // scale.
            case GameStatus.NeedsUpdate:
                EnterNetworkSensitiveMode(true);
                OnMessageUpdate();
                GameCore.PopulateClientUpdatePanel(ShowPanel(loginNotificationPrefab, 0.5f));
                break;

            case GameStatus.ActivationRequired:
                GoToPage(PageType.Activate);
                break;
        }
    }

    /// <summary>
    /// Error messages stick: while one is shown, a non-error call with text is ignored, and only
    /// another error or a null or empty message replaces it. For example, after an error,
    /// "Connecting to server..." is dropped, but OnMessageUpdate() clears the error.
    /// </summary>
    public void OnMessageUpdate(string message = null, bool error = false)
    {
        if(error)
        {
            MessageText = message;
            messageLabel.color = errorMessageColor;
            isShowingErrorMessage = true;
        }
        else if (!isShowingErrorMessage || string.IsNullOrEmpty(message))
        {
            MessageText = message;
            messageLabel.color = defaultMessageColor;
            isShowingErrorMessage = false;
        }
    }

    /// <summary>
    /// The first login response starts the fade into the intro movie.
    /// </summary>
    private void OnFirstLoginResponse(UnityEngine.Object obj)
    {
        ShowMovieSequence();
    }

    /// <summary>
    /// A failure unlocks the UI, and error code 43 sends the player to customization to create an
    /// avatar. On success, a TRIAL_ENDED status shows the code-redeem panel: a redeemed code starts
    /// the game, otherwise the client logs back into the "Login" zone with no credentials.
    /// </summary>
    private void OnLoginResponse(LoginResult result)
    {
        if (!result.Success)
        {
            EnterNetworkSensitiveMode(false);
            
            if(result.errorCode == 43)
            {
                createAvatarAndLoginAfterCustomizeOverride = true;
                GoToPage(PageType.Customize);
            }
        }
        else
        {
            if (result.UserStatus == "TRIAL_ENDED")
            {
                Log.TrackInfo("MainMenu", "Showing code redeem panel");
                OnMessageUpdate();
                CodeRedeemPanel panel = ShowPanel(codeRedeemPanelPrefab, 0.5f);
                panel.Populate((r) => {
                    if(r)
                    {
                        GameCore.Instance.StartGame();
                    }
                    else
                    {
                        GameCore.Instance.Login("Login", null, null, null);
                    }
                });
            }
        }
    }
    
    /// <summary>
    /// An unknown page leaves pageType and the UI unchanged. Going to Login discards the character
    /// lists so that later code waits for fresh ones. The avatar is shown only for Customize,
    /// Signup and CharacterSelect. The final OnMessageUpdate() clears any message, including an
    /// error.
    /// </summary>
    private void GoToPage(PageType page)
    {
        bool pageFound = Pages.GoToPage((int)page);
        if (!pageFound)
        {
            Debug.LogError("[MainMenu] Could not find page " + page + ", ignoring");
            return;
        }
        Log.TrackInfo("MainMenu", "Go to page " + page);
        pageType = page;

        if (page == PageType.Login)
        {
            avatars = null;
            character_names = null;
            characters = null;
            character_levels = null;
            character_professions = null;
        }

        switch (page)
        {
            case PageType.Customize:
            case PageType.Signup:
                ShowAvatar(true);
                break;
            case PageType.CharacterSelect:
                ShowAvatar(true);
                // The deletion dialog is hidden every time character select opens.
                confirmDeletionDialog.active = false;
                avCamController.ChangeViewToFull();
                break;
            default:
                ShowAvatar(false);
                break;
        }

        // Arriving on any page while disconnected triggers a reconnect from the login scene.
        if (GameCore.Instance.Status == GameStatus.Disconnected)
        {
            GameCore.Instance.ReconnectFromLoginScene();
        }

        OnMessageUpdate();
    }
    
    /// <summary>
    /// The signup chain goes backwards Signup to AgeCheck to Customize, and Customize itself falls
    /// to Login through the default case, which also resets the error-43 override. While a new
    /// character is being customized, back returns to character select and reselects UI slot 0.
    /// </summary>
    private void GoBack()
    {
		if(pageType == PageType.Customize && creatingNewCharacter)
		{
            GoToPage(PageType.CharacterSelect);
            creatingNewCharacter = false;
            OnCharacterSlot1Click();
            return;
		}
		
        switch (pageType)
        {
            case PageType.Signup:
                GoToPage(PageType.AgeCheck);
                break;
            case PageType.AgeCheck:
                GoToPage(PageType.Customize);
                break;
            case PageType.CharacterSelect:
                GoToPage(PageType.Login);
                // Leaving character select logs back into the "Login" zone with the stored
                // credentials.
                GameCore.Instance.Login("Login", username, password);
                break;
            default:
                createAvatarAndLoginAfterCustomizeOverride = false;
                GoToPage(PageType.Login);
                break;
        }
    }


    /// <summary>
    /// Behaves like OnLoginButtonPress except that it does not clear the status message first.
    /// </summary>
    public void StartGameOnceLoggedIn(string username, string password)
    {
        StartCoroutine(LoginToLoginZoneAndDoCoroutine(() => {
            StartLoginToAetherlightZone(username, password);
        }));
    }

    /// <summary>
    /// Waits out any login already in flight, then reconnects if needed and polls each frame for
    /// LoggedIn. FailedToConnect aborts without running the action and unlocks the UI. The action
    /// runs on the first frame the status reads LoggedIn.
    /// </summary>
    private IEnumerator LoginToLoginZoneAndDoCoroutine(Action a)
    {
        while (GameCore.Instance.Status == GameStatus.LoggingIn)
        {
            yield return null;
        }

        // Suppresses the normal "Login"-zone post-login checks while this coroutine drives the
        // connection.
        isSilentlyReconnecting = true;
        EnterNetworkSensitiveMode(true);
        if (GameCore.Instance.Status != GameStatus.LoggedIn)
        {
            GameCore.Instance.ReconnectFromLoginScene();
        }

        while (GameCore.Instance.Status != GameStatus.LoggedIn)
        {
            if (GameCore.Instance.Status == GameStatus.FailedToConnect)
            {
                EnterNetworkSensitiveMode(false);
                isSilentlyReconnecting = false;
                yield break;
            }

            yield return null;
        }

        isSilentlyReconnecting = false;
        a();
    }

    public void OnLoginButtonPress(string username, string password)
    {
        OnMessageUpdate();
        StartCoroutine(LoginToLoginZoneAndDoCoroutine(() => {
            StartLoginToAetherlightZone(username, password);
        }));
    }

    /// <summary>
    /// The username is lowercased before login. Credentials are stored only when GameCore accepted
    /// the login request, and only then does the coroutine start waiting for the character lists.
    /// </summary>
    private void StartLoginToAetherlightZone(string username, string password)
    {
        if (!string.IsNullOrEmpty(username))
        {
            username = username.ToLower();
        }
        bool a = GameCore.Instance.Login("Aetherlight", username, password);
        OnMessageUpdate("Connecting to server...");
        if (a)
        {
            this.username = username;
            this.password = password;
            StartCoroutine(WaitForLoginAndGoToCharacterCreation());
        }
    }

    /// <summary>
    /// Polls each frame until either characters or avatars is assigned, then builds the slots and
    /// opens character select.
    /// </summary>
    private IEnumerator WaitForLoginAndGoToCharacterCreation()
    {
        while(characters == null && avatars == null)
        {
            yield return 1;
        }
        PopulateCharacterSlots();
		GoToPage(PageType.CharacterSelect);
    }

    // When you click on the status of a character on the UI, this is what is triggered
    public void OnCharacterClick(int index)
    {
        if (!characterDict.ContainsKey(index))
        {
            return;
        }

        chosenCharacter = index;

        StatsManager.Profession profession = characterDict[index].profession;
        characterLevelLabel.text = "Level " + characterDict[index].level + (profession == StatsManager.Profession.None ? "" : " "+profession.ToString());
        charSelectAvatar.ChangePc(AvatarConfig.ParseConfig(characterDict[chosenCharacter].avatar));
    }

    // Displays the checkmark next to which character you've selected
    public void SetCharacterCheckmark(int uiIndex)
    {
        for (int index = 0; index < characterSlots.Count; ++index)
        {
            characterSlots[index].transform.GetChild(1).GetChild(0).GetChild(0).gameObject.active = (index == uiIndex);
        }
    }

    // Stupid unity buttons can't pass arguments, so have to make callbacks for each button manually
    public void OnCharacterSlot1Click()
    {
        OnCharacterClick(0);
        SetCharacterCheckmark(0);
    }

    public void OnCharacterSlot2Click()
    {
        OnCharacterClick(characterUiToSlot[1]);
        SetCharacterCheckmark(1);
    }

    public void OnCharacterSlot3Click()
    {
        OnCharacterClick(characterUiToSlot[2]);
        SetCharacterCheckmark(2);
    }

    public void OnCharacterSlot4Click()
    {
        OnCharacterClick(characterUiToSlot[3]);
        SetCharacterCheckmark(3);
    }

    // Called when you select "Create New Character"
    public void OnNewCharacterClick()
    {
        if(characterDict.Count == 4)
        {
            OnMessageUpdate("You can only have up to 4 characters.", true);
            return;
        }

        creatingNewCharacter = true;
        GoToPage(PageType.Customize);
        customiseUI.SetupAvatarView();
    }

    public void OnPlayButtonClick()
    {
        if (startedPlayingGame)
        {
            return;
        }
        startedPlayingGame = true;
        StartCoroutine(PlayTheGame());
    }

    /// <summary>
    /// Logs into the "Login" zone under the chosen character's username with the account password.
    /// It then waits two frames so the status can move off its previous value, waits out LoggingIn,
    /// waits one more frame, and finally logs that character into "Aetherlight".
    /// </summary>
    private IEnumerator PlayTheGame()
    {
        bool startedLogin = GameCore.Instance.Login("Login", characterDict[chosenCharacter].username, password);
        OnMessageUpdate("Connecting to server...");
        if (startedLogin)
        {
            yield return 1;
            yield return 1;

            while (GameCore.Instance.Status == GameStatus.LoggingIn)
            {
                yield return 1;
            }

            yield return 1;

            inCharacterSelectScreen = true;
            GameCore.Instance.Login("Aetherlight", characterDict[chosenCharacter].username, password);
        }
    }

    // Called when "Delete Character" is selected
    public void OnDeleteCharacterClick()
    {
        if (characterDict.Count == 1)
        {
            OnMessageUpdate("You must have at least 1 character.", true);
            return;
        }

        characterDeleteInput.text = "";
        confirmDeletionDialog.active = true;
    }

    // Gets called when you click to confirm deletion
    public void OnConfirmDeleteCharacterClick()
    {
        // The comparison ignores letter case, so the stored name typed in any mix of upper and
        // lower case passes.
        if (characterDeleteInput.text.ToLower() != characterDict[chosenCharacter].name.ToLower())
        {
            OnMessageUpdate("You must enter the full character name to confirm deletion.", true);
            return;
        }

        DeleteCharacter(characterDict[chosenCharacter].username);
        // The success text appears as soon as the request is sent; a failed CHARACTER_DLTN reply
        // later replaces it with the server's error, because error messages always override.
        OnMessageUpdate("Character Deletion Successful");

        confirmDeletionDialog.active = false;
    }

    public void OnCancelDeleteCharacterClick()
    {
        confirmDeletionDialog.active = false;
    }

    /*
     * Functions for character data
     */
    // Populates the character select screen with the character data
    private void PopulateCharacterSlots()
    {
        characterDict.Clear();
        characterUiToSlot.Clear();
        chosenCharacter = 0;

        for (int index = 0; index < characters.Count; ++index) // Loop through characters
        {
            CharacterInfo info = new CharacterInfo();
            info.username = characters[index];
            info.avatar = avatars[index];
            info.name = character_names[index];
            info.profession = (StatsManager.Profession)character_professions[index];
            info.level = character_levels[index];

            // A username containing an underscore is an extra character whose slot is its last
            // character, so "user_2" becomes key 2. Only one digit is read, and int.Parse throws
            // if that character is not a digit.
            if (info.username.Contains('_'))
            {
                int slot = int.Parse(info.username.ToCharArray()[info.username.Length - 1].ToString());
                characterDict[slot] = info;
            }
            else // main character
            {
                // A username without an underscore is the account's main character and always
                // takes key 0.
                characterDict[0] = info;
            }
        }

        // Prepare the UI slots with the character info
        HashSet<int> used_slots = new HashSet<int>();
        for (int index = 0; index < characterSlots.Count; ++index)
        {
            int uniqueIndex = -1;

            // Only keys below characterSlots.Count are searched, so a key at or above the slot
            // count never gets a UI slot.
            for (int focusSlot = 0; focusSlot < characterSlots.Count; ++focusSlot)
            {
                if (characterDict.ContainsKey(focusSlot) &&
                    !used_slots.Contains(focusSlot))
                {
                    uniqueIndex = focusSlot;
                    used_slots.Add(focusSlot);
                    break;
                }
            }

            if (uniqueIndex != -1)
            {
                characterUiToSlot[index] = uniqueIndex;
                GameObject slot = characterSlots[index];
                slot.transform.GetChild(0).GetChild(0).GetComponent<UILabel>().text = characterDict[uniqueIndex].name;
                slot.active = true;
            }
            else
            {
                characterSlots[index].active = false;
            }
        }

        OnCharacterSlot1Click();
    }

    // Not a state change, simply means UI will listen for disconnections
    private void EnterNetworkSensitiveMode(bool enter, bool tryReconnect = false)
    {
        // While entered, every network-dependent button and the server popup are disabled.
        doICareAboutDisconnection = enter;

        foreach (UIButton button in buttonsRequiringNetwork)
        {
            button.isEnabled = !enter;
        }

        serverPopup.enabled = !enter;

        // Passing tryReconnect as true suppresses the automatic reconnect;
        // HandleDisconnectionCoroutine does this so that reconnecting waits for the Retry button.
        if (enter && !tryReconnect && GameCore.Instance.Status == GameStatus.Disconnected)
        {
            GameCore.Instance.ReconnectFromLoginScene();
        }
    }

    /// <summary>
    /// The device check and the content check run one after the other. An error left by either
    /// stays visible, then the UI is unlocked and the loading-tips instance is started.
    /// </summary>
    private IEnumerator OnLoginZoneLoginCoroutine()
    {
        yield return StartCoroutine(CheckDeviceCompatibilityCoroutine());
        
        yield return StartCoroutine(CheckForNewContentCoroutine());

        if (!isShowingErrorMessage)
        {
            OnMessageUpdate();
        }
        EnterNetworkSensitiveMode(false);
        LoadingTipsScriptableObject.StartLoadingInstance();
    }

    /// <summary>
    /// Waits for the network-status callback, and only if the network is up asks the API whether it
    /// is in maintenance. The message is chosen from those answers: no network means check the
    /// connection, maintenance means maintenance, otherwise a generic failure. Retry always calls
    /// InitialiseAndConnect.
    /// </summary>
    private IEnumerator HandleDisconnectionCoroutine()
    {
        bool waiting = true;
        bool hasNetwork = true;
        GameCore.Instance.CheckNetworkStatus((r)=>{
            waiting = false;
            hasNetwork = r;
        });
        while(waiting)
        {
            yield return null;
        }

        bool showSupportButton = false;
        string message = "Please check your internet connection";
        if(hasNetwork)
        {
            // The nullable bool uses null as "no answer yet", so the loop below polls until the
            // callback assigns it.
            bool? inMaintenance = null;
            StartCoroutine(GameCore.Instance.CheckApiIsInMaintenance((r)=>{
                inMaintenance = r;
            }));
            while(inMaintenance == null)
            {
                yield return null;
            }
            if(inMaintenance.Value)
            {
                message = "Server is currently undergoing maintenance";
            }
            else
            {
                message = "The game can't connect to our server for some reason.";
                // With a count of 1 only Retry is offered; from the second consecutive failure,
                // "Need Support?" is added.
                showSupportButton = numConnectionAttemptsSinceLastReconnect > 1;
            }
        }

        // Disconnected!
        EnterNetworkSensitiveMode(true, true);

	    Log.TrackInfo("MainMenu", "Connection lost, showing message=" + message);
        if(showSupportButton)
        {
            toast.Show(message,
                       new[] {"Retry", "Need Support?"},
                       new Action[] {() => GameCore.Instance.InitialiseAndConnect(),
                                     ()=>Application.OpenURL(GameCore.Instance.gameVersion.aetherlightWebUrl + "/help/contact-us/") });
        }
        else
        {
            toast.Show( message,
                        "Retry",
                        () => GameCore.Instance.InitialiseAndConnect());
        }
    }

    public IEnumerator ResetPassword(string username)
    {
        OnMessageUpdate(stringActivating);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");
        if(username != null)
        {
            username = username.ToLower();
        }

        var body = new SimpleJSON.JSONClass();
        body.Add("username", username);

        WWW www = new WWW(GameCore.Instance.gameVersion.aetherlightApiUrl + "/user/reset-request", Encoding.UTF8.GetBytes(body.ToString()), headers);
        yield return www;
        if(string.IsNullOrEmpty(www.error))
        {
            ShowPanel(loginNotificationPrefab, 0.5f).Populate("Success", "Instructions to reset your password have been sent to your email address, please check your email to continue.", "Ok", () =>
            {
                GoToPage(PageType.Login);
            }, true);
        }
        else
        {
            OnMessageUpdate("Password reset failed", true);
        }
    }

    /// <summary>
    /// Builds the signup payload from the static name and gender, the customized avatar config and
    /// the birth date captured by TryParseAge. In early access it adds the key stored by
    /// Authenticate. The credentials are kept for the later "Aetherlight" login, and the request
    /// runs only once the "Login" zone is reached.
    /// </summary>
    public void Signup(string username, string password, string confirmPassword, string email)
    {
        SFSObject signupVars = CreateSignupVars(username, firstName + " " + lastName, password, confirmPassword, email, gender, customiseUI.config, age, year, month, day);
        OnMessageUpdate(stringSigningUp);
        Debug.Log("Sending signup request user:" + username);

        if (earlyAccess)
        {
            signupVars.PutUtfString("ACCESSKEY", betakey);
        }

        this.username = username;
        this.password = password;
        this.email = email;

        Debug.Log("Signing up User: " + username);

        StartCoroutine(LoginToLoginZoneAndDoCoroutine(()=>{
                StartCoroutine(SignupCoroutine(signupVars));
            }));
        // Replaces the "Signing up..." text immediately, before the request is actually sent.
        OnMessageUpdate("Creating your new character...");

    }

    /// <summary>
    /// The listener acts only on USER_REGISTRATION and removes itself. After 10 seconds of unscaled
    /// time with no reply, the signup button is re-enabled and a reconnect is started; unscaled
    /// time keeps a changed timeScale from stretching the wait.
    /// </summary>
    private IEnumerator SignupCoroutine(ISFSObject vars)
    {
        bool waiting = true;
        EventListenerDelegate onSignup = null;
        onSignup = (BaseEvent evt) =>
        {
            if ((string)evt.Params["cmd"] == "USER_REGISTRATION")
            {
                SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, onSignup);
                OnSignup(evt);
                waiting = false;
            }
        };
        SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, onSignup);
        SmartFox.Send(new ExtensionRequest("USER_REGISTRATION", vars));

        float timeStarted = Time.unscaledTime;
        while (waiting)
        {
            if (Time.unscaledTime - timeStarted > 10f)
            {
                signupButton.EnableUILabels(true);
                GameCore.Instance.ReconnectFromLoginScene();
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// On OK, the customized config becomes the player's avatar, chat is enabled, the registration
    /// is tracked and the player logs into "Aetherlight". Any other result re-enables the signup
    /// button, unlocks the UI and shows the server's message as an error.
    /// </summary>
    private void OnSignup(BaseEvent evt)
    {
        SFSObject result = (SFSObject)evt.Params["params"];

        if (result.GetUtfString("RESULT_CODE") == "OK")
         {
            GameCore.Instance.PlayerAvatarConfig = customiseUI.config;
            GameCore.Instance.ChatEnabled = true;
            string g = GameCore.Instance.PlayerAvatarConfig.gender.name;
    		Color c = GameCore.Instance.PlayerAvatarConfig.characterColors.colors["sb"];
    		// The "sb" colour is tracked to two decimals per channel, so (0.8, 0.6, 0.45) becomes
    		// "0.80_0.60_0.45".
    		string sbCol = string.Format("{0:F2}_{1:F2}_{2:F2}",c.r,c.g,c.b);
		
            TrackingManager.Instance.OnRegister(username);
            Log.TrackEvent("AccountRegister", new Plist{
                {"user", username},
                {"email", email},
                {"avatarGender", g},
                {"avatarSkinColour", sbCol},
                {"firstOnDevice", GameCore.Instance.IsFirstTimeOnDevice } });

            Log.TrackGA("UserRegistration");
            Log.TrackGA("AvatarCreate:Gender:"+g);
            Log.TrackGA("AvatarCreate:SkinColour:"+sbCol);

            PlayerPrefs.SetString("HideChat", "true");

            StartLoginToAetherlightZone(username, password); 
         }
         else
         {
            signupButton.EnableUILabels(true);

            EnterNetworkSensitiveMode(false);
            string message = result.GetUtfString("RESULT_MESSAGE");

            Debug.LogError("Error signing up:" + message);
            OnMessageUpdate(message, true);
        }
    }

    /// <summary>
    /// Sends the "playersPassword" preference if it exists, otherwise the MD5 of the session
    /// password, which is also saved when remember-password is on. The request goes to the joined
    /// "Aetherlight" room.
    /// </summary>
    private void DeleteCharacter(string characterName)
    {
        if (alreadyDeletingCharacter)
        {
            return;
        }
        alreadyDeletingCharacter = true;

        SFSObject vars = new SFSObject();
        vars.PutUtfString("USERNAME", characterName);

        this.deletingMainCharacter = !characterName.Contains('_'); // Admittedly a hacky way to figure this out haha

        string password;
        if (PlayerPrefs.HasKey("playersPassword"))
        {
            password = PlayerPrefs.GetString("playersPassword");
        }
        else
        {
            // No stored password, so md5 it here and send it off to the server for deletion.
            password = PasswordUtil.MD5Password(this.password);

            if (RememberButton.usingRememberPassword)
            {
                // Going to store it now
                RememberButton.instance.SetPlayerPassword(this.password);
            }
        }

        vars.PutUtfString("PASSWORD", password);

        SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnCharacterDeletion);
        SmartFox.Send(new ExtensionRequest("CHARACTER_DLTN", vars, SmartFox.JoinedRooms.Find((Room r) => { return r.Name == "Aetherlight"; })));
    }

    /// <summary>
    /// Ignores replies for other commands. The list position is looked up by username and stays 0
    /// if no match is found. The entry is removed from all five lists at once so that their indexes
    /// stay aligned.
    /// </summary>
    private void OnCharacterDeletion(BaseEvent evt)
    {
        if ((string)evt.Params["cmd"] != "CHARACTER_DLTN")
        {
            return;
        }
        alreadyDeletingCharacter = false;
        SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnCharacterDeletion);
        SFSObject result = (SFSObject)evt.Params["params"];
        if (result.GetUtfString("RESULT_CODE") == "OK")
        {
            // Delete the character from the local lists
            Debug.Log("CHARACTER DELETION SUCCESS!!!!!!!!! ---------------------");
            CharacterInfo info = characterDict[chosenCharacter];

            // We need to find the position in the lists
            int position = 0;
            for (int index = 0; index < characters.Count; ++index)
            {
                if (characters[index] == info.username)
                {
                    position = index;
                    break;
                }
            }

            // We remove it
            characters.RemoveAt(position);
            character_names.RemoveAt(position);
            avatars.RemoveAt(position);
            character_levels.RemoveAt(position);
            character_professions.RemoveAt(position);
            characterDict.Remove(chosenCharacter);

            if (deletingMainCharacter) // Gotta delete all these as well
            {
                // Find the first (main) character
                for (int slot = 0; slot < 4; ++slot)
                {
                    if (characterDict.ContainsKey(slot))
                    {
                        info = characterDict[slot];
                        break;
                    }
                }

                // We need to find the position in the lists
                for (int index = 0; index < characters.Count; ++index)
                {
                    if (characters[index] == info.username)
                    {
                        position = index;
                        break;
                    }
                }

                characters[position] = username; // LOL TECHNICALLY I'VE RENAMED THEM WITHOUT THE SERVER KNOWING
                avatars[position] = info.avatar;
                character_names[position] = info.name;
                character_professions[position] = (int)info.profession;
                character_levels[position] = info.level;
            }

            PopulateCharacterSlots();
        }
        else
        {
            string message = result.GetUtfString("RESULT_MESSAGE");

            Debug.LogError("Error signing up:" + message);
            OnMessageUpdate(message, true);
        }
    }

    /// <summary>
    /// An extra character is created through CHARACTER_CRTN in the "Aetherlight" room; the first
    /// avatar of an account is created through zone-level AVATAR_CRTN. The matching response
    /// handler is registered before the request is sent.
    /// </summary>
    private void CreateAvatar(string username)
    {
        SFSObject vars = new SFSObject();
        vars.PutUtfString("USERNAME", username);
        vars.PutUtfString("FIRSTNAME", firstName);
        vars.PutUtfString("LASTNAME", lastName);
        vars.PutUtfString("GENDER", gender);
        vars.PutUtfString("AVATAR", customiseUI.config.ToString());

        if(creatingNewCharacter)
        {
            SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnCharacterCreation);
            SmartFox.Send(new ExtensionRequest("CHARACTER_CRTN", vars, SmartFox.JoinedRooms.Find((Room r) => { return r.Name == "Aetherlight"; })));
        }
        else
        {
            SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnAvatarCreation);
            SmartFox.Send(new ExtensionRequest("AVATAR_CRTN", vars));
        }
    }

    /// <summary>
    /// On OK, the new character is appended to the parallel lists as username_slot at level 1 with
    /// profession 1, and the slots are rebuilt. On failure, creatingNewCharacter stays true so that
    /// finishing customization again retries the creation.
    /// </summary>
    private void OnCharacterCreation(BaseEvent evt)
    {
        if ((string)evt.Params["cmd"] != "CHARACTER_CRTN")
        {
            return;
        }
        SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnCharacterCreation);
        SFSObject result = (SFSObject)evt.Params["params"];
        if (result.GetUtfString("RESULT_CODE") == "OK")
        {
			creatingNewCharacter = false;
			GoToPage(PageType.CharacterSelect);
            // Add the character to the list
            Debug.Log("CHARACTER CREATION SUCCESS!!!!!!!!! ---------------------");

            int slot = result.GetInt("SLOT");

            characters.Add(username + "_" + slot);
            avatars.Add(customiseUI.config.ToString());
            character_names.Add(firstName + " " + lastName);
            character_levels.Add(1);
            character_professions.Add(1);

            // Update the UI
            PopulateCharacterSlots();
        }
        else
        {
            creatingNewCharacter = true;
            string message = result.GetUtfString("RESULT_MESSAGE");
            Debug.LogError("Error signing up:" + message);
            OnMessageUpdate(message, true);
        }
    }

    /// <summary>
    /// Logs into the "Login" zone, waits two frames, then runs the normal zone wait and logs into
    /// "Aetherlight", which reloads the character lists.
    /// </summary>
    private IEnumerator RefreshCharacterList()
    {
        bool startedLogin = GameCore.Instance.Login("Login", username, password);
        OnMessageUpdate("Connecting to server...");
        if (startedLogin)
        {
            yield return 1;
            yield return 1;

            yield return StartCoroutine(LoginToLoginZoneAndDoCoroutine(()=>{
                StartLoginToAetherlightZone(username, password);
            }));

        }
    }

    /// <summary>
    /// On OK, stores the customized avatar config, enables chat and logs into "Aetherlight" with
    /// the stored credentials; otherwise shows the server's message as an error.
    /// </summary>
    private void OnAvatarCreation(BaseEvent evt)
    {
        if ((string)evt.Params["cmd"] != "AVATAR_CRTN")
        {
            return;
        }
        SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnAvatarCreation);
        SFSObject result = (SFSObject)evt.Params["params"];
        if (result.GetUtfString("RESULT_CODE") == "OK")
        {
            GameCore.Instance.PlayerAvatarConfig = customiseUI.config;
            GameCore.Instance.ChatEnabled = true;
            StartLoginToAetherlightZone(username, password);
        }
        else
        {
            string message = result.GetUtfString("RESULT_MESSAGE");

            Debug.LogError("Error signing up:" + message);
            OnMessageUpdate(message, true);
        }
    }

    /// <summary>
    /// The activation request is built and sent only after the "Login" zone is reached.
    /// </summary>
    public void Activate(string activationCode)
    {
        Debug.Log("Activating user:" + username);

        StartCoroutine(LoginToLoginZoneAndDoCoroutine(() => {
                OnMessageUpdate(stringActivating);
                SFSObject vars = new SFSObject();
                vars.PutUtfString("activation_code", activationCode);

                SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnActivate);
                SmartFox.Send(new ExtensionRequest(CMD_ACTIVATE, vars));
            }));
    }

    /// <summary>
    /// Every key of the reply is logged before the cmd check, so replies to other commands are
    /// logged too; only CMD_ACTIVATE removes the listener and acts. Success returns to Login, and
    /// failure shows the fixed activation-failed error.
    /// </summary>
    public void OnActivate(BaseEvent evt)
    {
        string cmd = (string)evt.Params["cmd"];
        ISFSObject result = (SFSObject)evt.Params["params"];

        foreach (string key in result.GetKeys())
        {
            Debug.Log(key + " -> " + result.GetData(key).Data);
        }

        if (cmd == CMD_ACTIVATE)
        {
            SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnActivate);

            if (result.GetBool("success"))
            {
                Debug.Log("Success, activation achieved");
                GoToPage(PageType.Login);
            }
            else
            {
                Debug.LogError("Error activating code:" + result.GetUtfString("errorMessage"));
                OnMessageUpdate(stringActivationFailed, true);
            }
        }
    }

    /// <summary>
    /// Rejects a missing field or label and any text containing a letter, then relies on
    /// int.TryParse. For example, "07" gives 7, "7a" is rejected, and empty text fails inside
    /// TryParse.
    /// </summary>
    private bool checkAgefield(UIInput field, out int result)
    {
        result = 0;

        if (!field || !field.label)
        {
            return false;
        }

        if (field.label.text.Any(c => char.IsLetter(c)))
        {
            return false;
        }

        return int.TryParse(field.label.text, out result);
    }

    /// <summary>
    /// Range checks come first. The DateTime constructor then rejects impossible dates such as 31
    /// February or day 0, and future years are rejected too. Age is the difference in years,
    /// reduced by one if this year's birthday has not yet arrived, so someone born ten calendar
    /// years ago whose birthday is later this year gets 9.
    /// </summary>
    private bool TryParseAge(out int age, out int year, out int month, out int day)
    {
        age = -1;
        month = 0;
        year = 0;
        day = 0;

        if (!checkAgefield(ageInputY, out year) || year < 1900)
        {
            return false;
        }
        if (!checkAgefield(ageInputM, out month) || month < 1 || month > 12)
        {
            return false;
        }
        if (!checkAgefield(ageInputD, out day) || day < 0 || day > 32)
        {
            return false;
        }



        DateTime birthDate;
        try
        {
            birthDate = new DateTime(year, month, day);
        }
        catch (Exception)
        {
            return false;
        }

        DateTime todayDate = DateTime.Now;

        if (todayDate.Year < year)
        {
            return false;
        }

        age = todayDate.Year - birthDate.Year;

        // go back to a year to the date of birth
        // to check if a year passed already.
        if (birthDate.Date > todayDate.AddYears(-age))
        {
            age--;
        }


        if (emailLabel)
        {
            // The label is rewritten only while it is empty or still shows one of the two prompts,
            // so any other text is left alone.
            if (string.IsNullOrEmpty(emailLabel.text) || emailLabel.text == textToUseParentsEmailAddress || emailLabel.text == textToUseEmailAddress)
            {
                if (age <= maxAgeToUseParentsEmailAddress)
                {
                    emailLabel.text = textToUseParentsEmailAddress;
                }
                else
                {
                    emailLabel.text = textToUseEmailAddress;
                }
            }
        }

        // A birth date later in the current year gives an age of -1 and is rejected.
        return (age >= 0);
    }

    /// <summary>
    /// The key is kept in betakey so that Signup can attach it in early-access mode.
    /// </summary>
    public void Authenticate(string key)
    {
        Debug.Log("Sending authentication request.");

        SFSObject vars = new SFSObject();
        vars.PutUtfString("ACCESSKEY", key);

        this.betakey = key;

        SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnAuthenticate);
        SmartFox.Send(new ExtensionRequest("ACCESS_KEY_AUTHENTICATION", vars));
    }

    /// <summary>
    /// A successful key moves to customization only while still in the "Login" zone; a failure logs
    /// the server message and shows an error.
    /// </summary>
    private void OnAuthenticate(BaseEvent evt)
    {
        if ((string)evt.Params["cmd"] == "ACCESS_KEY_AUTHENTICATION")
        {
            SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnAuthenticate);
            SFSObject result = (SFSObject)evt.Params["params"];
            if (result.GetUtfString("RESULT_CODE") == "OK")
            {
                if (SmartFox.CurrentZone == "Login")
                {
                    OnSuccessfulAuthentication();
                }
            }
            else
            {
                Debug.LogError(result.GetUtfString("RESULT_MESSAGE"));
                OnMessageUpdate("Access key authentication failed", true);
            }
        }
    }

    private void OnSuccessfulAuthentication()
    {
        GoToPage(PageType.Customize);
    }

    /// <summary>
    /// The guard makes the sequence start once: only the fade is started here. OnBlackFade hides
    /// the menu camera and avatar and activates the movie, and EndMovieSequence starts the game.
    /// </summary>
    private void ShowMovieSequence()
    {
        if (isShowingMovieSequence)
        {
            return;
        }

        isShowingMovieSequence = true;

        blackFade3d.gameObject.SetActive(true);
        blackFade3d.PlayForward();
    }

    public void OnBlackFade()
    {
        mainMenuCamera.SetActive(false);
        ShowAvatar(false);

        movieSequenceObject.SetActive(true);
    }

    public void EndMovieSequence()
    {
        GameCore.Instance.StartGame();
    }

    /// <summary>
    /// A forced check ignores the preload-environment and already-checked conditions and asks for
    /// uncached content without filtering on platform.
    /// </summary>
    public void Debug_DownloadContent()
    {
        StartCoroutine(Debug_DownloadContentCoroutine());
    }

    private IEnumerator Debug_DownloadContentCoroutine()
    {
        yield return StartCoroutine(CheckForNewContentCoroutine(true));

        OnMessageUpdate();
        EnterNetworkSensitiveMode(false);
    }

    /// <summary>
    /// Waits for BundleManager to initialize, then asks for uncached content through a callback. If
    /// the request did not start, it does not wait for the callback. Any uncached bundles are
    /// downloaded; otherwise every bundle is marked cached.
    /// </summary>
    private IEnumerator CheckForNewContentCoroutine(bool force = false)
    {
        if(force || (!hasCheckedContent && GameCore.Instance.InContentPreloadEnvironment))
        {
            OnMessageUpdate("Checking for new content...");
            EnterNetworkSensitiveMode(true);

            while(!BundleManager.Instance.IsInitialized)
            {
                yield return null;
            }

            bool waiting = true;
            List<BundleKey> uncachedKeys = null;
            float approxMBs = 0;
            // A forced check asks for content across all platforms; a normal check filters on the
            // current one.
            bool filterOnPlatform = !force;
            bool started = BundleManager.Instance.GetUncachedContent((List<BundleKey> keys, float mbs) => {
                uncachedKeys = keys;
                approxMBs = mbs;
                waiting = false;
            }, filterOnPlatform);

            while(started && waiting)
            {
                yield return null;
            }

            if(uncachedKeys != null && uncachedKeys.Count > 0)
            {
                yield return StartCoroutine(DownloadBundlesCoroutine(uncachedKeys, approxMBs));
            }
            else
            {
                BundleManager.Instance.MarkAllBundlesCached();
            }
            BundleManager.LogUnityCacheStatus();
        }
    }

    /// <summary>
    /// The displayed size is at least 1 MB. Progress is (completed + partial MB) / approximate MB,
    /// clamped to 0..1, so 20 completed plus 5 partial out of 50 shows "50.0% complete". Every 0.05
    /// seconds the loop retires finished bundles, then tops up the in-flight set from the queue.
    /// </summary>
    private IEnumerator DownloadBundlesCoroutine(List<BundleKey> keys, float approxMBs)
    {
        int displayMbs = approxMBs < 1 ? 1 : (int)approxMBs;
        Log.TrackEvent("ContentUpdateStart", new Plist{
            {"version", BundleManager.Instance.CheckCurrentConfigVersion()},
            {"mbs", displayMbs},
            {"firstOnDevice", GameCore.Instance.IsFirstTimeOnDevice }});

        ProgressToastUIController.UpdateToastProgressHandler updateHandler =
            progressToast.Show(string.Format("Downloading {0}MB of new content, please wait", displayMbs));

        float progress = 0;
        float mbsComplete = 0;
        Queue<BundleKey> keyQueue = new Queue<BundleKey>(keys);

        List<BundleKey> currDownloading = new List<BundleKey>();
        List<BundleKey> tempComplete = new List<BundleKey>();

        float startTime = Time.realtimeSinceStartup;
        int numBundleFails = 0;

        isDownloadingContent = true;
        while(isDownloadingContent && currDownloading.Count > 0 || keyQueue.Count > 0)
        {
            float partialMbs = 0;
            foreach(BundleKey bundleKey in currDownloading)
            {
                partialMbs+=BundleManager.Instance.GetDownloadProgress(bundleKey)*BundleUtility.GetApproxBundleSizeInMBs(bundleKey);
            }

            progress = Mathf.Clamp01((mbsComplete+partialMbs)/approxMBs);

            updateHandler(string.Format("{0:f1}% complete", progress*100), progress);

            foreach(BundleKey bundleKey in currDownloading)
            {
                // A bundle counts as finished when it has downloaded or is no longer downloading,
                // which includes failures; its full approximate size is added either way.
                if(BundleManager.Instance.IsAssetDownloaded(bundleKey) || !BundleManager.Instance.IsAssetDownloadedOrDownloading(bundleKey))
                {
                    if(BundleManager.Instance.HasAssetDownloadFailed(bundleKey))
                    {
                        numBundleFails++;
                    }

                    mbsComplete += BundleUtility.GetApproxBundleSizeInMBs(bundleKey);
                    tempComplete.Add(bundleKey);
                }
            }

            // Unload things in a different loop so we don't modify currDownloading while iterating it
            foreach(BundleKey bundleKey in tempComplete)
            {
                currDownloading.Remove(bundleKey);
                BundleManager.Instance.UnloadBundle(bundleKey);
            }

            tempComplete.Clear();
            // New downloads are started while 20 or fewer are in flight.
            while(currDownloading.Count <= 20 && keyQueue.Count > 0)
            {
                BundleKey bundleKey = keyQueue.Dequeue();
                BundleManager.Instance.StartDownload(bundleKey, Requests.RequestType.ContentUpdate, false, true);
                // A bundle that is already cached or fails at once is counted as complete and
                // unloaded without entering the in-flight list.
                if(BundleManager.Instance.IsAssetDownloaded(bundleKey) || !BundleManager.Instance.IsAssetDownloadedOrDownloading(bundleKey))
                {
                    if(BundleManager.Instance.HasAssetDownloadFailed(bundleKey))
                    {
                        numBundleFails++;
                    }

                    mbsComplete += BundleUtility.GetApproxBundleSizeInMBs(bundleKey);
                    BundleManager.Instance.UnloadBundle(bundleKey);
                }
                else
                {
                    currDownloading.Add(bundleKey);
                }
            }

            yield return new WaitForSeconds(0.05f);
        }

        BundleManager.Instance.UnloadAllBundles();

        int duration = (int)(Time.realtimeSinceStartup - startTime);
        Log.TrackEvent("ContentUpdateEnd", new Plist{
            {"version", BundleManager.Instance.CheckCurrentConfigVersion()},
            {"mbs", displayMbs},
            {"duration", duration},
            {"bundleFails", numBundleFails},
            {"firstOnDevice", GameCore.Instance.IsFirstTimeOnDevice }});

        // Bundles are marked cached only when none failed, so a failed download is looked for
        // again on the next content check.
        if(numBundleFails == 0)
        {
            BundleManager.Instance.MarkAllBundlesCached();
        }
        isDownloadingContent = false;
        progressToast.Hide();
    }

    /// <summary>
    /// Only iPhone devices with 512 MB of memory or less get the warning panel, and the login flow
    /// waits until Ok is pressed.
    /// </summary>
    private IEnumerator CheckDeviceCompatibilityCoroutine()
    { 
        if(!HasCheckedDeviceCompatibility && SystemInfo.systemMemorySize <= 512 && (Utils.Platform == RuntimePlatform.IPhonePlayer))
        {
            OnMessageUpdate("Checking device compatibility...");
            bool busy = true;
            GenericNotificationPanel panel = ShowPanel(loginNotificationPrefab, 0.5f);
            panel.Populate("Sorry", "You are playing on an unsupported device, you may encounter some issues.\nFor additional support, please visit www.portal.example.", "Ok", () => {
                busy = false;
            }, true);
            
            while(busy)
            {
                yield return null;
            }
        }
    }

    // Player Configured Avatar View
    private void ShowAvatar(bool show)
    {
        if(isAvatarShowing == show)
        {
            return;
        }
        isAvatarShowing = show;

        
        if (show)
        {
			StartCoroutine(WaitForAvatarCoroutine());
        }
        else
        {
			waitForAvatar = false;
            avatarTween.PlayReverse();
        }
    }
	
	/// <summary>
	/// Shows the loading indicator while customiseUI.avatar is not ready, and tweens the avatar in
	/// only if no hide happened meanwhile.
	/// </summary>
	private IEnumerator WaitForAvatarCoroutine()
	{
		waitForAvatar = true;
		if (loadingAvatarUIParent)
        {
            loadingAvatarUIParent.SetActive(true);
        }
		
		while (!customiseUI.avatar.Ready && waitForAvatar)
		{
			yield return null;
		}

		if (loadingAvatarUIParent)
        {
            loadingAvatarUIParent.SetActive(false);
        }
		
		if(waitForAvatar)
		{
			avatarTween.PlayForward();
		}
	}

    #region Callbacks

    public void OnBackButtonPress()
    {
        GoBack();
    }

    /// <summary>
    /// In early access the access-key page comes before customization.
    /// </summary>
    public void OnSignupButtonPress()
    {
        if (earlyAccess)
        {
            GoToPage(PageType.AccessKey);
        }
        else
        {
            GoToPage(PageType.Customize);
        }
    }

    public void OnForgotPasswordButtonPress()
    {
        GoToPage(PageType.ForgotPassword);
    }

    /// <summary>
    /// On success the age and birth-date fields hold the values Signup will send.
    /// </summary>
    public void OnConfirmAgeButtonPress()
    {
        if(TryParseAge(out age, out year, out month, out day))
        {
            GoToPage(PageType.Signup);
        }
        else
        {
            OnMessageUpdate("Please enter your birth date before continuing", true);
        }
    }

    /// <summary>
    /// A first name is required and may contain only ASCII letters. The full "first last" name may
    /// be at most 32 characters including the space, so a 10-letter first name with a 22-letter
    /// last name (33 in total) is rejected. The error-43 and new-character paths create the avatar
    /// directly; the normal signup path goes on to the age check.
    /// </summary>
    public void OnCustomizeFinishedButtonPress()
    {
        if (string.IsNullOrEmpty(firstName))
        {
            OnMessageUpdate("Please enter first name before continuing", true);
            return;
        }
        
        if(!Regex.IsMatch(firstName, "^[a-zA-Z]+$"))
        {
            OnMessageUpdate("First name can only contain letters\n(no spaces please)", true);
            return;
        }
        
        if((firstName + " " + lastName).Length > 32)
        {
            OnMessageUpdate("Name too long.", true);
            return;
        }

        Debug.Log("Clicked create new character: " + creatingNewCharacter);
        if (createAvatarAndLoginAfterCustomizeOverride || creatingNewCharacter)
        {
            CreateAvatar(loginButton.username);
        }
        else
        {
            GoToPage(PageType.AgeCheck);
        }
    }

    public void OnPlayerSafetyButtonPress()
    {
        Application.OpenURL("https://portal.example/player-safety-guide");
    }
	
    public void OnEULAButtonPress()
    {
        Application.OpenURL("https://portal.example/help/eula");
    }

    public void OnPrivacyPolicyButtonPress()
    {
        Application.OpenURL("https://portal.example/privacy-policy");
    }

    /// <summary>
    /// Only one options panel may exist under this menu; a second press while one is open does
    /// nothing.
    /// </summary>
    public void OnLoginOptionsButtonPress()
    {
        OptionsPanel existingOptions = GetComponentInChildren<OptionsPanel>();

        if (!loginOptionsPrefab)
        {
            return;
        }
        if (existingOptions != null)
        {
            return;
        }

        ShowPanel(loginOptionsPrefab);
    }

    public void OnQuitButtonPress()
    {
        GameCore.Instance.Quit(false);
    }

    /// <summary>
    /// Instantiates the panel under the main menu camera at local origin and scales it uniformly
    /// before showing it; notification panels here use a scale of 0.5.
    /// </summary>
    private T ShowPanel<T>(T prefab, float scale=1) where T : UIGamePanel
    {
		T panel = GameObject.Instantiate(prefab);
        panel.transform.parent = mainMenuCamera.transform;
		panel.transform.localPosition = Vector3.zero;
		panel.transform.localScale = Vector3.one * scale;
        panel.Show();

        return panel;
    }

#endregion
}
