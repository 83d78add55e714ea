/// <summary>
/// AetherlightMessage extensions.
/// </summary>
/// 


public static class AetherlightMessageExtensions {
	/// <summary>
	/// The button labels below are constants, except QuitButtonText, which is a static field and so
	/// can be reassigned at runtime.
	/// </summary>
	public const string BackTransitionButtonText = "Back";
	public const string ReconnectButtonText = "Retry";
	public static string QuitButtonText = "Logout";
	public const string RequestSupportButtonText = "Need Support?";
	public const string ConnectButtonText = "Connect";
	/// <summary>
	/// ToFormattedMessage appends this on a new line for MajorError messages.
	/// </summary>
	public const string AdditionalSupportMessage = "For additional support, please visit www.support.example.";
	
	/// <summary>
	/// Maps each message to its player-facing text, and any value not listed gets the generic
	/// unknown-error text.
	/// </summary>
	static public string ToMessage(this AetherlightMessage m) {
		switch (m) {
		case AetherlightMessage.NoChatUnverified:
			return "You can't chat until your account is verified. Please verify your account by following instructions we have sent via email.";
		case AetherlightMessage.NoChatByModerator:
			return "Your ability to chat has been disabled by a moderator. Please refer to our community guidelines.";
		case AetherlightMessage.NoChatByParent:
			return "Your ability to chat has been disabled.";
		case AetherlightMessage.InvalidChatCommand:
			return "That command was not recognized. Please enter a valid command.";

		case AetherlightMessage.FeedbackTooShort:
			return "Your message was too short, please try telling us more.";
		case AetherlightMessage.SentFeedback:
			return "You've helped make Aethasia a better place!";

		case AetherlightMessage.ResetAccountNotice:
			return "A lot of things have changed in Aethasia and we have had to reset your character so you can discover and enjoy them. Have fun!";

		case AetherlightMessage.FailedTransition:
			return "That area isn't available right now. Sorry about that.";
		case AetherlightMessage.UnenterableBattle:
			return "You can't help with that fight. Sorry about that.";
		case AetherlightMessage.IdleTimeout:
			return "Looks like you stopped playing for a while there. Please reconnect.";

		case AetherlightMessage.SmartFoxForbidden:
			return "You can't connect to our server.";
		case AetherlightMessage.SmartFoxMaintenance:
			return "We're winding the springs on our server. Try again later.";
		case AetherlightMessage.SmartFoxCantConnect:
			return "The game can't connect to our server for some reason.";
		case AetherlightMessage.NoNetwork:
			return "The game can't connect. Have you checked your internet for fog?";

		default:
			return "Encountered unknown error.";
		}
	}

	/// <summary>
	/// Severity comes from the enum's numeric value, and the bands are checked highest first: 8500
	/// gives MajorError, 4000 gives MinorError, 2500 gives Warning and 1999 gives Info.
	/// </summary>
	static public AetherlightMessageType ToMessageType(this AetherlightMessage m) {
		var code = (int) m;
		if (code >= 8000) {
			return(AetherlightMessageType.MajorError);
		} else if (code >= 4000) {
			return(AetherlightMessageType.MinorError);
		} else if (code >= 2000) {
			return(AetherlightMessageType.Warning);
		} else {
			return(AetherlightMessageType.Info);
		}
	}

	/// <summary>
	/// Only MajorError asks for the extra support line.
	/// </summary>
	static public bool RequiresAdditionalSupport(this AetherlightMessageType t) {
		return(t == AetherlightMessageType.MajorError);
	}

	/// <summary>
	/// Builds the body text, then adds a newline and AdditionalSupportMessage when the severity
	/// requires support; a message numbered 8000 or higher therefore ends with the support
	/// sentence.
	/// </summary>
	static public string ToFormattedMessage(this AetherlightMessage m) {
		var s = FormatMessage(ToMessage (m));
		if (ToMessageType (m).RequiresAdditionalSupport ()) {
			s += string.Format("\n{0}", AdditionalSupportMessage);
		}
		return(s);
	}

	/// <summary>
	/// Returns the text unchanged, so the shown message equals ToMessage's output.
	/// </summary>
	static public string FormatMessage(string message) {
		return(message);
	}

	/// <summary>
	/// Explicit cases choose the title first; any other message falls back to its severity, giving
	/// "Uhoh" for warnings and errors and "Hey there" for info.
	/// </summary>
	static public string ToTitleText(this AetherlightMessage e) {
		switch (e) {
		case AetherlightMessage.SentFeedback:
			return "Thanks";
			
		case AetherlightMessage.FeedbackTooShort:
		case AetherlightMessage.NoChatUnverified:
		case AetherlightMessage.NoChatByModerator:
		case AetherlightMessage.NoChatByParent:
		case AetherlightMessage.SmartFoxForbidden:
		case AetherlightMessage.SmartFoxMaintenance:
			return "Sorry";
			
		case AetherlightMessage.ResetAccountNotice:
			return "Attention";

		default:
			var t = e.ToMessageType();
			if (t == AetherlightMessageType.MinorError ||
			    t == AetherlightMessageType.MajorError ||
			    t == AetherlightMessageType.Warning) {
				return "Uhoh";
			}
			return "Hey there";
		}
	}

	/// <summary>
	/// The label matches what the dialog leads to: Back for a failed area change, Connect after
	/// idling, Retry for connection loss, Logout during maintenance, and "Ok" for everything else.
	/// </summary>
	static public string ToConfirmationButtonText(this AetherlightMessage e) {
		switch (e) {
		case AetherlightMessage.FailedTransition:
		case AetherlightMessage.UnenterableBattle:
			return(BackTransitionButtonText);
			
		case AetherlightMessage.IdleTimeout:
			return(ConnectButtonText);
			
		case AetherlightMessage.SmartFoxCantConnect:
		case AetherlightMessage.NoNetwork:
			return(ReconnectButtonText);
			
		case AetherlightMessage.SmartFoxMaintenance:
			return(QuitButtonText);
			
		default:
			return("Ok");
		}
	}
}
