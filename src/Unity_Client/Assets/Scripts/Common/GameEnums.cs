/*
 * Game-wide enumerations covering messages, mechanics, connection state, HUD, panels and room
 * transitions.
 */
using System;

/// <summary>
/// The values are explicit and not sequential, so a cast from an unlisted integer gives an unnamed
/// value rather than an error.
/// </summary>
public enum AetherlightMessage
{
	NoChatUnverified = 1080,
	NoChatByModerator = 1081,
	NoChatByParent = 1082,
	InvalidChatCommand = 1086,
	FeedbackTooShort = 1043,
	SentFeedback = 1023,
	ResetAccountNotice = 1034,
	FailedTransition = 4025,
	UnenterableBattle = 4046,
	IdleTimeout = 4013,
	SmartFoxForbidden = 8030,
	SmartFoxCantConnect = 8031,
	SmartFoxMaintenance = 8034,
	NoNetwork = 8042,
}

/// <summary>
/// The members are ordered by increasing number from Info to MajorError.
/// </summary>
public enum AetherlightMessageType
{
	Info = 0,
	Warning = 1,
	MinorError = 2,
	MajorError = 3,
}

public enum AssignmentState
{
	CorrectlyAssigned = 0,
	UntestedAssignment = 1,
	IncorrectlyAssigned = 2,
}

public enum CollisionType
{
	FloorCollision = 0,
	PicketCollision = 1,
}

public enum CraftableTypes
{
	Hat = 0,
	Head = 1,
	Useable = 2,
	Functional = 3,
	Mask = 4,
	Hammer = 5,
	Gauntlet = 6,
	Dueling = 7,
	Rifle = 8,
	Pistol = 9,
}

/// <summary>
/// None = 0, so a default EpisodeCode is None.
/// </summary>
public enum EpisodeCode
{
	None = 0,
	EP00 = 1,
	EP01_A = 2,
	EP01_B = 3,
	EP02_A = 4,
	EP02_B = 5,
	EP03 = 6,
	EP04 = 7,
}

/// <summary>
/// None = 0 is the default value.
/// </summary>
public enum GameMechanic
{
	None = 0,
	Aether = 1,
	Telegraph = 2,
	RP = 3,
	Map = 4,
	Academy = 5,
	Crafting = 6,
	CraftingRecipes = 7,
	Wardrobe = 8,
	CodeRedemption = 9,
	GlobalFog = 10,
	PostmansJournal = 11,
	OutOfCombatItem = 12,
}

/// <summary>
/// The members are numbered contiguously from 0 to 11.
/// </summary>
public enum GameStatus
{
	StartingUp = 0,
	Disconnected = 1,
	Connecting = 2,
	Connected = 3,
	LoggingIn = 4,
	LoggedIn = 5,
	ChangingRooms = 6,
	FailedToConnect = 7,
	NeedsUpdate = 8,
	ActivationRequired = 9,
	Ready = 10,
	ConnectingToTribeAcademy = 11,
}

/// <summary>
/// 6 has no member, so these values cannot be used as a contiguous index.
/// </summary>
public enum HUDElement
{
	None = 0,
	Communicator = 1,
	MenuItems = 2,
	QuestIcons = 3,
	InventoryBar = 4,
	Aether = 5,
	Map = 7,
	Crafting = 8,
	Settings = 9,
	Wardrobe = 10,
	MenuButton = 11,
	Acadamy = 12,
	RP = 13,
	FeedbackButton = 14,
	LevelTransitionCount = 15,
	EmoteButton = 16,
	ChatButton = 17,
	ChatBox = 18,
}

/// <summary>
/// Hidden is one of the modes, numbered 6.
/// </summary>
public enum HUDMode
{
	Explorable = 0,
	Battle = 1,
	Crafting = 2,
	ResistanceAcademy = 3,
	Customization = 4,
	MissionBoard = 5,
	Hidden = 6,
	Map = 7,
	QuestViewer = 8,
}

/// <summary>
/// DontLeaveAnyRoom is 0 and is the default value.
/// </summary>
public enum LeaveRoomMode
{
	DontLeaveAnyRoom = 0,
	LeaveAllRooms = 1,
	LeaveLastEnteredRoom = 2,
	LeaveAllButLastEnteredRoom = 3,
}

/// <summary>
/// DONT_REQUIRE_LISTENER is 0 and is the default value.
/// </summary>
public enum MessengerMode
{
	DONT_REQUIRE_LISTENER = 0,
	REQUIRE_LISTENER = 1,
}

public enum PageType
{
	Login = 0,
	AccessKey = 1,
	Customize = 2,
	AgeCheck = 3,
	Signup = 4,
	ForgotPassword = 5,
	Activate = 6,
	CharacterSelect = 7,
}

/// <summary>
/// Marked obsolete in favour of panel class types. The values skip numbers and are not in ascending
/// order (Menu = 36 follows RABibleReader = 42), so nothing should rely on a range or on numeric
/// order.
/// </summary>
[Obsolete("Use a panel's class type instead, only use this where absolutely necessary (eg. specifying panel type in an inspector)")]
public enum PanelType
{
	Crafting = 0,
	Options = 2,
	Settings = 3,
	ItemGet = 4,
	ItemGetSmall = 5,
	Map = 7,
	BattleWin = 10,
	BattleLose = 11,
	BattleEnemyInfo = 12,
	BattleWeaponInfo = 13,
	BattlePlayerInfo = 14,
	Dialog = 16,
	BattleUI = 17,
	GenericNotification = 19,
	Banter = 20,
	ItemDescription = 21,
	LevelUp = 22,
	SideQuest = 23,
	SideQuestComplete = 24,
	Feedback = 25,
	ChatInputPanel = 26,
	GetMembership = 27,
	Store = 28,
	Payment = 29,
	PaymentFeedback = 30,
	NpcIntroSplash = 31,
	RAComparisonEnginePanel = 33,
	RAActivityCompletePanel = 34,
	RAActionLearningPanel = 35,
	RALearningMachinePanel = 41,
	RABibleReader = 42,
	Menu = 36,
	CustomizationPanel = 37,
	RecipeBoard = 39,
	MissionBoard = 40,
	PlayerInfoPanel = 43,
	ChangeServerPanel = 44,
	GenericConfirmation = 45,
	AccountActivation = 46,
	RAFictionEnginePanel = 47,
	RAPostmansJournalPanel = 48,
	RAThemeMachinePanel = 49,
	RACallToActionPanel = 50,
	EpisodeTeaser = 51,
	EpisodePaywall = 53,
	EpisodeTransition = 54,
	OverworldSpinner = 56,
}

/// <summary>
/// Enter is 0 and is the default value.
/// </summary>
public enum ProximityType
{
	Enter = 0,
	Exit = 1,
	Stay = 2,
}

public enum StoreType
{
	Web = 0,
	Game = 1,
}

/// <summary>
/// GoToStartRoom is 0 and is the default value.
/// </summary>
public enum TransitionRoomMode
{
	GoToStartRoom = 0,
	GoToReturnRoom = 1,
	StayInCurrentRoom = 2,
	GoToQuickstartRoom = 3,
}
