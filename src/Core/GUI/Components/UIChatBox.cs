/*
 * Renders chat into a scrolling label and turns typed input into chat, commands or emotes. Each
 * rendered line is kept in a static list, so a new instance rebuilds its text in Start. Messages
 * that arrive before any instance exists are queued by ProcessStaticChatSpeech and replayed in
 * Awake, and stored announcements are shown in Start. ProcessChatSpeech wraps each message in
 * markup chosen by its type, appends it and drops the oldest line once the cap is reached.
 * SubmitChatCommand parses input starting with '/' as a command or emote, resolving a target from
 * the selection or by name search in the room; any other text is sent to the server as a
 * CHAT_MESSAGE extension request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Logger;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

public class UIChatBox : MonoBehaviour
{
	public UIScrollBar scrollbar;
	public UIScrollView scrollView;
	public UILabel textBox;
	public UISprite toggleSprite;
	public UIButton stretchButton;
	public UIWidget chatBoxBackground;

	/// <summary>
	/// Holds the fully marked-up string exactly as it was appended to the label, so Start can
	/// rebuild the text unchanged.
	/// </summary>
	struct ChatMessage
	{
		public string message;
		public ChatMessageType type;
	}

	public enum ChatMessageType
	{
		statement,
		shout,
		question,
		exclamation,
		emote,
		command,
		announcement,
		mute,
		error,
		combat_miss,
		combat_hit,
		use_item
	}

	/// <summary>
	/// One record per emote in the data file. SubmitChatCommand looks it up by the lowercased first
	/// word including its leading slash, so keys must be in that form.
	/// </summary>
	public struct EmoteCommand
	{
		public string command;
		public string status;
		public bool isAnimated;
		public string animationPath;
		public string FS1PNoTarget;
		public string FS1PTarget;
		public string SP;
		public string TPNoTarget;
		public string TPTarget;
	}

	public GameObject InputBar;
	public string spriteNameExpanded;
	public string spriteNameContracted;

	/// <summary>
	/// Toggled by ToggleChatBoxSizeHandler; false means the background uses the minimized bottom
	/// anchor.
	/// </summary>
	private bool expanded = false;
	public int expandedHeight = 42;
	public int contractedHeight = 30;

	/// <summary>
	/// Absolute offsets for the background's bottom anchor in the two size states.
	/// </summary>
	public int chatBoxBottomMinimized = 28;
	public int chatBoxBottomMaximized = -250;

	/// <summary>
	/// Once chatMessages reaches this count, each new message removes the oldest entry and its
	/// label line.
	/// </summary>
	public int maxChatLines = 10000;

	/// <summary>
	/// Set in Awake. While it is null, static callers queue into Q instead of rendering.
	/// </summary>
	public static UIChatBox instance = null;
	public static string myPlayerName = null;

	/// <summary>
	/// When selectedPlayerUser is non-null, SubmitChatCommand uses it and selectedPlayerName as the
	/// target and skips the name search.
	/// </summary>
	public static string selectedPlayerName = null;
	public static User selectedPlayerUser = null;

	public static Dictionary<string, EmoteCommand> emotes = new Dictionary<string, EmoteCommand>();
	/// <summary>
	/// Static, so history survives the chat box being destroyed and recreated.
	/// </summary>
	static List<ChatMessage> chatMessages = new List<ChatMessage>();
	/// <summary>
	/// Announcements waiting to be shown; Start drains and clears the list.
	/// </summary>
	public static List<string> announcements = new List<string>();

	/// <summary>
	/// Pending (message, type) pairs recorded while no instance exists, replayed in order by Awake.
	/// </summary>
	static List<KeyValuePair<string, ChatMessageType>> Q = new List<KeyValuePair<string, ChatMessageType>>();
	/// <summary>
	/// Holds the last submitted input after newline stripping.
	/// </summary>
	public static string LastSubmittedChatMessage = "";
	public static bool RedoLastMessage = false;

	/// <summary>
	/// Sets instance first, so calls made during the replay reach this object directly instead of
	/// being queued again.
	/// </summary>
	void Awake()
	{
		instance = this;
		if (emotes.Count == 0)
		{
			LoadEmotes();
		}
		// Start later clears the label and rebuilds it from chatMessages, which these replayed
		// calls also fill, so the replayed lines survive the rebuild.
		for (var i = 0; i < Q.Count; i++)
		{
			ProcessChatSpeech(Q[i].Key, Q[i].Value);
		}
		Q.Clear();
	}

	// The emote commands, from the data file the game ships (Resources/Data/Emotes).
	static void LoadEmotes()
	{
		// If the asset is missing, emotes stays empty and the next Awake tries again.
		var file = Resources.Load<TextAsset>("Data/Emotes");
		if (file == null)
		{
			return;
		}
		// A duplicate command overwrites the earlier entry. isAnimated is true only for the exact
		// string "true".
		foreach (JSONNode node in JSON.Parse(file.text).AsArray)
		{
			emotes[node["command"]] = new EmoteCommand
			{
				command = node["command"], status = node["status"], isAnimated = node["isAnimated"].Value == "true", animationPath = node["animationPath"],
				FS1PNoTarget = node["FS1PNoTarget"], FS1PTarget = node["FS1PTarget"], SP = node["SP"], TPNoTarget = node["TPNoTarget"], TPTarget = node["TPTarget"]
			};
		}
	}

	void Start()
	{
		textBox.text = "";
		// Each stored line is preceded by a newline, so the rebuilt text starts with '\n', the
		// same shape ProcessChatSpeech produces.
		for (int i = 0; i < chatMessages.Count; i++)
		{
			textBox.text = textBox.text + "\n" + chatMessages[i].message;
		}

		if (PlayerPrefs.HasKey("HideChat") && PlayerPrefs.GetString("HideChat") == "true")
		{
			HideChat();
		}

		foreach (string it in announcements)
		{
			ProcessChatSpeech(it, ChatMessageType.announcement);
		}
		announcements.Clear();

		// Scrolling is deferred so the label's new size is in place before the scroll view moves.
		StartCoroutine(initialize());
	}

	IEnumerator initialize()
	{
		// Any non-null yield value waits a single frame.
		yield return 1;
		scrollbar.value = 1f;
		scrollView.UpdatePosition();
	}

	/// <summary>
	/// Error messages call this so the input bar reopens.
	/// </summary>
	public UIChatPanel ShowChatInput()
	{
		InputBar.SetActive(true);
		UIChatPanel chatPanel = InputBar.GetComponent<UIChatPanel>();
		chatPanel.Show();
		return chatPanel;
	}

	/// <summary>
	/// Clears only the stored history; the label text stays as it is.
	/// </summary>
	public static void ClearChat()
	{
		if (chatMessages != null)
		{
			chatMessages.Clear();
		}
	}

	/// <summary>
	/// Child 0 holds the visible chat content. Unlike the toggle, this does not write the HideChat
	/// preference.
	/// </summary>
	public void HideChat()
	{
		this.transform.GetChild(0).gameObject.SetActive(false);
	}

	public void ToggleChatBoxDisplay()
	{
		// Flips the child's active state and keeps the new value. The preference stores the
		// inverse, "true" meaning hidden.
		bool active = transform.GetChild(0).gameObject.active = !transform.GetChild(0).gameObject.active;

		PlayerPrefs.SetString("HideChat", active ? "false" : "true");

		// scroll to the bottom after a delay
		if (active)
		{
			StartCoroutine(initialize());

			// Reopens chat input; the second argument is true only when the slash key was released
			// this frame.
			UIChatPanel.TryOpenChat (true, Input.GetKeyUp (KeyCode.Slash));
		}
	}

	/// <summary>
	/// Example: "\nA\nB\nC" splits into 4 entries, so expanding prepends 36 newlines to reach 40
	/// lines. Contracting strips only leading newlines, so message lines are never removed.
	/// </summary>
	public void ToggleChatBoxSizeHandler()
	{
		expanded = !expanded;
		chatBoxBackground.bottomAnchor.absolute = expanded ? chatBoxBottomMaximized : chatBoxBottomMinimized;

		string[] lines = textBox.text.Split('\n');

		if (expanded)
		{
			if (lines.Length < 40)
			{
				for (int i = lines.Length; i < 40; ++i)
				{
					textBox.text = "\n" + textBox.text;
				}
			}
		}
		else
		{
			int linecount = lines.Length;
			// limit to 10 lines
			if (linecount > 10)
			{
				// Stops at the first non-newline character, so real lines beyond 10 stay in place.
				while (textBox.text != "" && textBox.text[0] == '\n' && linecount > 10)
				{
					textBox.text = textBox.text.Substring(1);
					--linecount;
				}
			}
		}

		// scroll to the bottom
		scrollbar.value = 1f;

		// The toggle sprite shows the opposite of the current state, for example the contract icon
		// while expanded.
		toggleSprite.spriteName = expanded ? spriteNameContracted : spriteNameExpanded;
		toggleSprite.height = expanded ? contractedHeight : expandedHeight;
	}

	public static void ProcessStaticChatSpeech(string message, ChatMessageType type)
	{
		if (instance == null)
		{
			Q.Add(new KeyValuePair<string, ChatMessageType>(message, type));
		}
		else
		{
			instance.ProcessChatSpeech(message, type);
		}
	}

	/// <summary>
	/// Types with no case below (statement, shout, question, exclamation, command, mute) take the
	/// default branch, which keeps the initial start tag.
	/// </summary>
	public void ProcessChatSpeech(string message, ChatMessageType type, bool init=false)
	{
		string startColor = "[FFFFFF]";
		string endColor = "[-]";
		string supportivemsg = "Oops. That may not be a good thing to say.";
		//mark red because of vulgar message
		if (message.Equals(supportivemsg))
			type = ChatMessageType.error;

		switch (type)
		{
			case ChatMessageType.combat_miss:
				startColor = "[C8FBFC]";
				endColor = "[-]";
				break;
			case ChatMessageType.combat_hit:
				startColor = "[FCC8C8]";
				endColor = "[-]";
				break;
			case ChatMessageType.use_item:
				startColor = "[C8FCCF]";
				endColor = "[-]";
				break;
			case ChatMessageType.announcement:
				startColor = "";
				endColor = "";
				break;
			case ChatMessageType.emote:
				startColor = "[FDB965][b]";
				endColor = "[/b][-]";
				break;
			case ChatMessageType.error:
				startColor = "[FF8080][b]";
				endColor = "[/b][-]";
				// Error lines also reopen the input bar so the user can retry.
				ShowChatInput();
				break;
			default:
				endColor = "";
				//Doing some regex so colour codes aren't mangled together.
				var regex = new Regex(@"\[.\]");
				// Single-character tags such as [b] get a matching closer, so "[b]hi" gains
				// "[/b]"; "[-]" and other letters add nothing.
				var matches = regex.Matches(message);
				foreach (Match match in matches)
				{
					char key = match.Value[1];
					switch (key)
					{
						case '-':
							break;
						case 'b':
						case 'i':
						case 's':
						case 'u':
							string closure = match.Value;
							closure = closure.Insert(1, "/");
							endColor += closure;
							break;
						default:
							break;
					}
				}
				// Each bracketed four-character group adds one "[-]" whatever it contains, so two
				// such groups add "[-][-]".
				regex = new Regex(@"\[....\]");
				matches = regex.Matches(message);
				foreach (Match match in matches)
				{
					match.ToString();
					string closure = "[-]";
					endColor += closure;
				}
				// Closers go before the last double quote so they close inside the quoted speech:
				// `x says "[b]hi"` becomes `x says "[b]hi[/b]"`. endColor is then emptied so they
				// are not appended a second time.
				if (message.LastIndexOf("\"") != -1)
				{
					message = message.Insert(message.LastIndexOf("\""), endColor);
					endColor = "";
				}
				break;
		}
		message = startColor + message + endColor;
		message.Replace("\n", "");
		// Every message is prefixed with a newline, so the label text starts with '\n'. The
		// culling below relies on this shape.
		textBox.text = textBox.text + "\n" + message;

		ChatMessage cMessage;
		cMessage.message = message;
		cMessage.type = type;
		chatMessages.Add(cMessage);


		if (chatMessages.Count >= maxChatLines)
		{
			// cull any newlines at the beginning
			while (textBox.text.Length > 1 && textBox.text[0] == '\n')
			{
				textBox.text = textBox.text.Substring(1);
			}
			chatMessages.RemoveAt(0);
			// remove up to the first newline
			textBox.text = textBox.text.Substring(textBox.text.IndexOf('\n') + 1);
		}


		// Auto-scrolls only if the view was already near the bottom, so a user reading older lines
		// keeps their position.
		if (scrollbar.value >= 0.95f)
		{
			scrollbar.value = 1f;
		}
		scrollView.UpdatePosition();
	}

	public void SubmitChatCommand(string message)
	{
		// Empty input returns before any send or tracking.
		if(message == "")
		{
			return;
		}

		// remove newlines
		message = message.Replace("\r\n", "");
		message = message.Replace("\n", "");
		message = message.Replace("\r", "");

		//Set so redo message can redal this message.
		LastSubmittedChatMessage = message;

		if (message[0] == '/')
		{
			// parse the chat command
			string command = message.IndexOf(' ') != -1 ? message.Substring(0, message.IndexOf(' ')) : message;
			command = command.ToLower();
			Debug.Log("Attempting command: " + command);

			string playerName = myPlayerName;
			string otherPlayerName = selectedPlayerName;

			// look for a user
			User targetUser = selectedPlayerUser;

			Debug.Log("target user: " + targetUser);

			if (targetUser == null)
			{
				if (command.Length == message.Length)
				{
					// command has no parameters
					otherPlayerName = "";
				}
				else
				{
					// The remainder after the command and one space, trimmed of spaces; "/wave
					// bob " gives "bob".
					string targetName = message.Substring(command.Length + 1);
					// trim spaces
					targetName = targetName.Trim(' ');
					Debug.Log("looking for user " + targetName);

					// iterate over all occupants of current room
					foreach (User user in Singleton<GameCore>.Instance.SmartFox.JoinedRooms[0].UserList)
					{
						if (user.Name != Singleton<GameCore>.Instance.SmartFox.MySelf.Name)
						{
							string name = UIPlayerInfoPanel.GetDisplayableCharacterName(user);
							Debug.Log("user is in room: " + name);
							// case insensitive compare
							if (name.ToUpper().IndexOf(targetName.ToUpper()) != -1)
							{
								targetUser = user;
								Debug.Log("User is target user: " + name);
							}
						}
					}

					if (targetUser != null)
					{
						// The target's display name, not its login name, goes into the emote
						// string.
						otherPlayerName = UIPlayerInfoPanel.GetDisplayableCharacterName(targetUser);
					}
					else
					{
						otherPlayerName = "";
					}
				}
			}

			// handle valid commands
			if (command == "/announce")
			{
				ISFSObject data = new SFSObject();
				// The text after the command, trimmed of spaces, is sent as MESSAGE.
				data.PutUtfString("MESSAGE", message.Substring(command.Length).Trim(' '));
				ProcessChatSpeech("You must be a moderator to announce messages.", ChatMessageType.announcement);

				Singleton<GameCore>.Instance.SmartFox.Send(new ExtensionRequest("CHAT_ANNOUNCEMENT", data));
				return;
			}
			else if (command == "/mute")
			{
				// Picks the notice by whether a name was typed at all or a typed name matched no
				// one.
				if (targetUser == null)
				{
					if (command.Length == message.Length)
					{
						UIGamePanelManager.Instance.Show<GenericNotificationPanel>().Populate("Mute", "Select or type a target to mute.");
					}
					else
					{
						UIGamePanelManager.Instance.Show<GenericNotificationPanel>().Populate("Mute", "Mute target not found. Please try again.");
					}
				}
				else
				{
					Debug.Log("MUTING " + targetUser.Name);

					bool mute = false;
					// The local user's "mute" variable is a string searched for the target's name.
					// CONTROL sends the opposite of the current state, so the command toggles.
					if (ExplorableRoomLogic.instance.localPlayer.user.ContainsVariable("mute"))
					{
						mute = (ExplorableRoomLogic.instance.localPlayer.user.GetVariable("mute").GetStringValue()).Contains(targetUser.Name);
					}

					Debug.Log("Currently: " + mute);

					ISFSObject data = new SFSObject();
					data.PutUtfString("USERNAME", targetUser.Name);
					data.PutBool("CONTROL", !mute);

					Singleton<GameCore>.Instance.SmartFox.Send(new ExtensionRequest("MUTE_USER", data));
					ProcessChatSpeech("Player " + (mute ? "unmuted" : "muted")  + ".", ChatMessageType.mute);
				}
				return;
			}
			else if(command == "/stats")
			{
				// Uses the error type, which also opens the input bar.
				ProcessChatSpeech(StatsManager.Instance.GetAllStatsPretty(), ChatMessageType.error);
				return;
			}
			else if (emotes.ContainsKey(command))
			{
				// Premium emotes are refused locally for non-subscribers with an error line.
				if (emotes[command].status == "Premium" && !Singleton<PermissionManager>.Instance.IsSubscriber())
				{
					message = command + " is a premium emote, you must be a subscriber to use it.";
					ProcessChatSpeech(message, ChatMessageType.error);

				}
				else
				{
					// emote the message
					message = "EMO:" + command.Substring(1) + " /" + playerName + "/ /" + otherPlayerName + "/";

					// The sent string has the form "EMO:" plus the command without its slash, then
					// " /player/ /target/": Ann waving at Bob gives "EMO:wave /Ann/ /Bob/", and
					// with no target the last field is empty, "//".
					Singleton<GameCore>.Instance.SendChat(message);
				}
			}
			else
			{
				message = "Oops! " + command + " is not recognized, did you spell that correctly?";
				ProcessChatSpeech(message, ChatMessageType.error);
			}
		}
		else
		{
			// send the chat
			ISFSObject data = new SFSObject();
			// Plain text goes straight to the server; nothing is added to the label here.
			data.PutUtfString("MESSAGE", message);
			Singleton<GameCore>.Instance.SmartFox.Send(new ExtensionRequest("CHAT_MESSAGE", data));
		}

		// Reached by plain chat, emotes and unrecognized commands; announce, mute and stats return
		// earlier. The tracked message is the rewritten one, such as the EMO string or the error
		// text.
		Plist eventValues = new Plist();
		eventValues.Add("message", message);
		Log.TrackEvent("Chat", eventValues);
	}
}
