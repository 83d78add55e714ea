/*
 * Client-side battle data built from SmartFoxServer payloads: combatant state for non-playable and
 * playable fighters, mob data, move definitions, a key/value parameter parser, and the records
 * that replay a resolved move. Combatant states are built once from a server object and then
 * refreshed through Update, which reports whether any tracked value changed. The move definitions
 * read and write their own attributes and action lists through overrides of the base XML hooks. A
 * MoveRecord groups hit records by hit number and status-effect records by effect type. After
 * SetEventHandlers, its Trigger methods hand each record to a callback and mark it used so it
 * fires once, and TriggerRemainingEvents passes on whatever was never triggered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avatar;
using Battle;
using InteractionSystem.Manager;
using Tutorial;
using UI;
using UI.Battle;
using UnityEngine;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

namespace Battle
{
    /// <summary>
    /// A <see cref="BaseCombatantState"/> type that represents the non-playable class of combatant
    /// </summary>
    public sealed class NonPlayableCombatantState : BaseCombatantState
    {
        /// <summary>
        /// Payload key for the ally flag, read by both the constructor and TryGetIsAlly.
        /// </summary>
        private const string IsAllyKey = "isAlly";

        public readonly string NpcKey;
        public readonly bool IsAlly;

        /// <summary>
        /// Parsed from the XML string under "behaviour"; a string that cannot be parsed makes
        /// construction fail.
        /// </summary>
        public readonly NpcBehaviourDefn Behaviour;
        public readonly string Tags;

        public int CurrentCharge { get; private set; }
        public int TotalCharge { get; private set; }

        public int Armour { get; private set; }
        public int Dodge { get; private set; }

        public bool HasRage { get; private set; }

        /// <summary>
        /// Speech lines keyed by zero-based round id; filled only in the constructor and read
        /// through GetSpeech.
        /// </summary>
        private Dictionary<int, string> speech = new Dictionary<int, string>();

        /// <summary>
        /// Identity fields are read only when obj is present, then Update runs with All so health,
        /// charge, armour, dodge and rage start from the same payload. With a null obj only
        /// base.Update does anything and every field keeps its default.
        /// </summary>
        public NonPlayableCombatantState(ISFSObject obj) : base()
        {
            if (obj != null)
            {
                int combatantId;
                // The returned flag is not checked; the id is used as read.
                TryGetCombatantId(obj, out combatantId);

                bool isAlly = obj.ContainsKey(IsAllyKey) && obj.GetBool(IsAllyKey);

                CombatantId = combatantId;
                // A missing name falls back by side: allies get an empty string, enemies get
                // "Automaton".
                Name = obj.ContainsKey("name") ? obj.GetUtfString("name") : isAlly ? "" : "Automaton" ;

                NpcKey = obj.GetUtfString("npcKey");
                IsAlly = isAlly;
                Tags = obj.GetUtfString("tags");
                try
                {
                    Behaviour = BaseBehaviourDefn.FromXml<NpcBehaviourDefn>(Xml.XMLNodeHandler.convert(obj.GetUtfString("behaviour")));
                }
                catch (Exception e)
                {
                    // The error is logged with the npc key and rethrown, so a bad behaviour string
                    // aborts building the whole state.
                    Debug.LogError("[NonPlayableCombatantState] Failed to parse battle behaviour for npc " + NpcKey + ", has it been setup correctly in Articy?");
                    throw e;
                }

                //A0-6062: parse speeches
                if (obj.ContainsKey("speech"))
                {
                    var speeches = obj.GetSFSArray("speech");
                    for (int i = 0; i < speeches.Size(); ++i)
                    {
                        XMLNode speechNode = Xml.XMLNodeHandler.convert(speeches.GetUtfString(i));
                        if (speechNode != null)
                        {
                            // The payload's turn attribute is one-based and rounds here are
                            // zero-based, so turn 3 is stored under round 2. A node without turn
                            // reads as 0 and lands under -1, and a repeated turn overwrites the
                            // earlier line.
                            int roundId = speechNode.GetInteger("turn", 0) - 1;
                            speech[roundId] = speechNode.Text;
                        }

                    }
                }
            }

            Update(obj, UpdateType.All);
        }

        /// <summary>
        /// Runs the base update first, then sets NPC fields on top and ORs their change flags into
        /// its result. HealthOnly touches only health; All also refreshes charge, armour, dodge and
        /// rage.
        /// </summary>
        public override bool Update(ISFSObject obj, UpdateType updateType)
        {
            bool updated = base.Update(obj, updateType);

            if (obj != null)
            {
                if (updateType == UpdateType.HealthOnly || updateType == UpdateType.All)
                {
                    int curHp = CurrentHealth;
                    // A missing health key resets the value to 25 instead of keeping the old one,
                    // so such a payload counts as a change whenever health was anything else.
                    CurrentHealth = obj.ContainsKey(CurHpKey) ? obj.GetInt(CurHpKey) : 25;
                    if (curHp != CurrentHealth)
                    {
                        updated = true;
                    }

                    int maxHp = MaxHealth;
                    MaxHealth = obj.ContainsKey(MaxHpKey) ? obj.GetInt(MaxHpKey) : 25;
                    if (maxHp != MaxHealth)
                    {
                        updated = true;
                    }
                }

                if (updateType == UpdateType.All)
                {
                    // Each field is captured before being overwritten so the single comparison
                    // below can tell whether anything moved.
                    int curCha = CurrentCharge;
                    CurrentCharge = obj.ContainsKey("curCha") ? obj.GetInt("curCha") : 0;

                    int totCha = TotalCharge;
                    TotalCharge = obj.ContainsKey("totCha") ? obj.GetInt("totCha") : 0;

                    int armour = Armour;
                    // -1 for armour or dodge marks the stat as absent from the payload.
                    Armour = obj.ContainsKey("armour") ? obj.GetInt("armour") : -1;

                    int dodge = Dodge;
                    Dodge = obj.ContainsKey("dodge") ? obj.GetInt("dodge") : -1;

                    bool hasRage = HasRage;
                    HasRage = obj.ContainsKey("hasRage") ? obj.GetBool("hasRage") : false;

                    if (curCha != CurrentCharge || totCha != TotalCharge || armour != Armour || dodge != Dodge || hasRage != HasRage)
                    //Also check for hasRage to enable retaliate button 
                    {
                        updated = true;
                    }
                }
            }

            return updated;
        }

        /// <summary>
        /// Returns null for rounds with no scripted line, so callers must check before showing it.
        /// </summary>
        public string GetSpeech(int roundId)
        {
            if (!speech.ContainsKey(roundId))
                return null;
            return speech[roundId];
        }

        /// <summary>
        /// Returns false when obj is null, leaving id at -1, or when the payload itself carries -1.
        /// </summary>
        public static bool TryGetCombatantId(ISFSObject obj, out int id)
        {
            id = -1;
            if (obj != null)
            {
                id = obj.GetInt(CombatantIdKey);
            }
            return id != -1;
        }

        /// <summary>
        /// Reports whether the flag was present. When obj is null or lacks the key it returns false
        /// and isAlly stays true, so callers should check the result before trusting the value.
        /// </summary>
        public static bool TryGetIsAlly(ISFSObject obj, out bool isAlly)
        {
            isAlly = true;
            if (obj == null || !obj.ContainsKey(IsAllyKey)) return false;
            isAlly = obj.GetBool(IsAllyKey);
            return true;
        }
    }

    /// <summary>
    /// A <see cref="BaseCombatantState"/> type that represents the playable class of combatant
    /// </summary>
    public sealed class PlayableCombatantState : BaseCombatantState
    {
        /// <summary>
        /// Key of the equipped weapon from "curWpn"; null when the payload omits it.
        /// </summary>
        public string CurrentWeaponKey { get; private set; }

        public readonly string AvatarXml;
        public readonly int CurrentLevel;
        public readonly StatsManager.Profession CurrentProfession;

        /// <summary>
        /// Identity, avatar, level and profession come from the user's variables through
        /// BattleLogicContext, then Update fills health and weapon from obj. Avatar and level keep
        /// their defaults when their variables are missing, while profession falls back to None
        /// explicitly.
        /// </summary>
        public PlayableCombatantState(User u, ISFSObject obj) : base()
        {
            if (u != null)
            {
                int combatantId;
                TryGetCombatantId(u, out combatantId);

                CombatantId = combatantId;
                Name = UIPlayerInfoPanel.GetDisplayableCharacterName(u);

                UserVariable uv;
                if (BattleLogicContext.TryGetUserVariable("avatar", u, out uv))
                {
                    AvatarXml = uv.GetStringValue();
                }

                if (BattleLogicContext.TryGetUserVariable("level", u, out uv))
                {
                    CurrentLevel = uv.GetIntValue();
                }

                if (BattleLogicContext.TryGetUserVariable("profession", u, out uv))
                {
                    CurrentProfession = (StatsManager.Profession) uv.GetIntValue();
                }
                else
                {
                    CurrentProfession = StatsManager.Profession.None;
                }
            }

            Update(obj, UpdateType.All);
        }

        /// <summary>
        /// Builds a state from avatar XML alone, with a fixed name and id. Update is not called, so
        /// health and weapon keep their defaults.
        /// </summary>
        public PlayableCombatantState(string avatarXml)
        {
            Name = "Robin";
            CombatantId = 9000;
            AvatarXml = avatarXml;
        }

        /// <summary>
        /// Follows the NPC pattern: base update first, then health for HealthOnly or All, and the
        /// weapon only for All.
        /// </summary>
        public override bool Update(ISFSObject obj, UpdateType updateType)
        {
            bool updated = base.Update(obj, updateType);

            if (obj != null)
            {
                if (updateType == UpdateType.HealthOnly || updateType == UpdateType.All)
                {
                    int maxHp = MaxHealth;
                    // MaxHealth is read before CurrentHealth because a missing current value
                    // defaults to the new maximum: with max 120 and no current key, current
                    // becomes 120. A missing max defaults to 100.
                    MaxHealth = obj.ContainsKey(MaxHpKey) ? obj.GetInt(MaxHpKey) : 100;

                    int curHp = CurrentHealth;
                    CurrentHealth = obj.ContainsKey(CurHpKey) ? obj.GetInt(CurHpKey) : MaxHealth;

                    if (curHp != CurrentHealth)
                    {
                        updated = true;
                    }

                    if (maxHp != MaxHealth)
                    {
                        updated = true;
                    }
                }

                if (updateType == UpdateType.All)
                {
                    string currentWeaponKey = CurrentWeaponKey;
                    CurrentWeaponKey = obj.ContainsKey("curWpn") ? obj.GetUtfString("curWpn") : null;
                    // Strings compare by value, so a change from one weapon key to null, or back,
                    // counts as an update.
                    if (currentWeaponKey != CurrentWeaponKey)
                    {
                        updated = true;
                    }
                }
            }

            return updated;
        }

        /// <summary>
        /// Returns false when the user has no combatantId variable or it holds -1; id is -1 in both
        /// cases.
        /// </summary>
        public static bool TryGetCombatantId(User u, out int id)
        {
            id = -1;
            UserVariable uv;
            if (!BattleLogicContext.TryGetUserVariable("combatantId", u, out uv))
            {
                return false;
            }
            id = uv.GetIntValue();
            return id != -1;
        }

        /// <summary>
        /// Checks the key before reading, so a payload without an id yields -1 and false.
        /// </summary>
        public static bool TryGetCombatantId(ISFSObject obj, out int id)
        {
            id = -1;
            if (obj != null)
            {
                id = obj.ContainsKey(CombatantIdKey) ? obj.GetInt(CombatantIdKey) : -1;
            }
            return id != -1;
        }
    }

    /// <summary>
    /// Contains the mob data for a battle
    /// </summary>
    public struct MobData
    {
        private const string LastBattleMobPrefKey = "LAST_BATTLE_MOB_KEY";
        private const string LastBattleResultPrefKey = "LAST_BATTLE_RESULT";

        public readonly string Name;
        public readonly string Key;
        public readonly string TypeKey;
        public readonly string RoomKey;

        /// <summary>
        /// Path and target states of a scene prop changed after the battle; either state may be
        /// empty.
        /// </summary>
        private readonly string PropPath;
        private readonly string PropStateOnWin;
        private readonly string PropStateOnLose;

        public MobData(string name, string key, string typeKey, string roomKey, string propPath, string propStateOnWin, string propStateOnLose)
        {
            Name = name;
            Key = key;
            TypeKey = typeKey;
            RoomKey = roomKey;

            PropPath = propPath;
            PropStateOnWin = propStateOnWin;
            PropStateOnLose = propStateOnLose;
        }

        /// <summary>
        /// Applies the state for the outcome through PropManager. Nothing happens when there is no
        /// prop path or the state for that outcome is empty, so a mob can change its prop on a win
        /// only, on a loss only, or on both.
        /// </summary>
        public void UpdateProp(bool won)
        {
            if (string.IsNullOrEmpty(PropPath))
            {
                return;
            }

            if (won)
            {
                if (!string.IsNullOrEmpty(PropStateOnWin))
                {
                    InteractionSystem.Manager.PropManager.Instance.UpdateProp(PropPath, PropStateOnWin);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(PropStateOnLose))
                {
                    InteractionSystem.Manager.PropManager.Instance.UpdateProp(PropPath, PropStateOnLose);
                }
            }
        }

        /// <summary>
        /// Includes the private prop fields, so the whole mob shows up in a log line.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Name={0}, Key={1}, TypeKey={2}, RoomKey={3}, PropPath={4}, PropStateOnWin={5}, PropStateOnLose={6}",
                Name, Key, TypeKey, RoomKey, PropPath, PropStateOnWin, PropStateOnLose);
        }
    }

    /// <summary>
    /// A definition for a random type move
    /// </summary>
    public class RandomMoveDefn : BaseMoveDefn
    {
        public const string Type = "ran";

        /// <summary>
        /// Actions keyed by their integer type code, each with an odds ratio read from "rat".
        /// </summary>
        public readonly Dictionary<int, Action> Actions = new Dictionary<int, Action>();

        /// <summary>
        /// Returns this <see cref="BaseMoveDefn"/> instance type as a string
        /// </summary>
        /// <returns>The string value of the <see cref="BaseMoveDefn"/> type</returns>
        public override string TypeAsString()
        {
            return Type;
        }

        public int Charge { get; set; }

        /// <summary>
        /// Reads the charge from "cha" after the base move attributes; 0 when absent.
        /// </summary>
        protected override void MoveFromXml(XMLNode moveNode)
        {
            base.MoveFromXml(moveNode);
            Charge = moveNode.GetInteger("cha", 0);
        }

        /// <summary>
        /// The base runs first; the null check guards only the charge attribute written here.
        /// </summary>
        protected override void MoveToXml(XMLNode moveNode)
        {
            base.MoveToXml(moveNode);
            if (moveNode == null) return;

            moveNode.SetAttribute("cha", Charge.ToString());
        }

        /// <summary>
        /// Nodes without a typ attribute (read as -1) are skipped, rat defaults to 1, and a
        /// repeated typ replaces the earlier action.
        /// </summary>
        protected override void ActionsFromXml(List<XMLNode> actionNodes)
        {
            base.ActionsFromXml(actionNodes);

            foreach (XMLNode actionNode in actionNodes)
            {
                int typ = actionNode.GetInteger("typ", -1);

                if (typ != -1)
                {
                    Actions[typ] = new Action(ActionInfo.FromXml(actionNode.GetFirstNodeOfType("info")), actionNode.GetInteger("rat", 1));
                }
            }
        }

        /// <summary>
        /// Appends one node per action after the base nodes, in dictionary enumeration order; a
        /// null base list is passed on as null.
        /// </summary>
        protected override List<XMLNode> ActionsToXml()
        {
            List<XMLNode> actions = base.ActionsToXml();
            if (actions == null) return null;

            foreach (KeyValuePair<int, Action> kvp in Actions)
            {
                actions.Add(ActionToXml(kvp.Key, kvp.Value));
            }

            return actions;
        }

        /// <summary>
        /// Writes the same typ and rat attributes that ActionsFromXml reads, so a definition
        /// survives a round trip.
        /// </summary>
        private static XMLNode ActionToXml(int type, Action a)
        {
            XMLNode action = CreateActionNode(a.Info);
            action.SetAttribute("typ", type.ToString());
            action.SetAttribute("rat", a.OddsRatio.ToString());

            return action;
        }

        public struct Action
        {
            public readonly ActionInfo Info;
            /// <summary>
            /// Relative weight of this action against the others in Actions, not a percentage.
            /// </summary>
            public readonly int OddsRatio;

            public Action(ActionInfo info, int oddsRatio)
            {
                Info = info;
                OddsRatio = oddsRatio;
            }
        }
    }

    /// <summary>
    /// A definition for a spinner type move
    /// </summary>
    public class SpinnerMoveDefn : BaseMoveDefn
    {
        public const string Type = "spn";

        /// <summary>
        /// Codes stored in each action's typ attribute for the normal, special and miss wedges.
        /// </summary>
        public const string NormalActionType = "N";
        public const string SpecialActionType = "S";
        public const string MissActionType = "M";

        /// <summary>
        /// Returns this <see cref="BaseMoveDefn"/> instance type as a string
        /// </summary>
        /// <returns>The string value of the <see cref="BaseMoveDefn"/> type</returns>
        public override string TypeAsString()
        {
            return Type;
        }

        public float BaseSpinnerSpeed { get; set; }

        /// <summary>
        /// Struct properties: an action absent from the XML keeps the default value, with null Info
        /// and a ratio of 0.
        /// </summary>
        public Action NormalAction { get; set; }
        public Action SpecialAction { get; set; }
        public Action MissAction { get; set; }

        protected override void MoveToXml(XMLNode moveNode)
        {
            base.MoveToXml(moveNode);
            if (moveNode == null) return;

            moveNode.SetAttribute("spd", BaseSpinnerSpeed.ToString());
        }

        protected override void MoveFromXml(XMLNode moveNode)
        {
            base.MoveFromXml(moveNode);
            if (moveNode == null) return;

            // Speed is read as a double and narrowed to float; 1 when the attribute is absent.
            BaseSpinnerSpeed = (float) moveNode.GetDouble("spd", 1f);
        }

        /// <summary>
        /// Builds an action for every node but keeps it only when typ is N, S or M. Other codes are
        /// dropped, and for a repeated code the last one wins.
        /// </summary>
        protected override void ActionsFromXml(List<XMLNode> actionNodes)
        {
            base.ActionsFromXml(actionNodes);

            foreach (XMLNode actionNode in actionNodes)
            {
                string typ = actionNode.GetAttribute("typ");
                Action action = new Action(ActionInfo.FromXml(actionNode.GetFirstNodeOfType("info")),
                    actionNode.GetInteger("rat", 1));

                switch (typ)
                {
                    case NormalActionType:
                        NormalAction = action;
                        break;
                    case SpecialActionType:
                        SpecialAction = action;
                        break;
                    case MissActionType:
                        MissAction = action;
                        break;
                }
            }
        }

        /// <summary>
        /// Writes all three actions after the base nodes, whether or not each was loaded from XML.
        /// </summary>
        protected override List<XMLNode> ActionsToXml()
        {
            List<XMLNode> actions = base.ActionsToXml();
            if (actions == null) return null;

            actions.Add(ActionToXml(NormalActionType, NormalAction));
            actions.Add(ActionToXml(SpecialActionType, SpecialAction));
            actions.Add(ActionToXml(MissActionType, MissAction));

            return actions;
        }

        private static XMLNode ActionToXml(string actionType, Action a)
        {
            XMLNode action = CreateActionNode(a.Info);
            action.SetAttribute("typ", actionType);
            action.SetAttribute("rat", a.WedgeRatio.ToString());

            return action;
        }

        /// <summary>
        /// Display names for the wedges; an unknown code gives null.
        /// </summary>
        private static string ActionTypeToActionName(string actionType)
        {
            switch (actionType)
            {
                case NormalActionType:
                    return "Normal";
                case SpecialActionType:
                    return "Special";
                case MissActionType:
                    return "Miss";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The argument order sets the wedge order on the wheel: special, then miss, then normal.
        /// </summary>
        public SpinnerData ToSpinnerData()
        {
            return new SpinnerData(BaseSpinnerSpeed, GetWedges(
                SpecialAction.WedgeRatio, MissAction.WedgeRatio, NormalAction.WedgeRatio));
        }

        /// <summary>
        /// Splits 360 degrees into consecutive wedges in proportion to each ratio. With special 1,
        /// miss 1 and normal 2 the sum is 4, giving special 0–90, miss 90–180 and normal 180–360. A
        /// zero ratio adds no wedge, but the angle still advances by zero, so the remaining wedges
        /// stay contiguous.
        /// </summary>
        public static List<SpinnerWedgeData> GetWedges(float ratioSpec, float ratioMiss, float ratioNorm)
        {
            float startAngle, endAngle;
            float ratioSum = ratioSpec + ratioMiss + ratioNorm;

            List<SpinnerWedgeData> wedges = new List<SpinnerWedgeData>();

            startAngle = 0f;
            endAngle = startAngle + (ratioSpec/ratioSum)*360f;
            if (ratioSpec > 0f)
                wedges.Add(new SpinnerWedgeData(SpecialActionType, ActionTypeToActionName(SpecialActionType),
                    startAngle, endAngle, ratioSpec, new Color32(255, 70, 9, 255)));

            startAngle = endAngle;
            endAngle = startAngle + (ratioMiss/ratioSum)*360f;
            // The miss wedge gets Color.clear, which is fully transparent; special and normal get
            // opaque colours.
            if (ratioMiss > 0f)
                wedges.Add(new SpinnerWedgeData(MissActionType, ActionTypeToActionName(MissActionType),
                    startAngle, endAngle, ratioMiss, Color.clear));

            startAngle = endAngle;
            endAngle = startAngle + (ratioNorm/ratioSum)*360f;
            if (ratioNorm > 0f)
                wedges.Add(new SpinnerWedgeData(NormalActionType, ActionTypeToActionName(NormalActionType),
                    startAngle, endAngle, ratioNorm, new Color32(255, 122, 56, 255)));

            return wedges;
        }

        public struct Action
        {
            public ActionInfo Info;
            /// <summary>
            /// Mutable, unlike RandomMoveDefn.Action; used as a relative wedge size.
            /// </summary>
            public int WedgeRatio;

            public Action(ActionInfo info, int wedgeRatio)
            {
                Info = info;
                WedgeRatio = wedgeRatio;
            }
        }
    }

    /// <summary>
    /// A definition for a Status Effect move
    /// </summary>
    public class StatusEffectMoveDefn : BaseMoveDefn
    {
        /// <summary>
        /// Type code returned by TypeAsString for status-effect moves.
        /// </summary>
        public const string Type = "sef";
        public const string EndOfRoundActionType = "eor";

        /// <summary>
        /// Returns this <see cref="BaseMoveDefn"/> instance type as a string
        /// </summary>
        /// <returns>The string value of the <see cref="BaseMoveDefn"/> type</returns>
        public override string TypeAsString()
        {
            return Type;
        }
    }
    /// <summary>
    /// (A0-6688) This class holds a key value structure to handle any custom parameters.
    /// </summary>
    public class ParameterCollection
    {
        /// <summary>
        /// Parameters are written as key=value pairs joined by commas, for example
        /// "speed=2,loop=true".
        /// </summary>
        private const char ParameterSeparator = ',';
        private const char KeyValueSeparator = '=';
        private Dictionary<string, string> parametersDic;
        public ParameterCollection()
        {
            parametersDic = new Dictionary<string, string>();
        }

        public bool HasKey(string key)
        {
            if (string.IsNullOrEmpty(key))
                return false;
            return parametersDic.ContainsKey(key);
        }

        /// <summary>
        /// The getter throws KeyNotFoundException for an unknown key, so check HasKey first; the
        /// setter adds or replaces.
        /// </summary>
        public string this[string key]
        {
            get { return parametersDic[key]; }
            set { parametersDic[key] = value; }
        }

        /// <summary>
        /// Merges pairs into the existing set without clearing it, so keys absent from the new
        /// string keep their values. The split drops empty tokens: "a=1,,b=2" gives a=1 and b=2. A
        /// token such as "c" or "=5" yields fewer than two parts and is skipped, and "d=1=2" keeps
        /// d=1. Returns true whenever any token exists, even if none of them parsed.
        /// </summary>
        public bool UpdateParameters(string parameters)
        {
            if (string.IsNullOrEmpty(parameters))
                return false;

            string[] parameterTokens = parameters.Split(new[] { ParameterSeparator }, StringSplitOptions.RemoveEmptyEntries);
            if (parameterTokens.Length == 0)
                return false;

            foreach (string param in parameterTokens)
            {
                string[] keyValueTokens = param.Split(new[] { KeyValueSeparator }, StringSplitOptions.RemoveEmptyEntries);
                if (keyValueTokens.Length < 2)
                    continue;
                parametersDic[keyValueTokens[0]] = keyValueTokens[1];
            }
            return true;
        }

        /// <summary>
        /// Emits each pair followed by a comma and then removes the trailing comma, so {a=1, b=2}
        /// becomes "a=1,b=2", in dictionary enumeration order. The early return for an empty set
        /// keeps Remove from running on an empty string.
        /// </summary>
        public override string ToString()
        {
            if (parametersDic.Count <= 0)
                return string.Empty;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            foreach (var param in parametersDic)
            {
                stringBuilder.AppendFormat("{0}{1}{2}{3}",
                   param.Key, KeyValueSeparator, param.Value, ParameterSeparator);
            }
            
            string parameterString = stringBuilder.ToString();
            return parameterString.Remove(parameterString.Length - 1, 1);
        }
    }

    /// <summary>
    /// A data type that contains all the info of a single hit exchange from a move
    /// </summary>
    public class HitRecord
    {
        /// <summary>
        /// The id of the target struck by this move
        /// </summary>
        public readonly int CombatantId;

        /// <summary>
        /// The damage dealt by this move
        /// </summary>
        public readonly Damage Damage;


        /// <summary>
        /// A string id for the particular type of damage involved. Used to control VFX
        /// </summary>
        public readonly string DamageType;

        /// <summary>
        /// A set of status effect types that were instantly activated on the hitter of this move (aka a local application of effect)
        /// </summary>
        public readonly IEnumerable<StatusEffectType> ActivatedStatusEffectsOnHitterCombatant;

        /// <summary>
        /// A set of status effect types that were instantly activated on the target of this move (aka a remote application of effect)
        /// </summary>
        public readonly IEnumerable<StatusEffectType> ActivatedStatusEffectsOnHitCombatant;

        /// <summary>
        /// A set of status effect types that were removed on the target of this move
        /// </summary>
        public readonly IEnumerable<StatusEffectType> RemovedStatusEffects;

        /// <summary>
        /// A set of status effect instances that are being added displayed on the hit combatant as an active effect
        /// </summary>
        public readonly IEnumerable<BaseStatusEffect> AddedStatusEffects;

        /// <summary>
        /// Set by MoveRecord once this record has been handed to a hit callback, so it is not
        /// delivered twice.
        /// </summary>
        public bool IsMarkedAsUsed { get; set; }

        /// <summary>
        /// Null effect lists are replaced with empty ones, so consumers can enumerate every
        /// collection without null checks.
        /// </summary>
        private HitRecord(int combatantId, Damage damage, string damageType, IEnumerable<StatusEffectType> activatedStatusEffectsOnHitterCombatant, IEnumerable<StatusEffectType> activatedStatusEffectsOnHitCombatant, IEnumerable<StatusEffectType> removedStatusEffects, IEnumerable<BaseStatusEffect> addedStatusEffects)
        {
            IsMarkedAsUsed = false;
            CombatantId = combatantId;
            Damage = damage;
            DamageType = damageType;
            ActivatedStatusEffectsOnHitterCombatant = activatedStatusEffectsOnHitterCombatant ?? new List<StatusEffectType>();
            ActivatedStatusEffectsOnHitCombatant = activatedStatusEffectsOnHitCombatant ?? new List<StatusEffectType>();
            RemovedStatusEffects = removedStatusEffects ?? new List<StatusEffectType>();
            AddedStatusEffects = addedStatusEffects ?? new List<BaseStatusEffect>();
        }

        /// <summary>
        /// Each optional array becomes a list of effect types parsed by name, and absent keys leave
        /// that list empty. The target id, damage string and damage type are read directly.
        /// </summary>
        public static HitRecord FromSFSObject(ISFSObject obj)
        {
            if (obj == null) return null;

            List<StatusEffectType> remoteActSEF = new List<StatusEffectType>();
            List<StatusEffectType> localActSEF = new List<StatusEffectType>();
            List<StatusEffectType> remSEF = new List<StatusEffectType>();
            List<BaseStatusEffect> sef = new List<BaseStatusEffect>();

            // "hitteractsefs" lists effects on the attacker and "hitactsefs" effects on the
            // target. The constructor takes the attacker list first, so the argument order at the
            // end must match.
            if (obj.ContainsKey("hitteractsefs"))
            {
                ISFSArray objSef = obj.GetSFSArray("hitteractsefs");
                for (int i = 0; i < objSef.Count; ++i)
                {
                    StatusEffectType sType = StringUtil.ParseEnum<StatusEffectType>(objSef.GetUtfString(i));
                    localActSEF.Add(sType);
                }
            }

            if (obj.ContainsKey("hitactsefs"))
            {
                ISFSArray objSef = obj.GetSFSArray("hitactsefs");
                for (int i = 0; i < objSef.Count; ++i)
                {
                    StatusEffectType sType = StringUtil.ParseEnum<StatusEffectType>(objSef.GetUtfString(i));
                    remoteActSEF.Add(sType);
                }
            }

            if (obj.ContainsKey("remsefs"))
            {
                ISFSArray objSef = obj.GetSFSArray("remsefs");
                for (int i = 0; i < objSef.Count; ++i)
                {
                    StatusEffectType sType = StringUtil.ParseEnum<StatusEffectType>(objSef.GetUtfString(i));
                    remSEF.Add(sType);
                }
            }

            if (obj.ContainsKey("sefs"))
            {
                ISFSArray objSef = obj.GetSFSArray("sefs");
                for (int i = 0; i < objSef.Count; ++i)
                {
                    // Full effect instances rather than type names, built from nested objects.
                    BaseStatusEffect bSef = BaseStatusEffect.FromSFSObject(objSef.GetSFSObject(i));
                    sef.Add(bSef);
                }
            }

            return new HitRecord(
                obj.GetInt("id"),
                Damage.FromString(obj.GetUtfString("dam")),
                obj.GetUtfString("type"),
                localActSEF,
                remoteActSEF,
                remSEF,
                sef);
        }
    }

    /// <summary>
    /// A data wrapper that contains all the hits linked to a specific HitNum
    /// </summary>
    public class HitRecordCollection
    {
        /// <summary>
        /// Position of this hit within the move; MoveRecord keys its collections by it.
        /// </summary>
        public readonly int HitNum;

        /// <summary>
        /// One record per target combatant.
        /// </summary>
        private Dictionary<int, HitRecord> records;
        public IEnumerable<HitRecord> Records { get { return records.Values; } }

        private HitRecordCollection(int hitNum, Dictionary<int, HitRecord> records)
        {
            HitNum = hitNum;
            this.records = records ?? new Dictionary<int, HitRecord>();
        }

        /// <summary>
        /// Returns null when the combatant was not hit at this hit number.
        /// </summary>
        public HitRecord GetForCombatant(int combatantId)
        {
            return !(records.ContainsKey(combatantId)) ? null : records[combatantId];
        }

        /// <summary>
        /// Records whose combatant id equals BaseCombatantState.InvalidId are dropped, and if two
        /// records name the same combatant the later one wins. A missing "recs" array gives an
        /// empty collection.
        /// </summary>
        public static HitRecordCollection FromSFSObject(ISFSObject obj)
        {
            if (obj == null) return null;

            ISFSArray recs = obj.GetSFSArray("recs");
            Dictionary<int, HitRecord> records = new Dictionary<int, HitRecord>();

            if (recs != null)
            {
                for (int i = 0; i < recs.Count; ++i)
                {
                    HitRecord record = HitRecord.FromSFSObject(recs.GetSFSObject(i));
                    if (record.CombatantId != BaseCombatantState.InvalidId)
                    {
                        records[record.CombatantId] = record;
                    }
                }
            }

            return new HitRecordCollection(obj.GetInt("hit"), records);
        }
    }

    /// <summary>
    /// A data chunk that holds collections of visual effects connected by action ids. This resembles the entire series 
    /// of events that change a game's state over the course of an action
    /// </summary>
    public class MoveRecord
    {
        /// <summary>
        /// Event invoked by the Move Record to alert action resolves of some HP change (incoming damage or healing)
        /// </summary>
        public delegate void OnHitEvent(HitRecord hit);

        /// <summary>
        /// Event invoked by the Move Record to alert action resolves of a change in status effects
        /// </summary>
        public delegate void OnApplyStatusEffectEvent(StatusEffectRecord sef);

        /// <summary>
        /// Installed by SetEventHandlers. TriggerHitEvent and TriggerApplyStatusEffectEvent do
        /// nothing without them, while TriggerAllApplyStatusEffectEvents still marks records used.
        /// </summary>
        private OnHitEvent onHit;
        private OnApplyStatusEffectEvent onApplyStatusEffect;

        /// <summary>
        /// Hit collections keyed by hit number, and status-effect collections keyed by effect type.
        /// </summary>
        private readonly Dictionary<int, HitRecordCollection> hits;
        private readonly Dictionary<StatusEffectType, StatusEffectRecordCollection> sefs;

        public readonly MoveRecordId Id;
        public readonly VisualResolution Visuals;

        private MoveRecord(MoveRecordId id, Dictionary<int, HitRecordCollection> hits,
            Dictionary<StatusEffectType, StatusEffectRecordCollection> statusEffects,
            VisualResolution visuals)
        {
            Id = id;
            this.hits = hits != null ? hits : new Dictionary<int, HitRecordCollection>();
            this.sefs = statusEffects != null ? statusEffects : new Dictionary<StatusEffectType, StatusEffectRecordCollection>();
            this.Visuals = visuals;
        }

        /// <summary>
        /// Must be called before any Trigger method for records to reach a handler; either handler
        /// may be null.
        /// </summary>
        public void SetEventHandlers(OnHitEvent onHit, OnApplyStatusEffectEvent onApplyStatusEffect)
        {
            this.onHit = onHit;
            this.onApplyStatusEffect = onApplyStatusEffect;
        }

        /// <summary>
        /// Looks up the collection for hitNum, then the combatant's record in it, and delivers the
        /// record only if it has not been delivered yet, marking it used afterwards. Nothing
        /// happens without a hit handler, when the hit count does not exceed hitNum, or when the
        /// combatant has no record for that hit.
        /// </summary>
        public void TriggerHitEvent(int combatantId, int hitNum)
        {
            if (onHit != null)
            {
                if (hits.Count > hitNum)
                {
                    HitRecordCollection hit = hits[hitNum];
                    if (hit != null)
                    {
                        HitRecord rec = hit.GetForCombatant(combatantId);
                        if (rec != null && !rec.IsMarkedAsUsed)
                        {
                            if (onHit != null)
                            {
                                onHit(rec);
                            }
                            rec.IsMarkedAsUsed = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same once-only delivery for a single effect type on one combatant; an unknown type or a
        /// missing record does nothing.
        /// </summary>
        public void TriggerApplyStatusEffectEvent(int combatantId, StatusEffectType type)
        {
            if (onApplyStatusEffect != null)
            {
                StatusEffectRecordCollection vis;
                sefs.TryGetValue(type, out vis);
                if (vis != null)
                {
                    StatusEffectRecord rec = vis.GetForCombatant(combatantId);
                    if (rec != null && !rec.IsMarkedAsUsed)
                    {
                        if (onApplyStatusEffect != null)
                        {
                            onApplyStatusEffect(rec);
                        }
                        rec.IsMarkedAsUsed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Delivers every not-yet-used effect record for the combatant across all types, marking
        /// each used even when no handler is set.
        /// </summary>
        public void TriggerAllApplyStatusEffectEvents(int combatantId)
        {
            foreach(StatusEffectRecordCollection rec in sefs.Values)
            {
                if (rec != null)
                {
                    StatusEffectRecord b = rec.GetForCombatant(combatantId);
                    if (b == null || b.IsMarkedAsUsed) continue;
                    if (onApplyStatusEffect != null)
                    {
                        onApplyStatusEffect(b);
                    }
                    b.IsMarkedAsUsed = true;
                }
            }
        }

        /// <summary>
        /// Passes on records that were never triggered during playback, hits first and then status
        /// effects. These records are not marked used here, so a second call delivers them again.
        /// </summary>
        public void TriggerRemainingEvents()
        {
            // trigger the rest of the hit events
            foreach (KeyValuePair<int, HitRecordCollection> collection in hits)
            {
                foreach (HitRecord rec in collection.Value.Records)
                {
                    if (!rec.IsMarkedAsUsed && onHit != null)
                    {
                        onHit(rec);
                    }
                }
            }

            // trigger the rest of the apply status effect events
            foreach (KeyValuePair<StatusEffectType, StatusEffectRecordCollection> collection in sefs)
            {
                foreach (StatusEffectRecord rec in collection.Value.Records)
                {
                    if (!rec.IsMarkedAsUsed && onApplyStatusEffect != null)
                    {
                        onApplyStatusEffect(rec);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when obj or its id is missing. Collections are keyed by their own hit
        /// number or type, so a repeated number or type keeps the last one, and "vis" is optional,
        /// leaving Visuals null.
        /// </summary>
        public static MoveRecord FromSFSObject(ISFSObject obj)
        {
            if (obj == null) return null;

            MoveRecordId id;
            if (!TryGetId(obj, out id))
            {
                return null;
            }

            Dictionary<int, HitRecordCollection> hits = new Dictionary<int, HitRecordCollection>();
            if (obj.ContainsKey("hits"))
            {
                ISFSArray recHitArray = obj.GetSFSArray("hits");
                for (int i = 0; i < recHitArray.Count; ++i)
                {
                    HitRecordCollection coll = HitRecordCollection.FromSFSObject(recHitArray.GetSFSObject(i));
                    if (coll != null)
                    {
                        hits[coll.HitNum] = coll;
                    }
                }
            }

            Dictionary<StatusEffectType, StatusEffectRecordCollection> sefs =
                new Dictionary<StatusEffectType, StatusEffectRecordCollection>();
            if (obj.ContainsKey("sefs"))
            {
                ISFSArray sefArray = obj.GetSFSArray("sefs");
                for (int i = 0; i < sefArray.Count; ++i)
                {
                    StatusEffectRecordCollection coll = StatusEffectRecordCollection.FromSFSObject(sefArray.GetSFSObject(i));
                    if (coll != null)
                    {
                        sefs[coll.Type] = coll;
                    }
                }
            }

            VisualResolution vis = null;
            if (obj.ContainsKey("vis"))
            {
                vis = VisualResolution.FromXml(Xml.XMLNodeHandler.convert(obj.GetUtfString("vis")));
                // Logs the parsed visuals back as XML for tracing.
                Debug.Log("[BATTLE.FIX] " + vis.ToXml().ToString());
            } else {
                Debug.Log("[BATTLE.FIX] Vis key missing");
            }

            return new MoveRecord(id, hits, sefs, vis);
        }
        /// <summary>
        /// On failure id is the default struct with all fields 0, not the -1 values
        /// MoveRecordId.FromSFSObject gives for a null id object.
        /// </summary>
        public static bool TryGetId(ISFSObject obj, out MoveRecordId id)
        {
            id = new MoveRecordId();
            if (obj == null) return false;

            if (!obj.ContainsKey("id")) {
                return false;
            }

            id = MoveRecordId.FromSFSObject(obj.GetSFSObject("id"));
            return true;
        }

        /// <summary>
        /// Create a mock move record with pre-loaded data for debugging purposes
        /// </summary>
        public static MoveRecord DEBUG_CreateWithVisuals(VisualResolution visuals)
        {
            // The constructor turns the null collections into empty dictionaries, so the Trigger
            // methods run with nothing to deliver.
            return new MoveRecord(new MoveRecordId(), null, null, visuals);
        }
    }

    /// <summary>
    /// A data struct that binds a series of actions and their effects together
    /// </summary>
    public struct MoveRecordId
    {
        /// <summary>
        /// Source, target and round together identify one move; a null payload gives -1 for all
        /// three.
        /// </summary>
        public readonly int SourceCombatantId;
        public readonly int TargetCombatantId;
        public readonly int RoundId;

        private MoveRecordId(int sourceCombatantId, int targetCombatantId, int roundId)
        {
            SourceCombatantId = sourceCombatantId;
            TargetCombatantId = targetCombatantId;
            RoundId = roundId;
        }

        private static MoveRecordId Default()
        {
            return new MoveRecordId(-1, -1, -1);
        }

        /// <summary>
        /// Reads "src", "tar" and "rnd" from the nested id object.
        /// </summary>
        public static MoveRecordId FromSFSObject(ISFSObject obj) {
            if (obj == null) return Default();

            return new MoveRecordId(obj.GetInt("src"), obj.GetInt("tar"), obj.GetInt("rnd"));
        }

        /// <summary>
        /// Field-by-field equality over all three ids.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is MoveRecordId)) return false;

            MoveRecordId a = (MoveRecordId)obj;
            return (a.SourceCombatantId == SourceCombatantId && a.TargetCombatantId == TargetCombatantId && a.RoundId == RoundId);
        }

        /// <summary>
        /// XOR of the three fields: (1,2,3) and (2,1,3) share a hash, and Equals tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return SourceCombatantId.GetHashCode() ^ TargetCombatantId.GetHashCode() ^ RoundId.GetHashCode();
        }

        /// <summary>
        /// Equality goes through Equals, comparing all three fields.
        /// </summary>
        public static bool operator ==(MoveRecordId a, MoveRecordId b)
        {
            if (object.Equals(a, null) || object.Equals(b, null))
                return false;
            return (a.Equals(b));
        }

        public static bool operator !=(MoveRecordId a, MoveRecordId b)
        {
            return !(a == b);
        }
    }
}
