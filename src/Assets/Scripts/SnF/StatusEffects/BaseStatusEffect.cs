/*
 * Builds a status effect from a server SFSObject and provides its display text and per-round
 * end-of-turn moves. FromSFSObject parses the "def" XML into a StatusEffectDefn, and Create picks
 * a subclass by type. It then sets the source id, and UpdateState reads rounds left, optional
 * custom-stat fields and an end-of-turn move record. GetTitle and GetDescription build text from
 * the definition type, the custom fields and RoundsLeft. GetMove looks up the stored end-of-turn
 * record for a given round.
 */
using System.Collections.Generic;

namespace Battle
{
    public abstract class BaseStatusEffect
    {
        /// <summary>
        /// GetMove looks up EndOfTurn in endOfTurnMoveHistory and returns null for any other value.
        /// </summary>
        public enum MoveType
        {
            EndOfTurn
        }

        /// <summary>
        /// Custom fields start as empty strings so GetTitle and GetDescription never see null
        /// before UpdateState fills them; they are set only when the server object has a "stat"
        /// key.
        /// </summary>
        public string CustomStat = "";
         public string CustomStatAmt = "";
         public string CustomStatType = "";
         public string CustomIcon = "";
         public string CustomTitle = "";
         public string CustomTextFlash = "";
         
        private readonly StatusEffectDefn defn;
        /// <summary>
        /// End-of-turn move records keyed by MoveRecordId; UpdateState adds or replaces one entry
        /// per update, and none are removed here.
        /// </summary>
        private Dictionary<MoveRecordId, MoveRecord> endOfTurnMoveHistory;
        private int SourceCombatantId { get; set; }
        /// <summary>
        /// Falls back to Burning when there is no definition, the same default TryGetType uses.
        /// </summary>
        public StatusEffectType Type
        {
            get
            {
                return defn != null ? defn.Type : StatusEffectType.Burning;
            }
        }

        public int RoundsLeft { get; private set; }
        

        /// <summary>
        /// True while RoundsLeft holds the permanency value set by the constructor; UpdateState
        /// replaces it with the "left" value, or 0 when that key is absent.
        /// </summary>
        private bool IsPermanent
        {
            get
            {
                return RoundsLeft == StatusEffectDefn.DurationForPermanency;
            }
        }

        protected BaseStatusEffect(StatusEffectDefn defn)
        {
            this.defn = defn;
            SourceCombatantId = BaseCombatantState.InvalidId;
            endOfTurnMoveHistory = new Dictionary<MoveRecordId, MoveRecord>();
            RoundsLeft = StatusEffectDefn.DurationForPermanency;
        }

        public virtual SpinnerData OnPreProcessSpinner(SpinnerData data)
        {
            return data;
        }

        public virtual bool CanCombatantMove()
        {
            return true;
        }

        /// <summary>
        /// Non-custom effects use the enum name as the title; Custom uses CustomTitle, or "STATUS"
        /// when that is empty.
        /// </summary>
        public string GetTitle()
        {
            var title = defn.Type.ToString();
            if (defn.Type == StatusEffectType.Custom)
            {
                if (!string.IsNullOrEmpty(CustomTitle))
                {
                    return CustomTitle;
                }

                return "STATUS";
            }

            return title;
        }

        /// <summary>
        /// Custom text depends on CustomStatType: ADD gives Reduces when the amount starts with '-'
        /// and Increases otherwise, MUL gives Multiplies, and any other type is read as damage per
        /// turn. Types without a case leave the text empty.
        /// </summary>
        public virtual string GetDescription()
        {
            var str = "";
            switch (defn.Type)
            {
                case StatusEffectType.Burning:
                    str = "Takes damage each turn.";
                    break;
                case StatusEffectType.Leaking:
                    str = "Deals less damage.";
                    break;
                case StatusEffectType.DefensiveBubble:
                    str = "Reduces incoming damage.";
                    break;
                
                case StatusEffectType.Dizzy:
                    str = "Makes spinner unstable.";
                    break;
                case StatusEffectType.Confused:
                    str = "Increases miss chance.";
                    break;
                case StatusEffectType.Oily:
                    str = "Blinds and makes you more flammable.";
                    break;
                case StatusEffectType.Wetness:
                    str = "Reduces fire damage and prevents burning.";
                    break;
                
                case StatusEffectType.Empowered:
                    str = "Deals more damage.";
                    break;
                case StatusEffectType.Rage:
                    str = "Deals increased damage for each stack of Rage.";
                    break;
                case StatusEffectType.Stabilised:
                    str = "Increases special chance.";
                    break;
                case StatusEffectType.Focus:
                    str = "Slows down the spinner.";
                    break;
                case StatusEffectType.Shocked:
                    str = "Increases lightning damage.";
                    break;
                case StatusEffectType.Revenge:
                    str = "Will absorb damage dealt and deal it back.";
                    break;
                case StatusEffectType.Unleash:
                    str = "Exacting revenge!";
                    break;
                
                case StatusEffectType.Frozen:
                    str = "Reduces your special chance a lot.";
                    break;
                case StatusEffectType.Cold:
                    str = "Reduces your special chance a little.";
                    break;
                
                case StatusEffectType.Inferno:
                    str = "Takes big damage each turn.";
                    break;
                
                case StatusEffectType.FogFire:
                    str = "Fire that water won't put out.";
                    break;
                
                case StatusEffectType.Custom:
                    if (CustomStatType == "ADD" || CustomStatType == "MUL")
                    {
                        
                       // Example: type ADD with amount 15 gives "Increases <friendly stat name> by
                       // 15%!".
                       str = string.Format("{0} {1} by {2}%!", (CustomStatType == "ADD" ? (CustomStatAmt[0] == '-' ? "Reduces" : "Increases" ) : "Multiplies"), StatsManager.GetStatFriendlyName(CustomStat), CustomStatAmt);
                    }
                    else
                    {
                        // Example: amount 5 and type Fire give "Taking 5 Fire Damage Every
                        // Turn!!".
                        str = string.Format("Taking {0} {1} Damage Every Turn!!", CustomStatAmt, CustomStatType);
                    }
                    break;
            }
            
            //~ Add extra info
            if (RoundsLeft > -1 && RoundsLeft != 1)
            {
                 // Any count of 0 or more other than 1 gets the plural suffix; for example, 3
                 // gives "3 rounds remaining." and 0 gives "0 rounds remaining.".
                 return string.Format("{0}\n\n{1} rounds remaining.", str, RoundsLeft);
            }
            else if (RoundsLeft == 1)
            {
                 return string.Format("{0}\n\n{1} round remaining.", str, RoundsLeft);
            }
            else
            {
                // Negative counts get no suffix at all.
                return string.Format("{0}", str);
            }
        }

        /// <summary>
        /// Returns null when the object is null, when its "def" XML yields no definition, or when
        /// no instance is made. The source id comes from "src", or InvalidId when absent, and the
        /// other fields come from UpdateState.
        /// </summary>
        public static BaseStatusEffect FromSFSObject(Sfs2X.Entities.Data.ISFSObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            var defn = StatusEffectDefn.FromXml(Xml.XMLNodeHandler.convert(obj.GetUtfString("def")));
            
            if (defn == null)
            {
                return null;
            }

            var instance = Create(defn);
            if (instance == null)
            {
                return null;
            }
            
            instance.SourceCombatantId = obj.ContainsKey("src") ? obj.GetInt("src") : BaseCombatantState.InvalidId;
            instance.UpdateState(obj);
            return instance;
        }

        protected virtual void UpdateState(Sfs2X.Entities.Data.ISFSObject obj)
        {
            if (obj == null)
            {
                return;
            }

            // RoundsLeft is overwritten on every call, with 0 when "left" is absent.
            RoundsLeft = obj.ContainsKey("left") ? obj.GetInt("left") : 0;
            isCustom = obj.ContainsKey("stat");

            if (isCustom)
            {
                // A failure part way through is logged and leaves the custom fields read so far;
                // the end-of-turn move is still read afterwards.
                try
                {
                    CustomStat = obj.GetUtfString("stat");
                    // The amount is kept as text so GetDescription can test its first character
                    // for a minus sign.
                    CustomStatAmt = obj.GetFloat("amt").ToString();
                    CustomStatType = obj.GetUtfString("type");

                    if (obj.ContainsKey("icon"))
                        CustomIcon = obj.GetUtfString("icon");

                    if (obj.ContainsKey("title"))
                        CustomTitle = obj.GetUtfString("title");

                    if (obj.ContainsKey("flash"))
                        CustomTextFlash = obj.GetUtfString("flash");
                }
                catch (System.Exception pError)
                {
                    UnityEngine.Debug.LogError("ERROR PARSING CUSTOM STAT: " + pError.Message);
                }
            }
            
            UnityEngine.Debug.Log("Status [" + defn.Name + "] Roundsleft [" + RoundsLeft + "]");
            // Only an "eorMove" object with a readable id is stored; its round id is what GetMove
            // later matches.
            Sfs2X.Entities.Data.ISFSObject eorMoveObj = obj.GetSFSObject("eorMove");
            MoveRecordId recordId;
            if (MoveRecord.TryGetId(eorMoveObj, out recordId))
            {
                var moveRecord = MoveRecord.FromSFSObject(eorMoveObj);
                endOfTurnMoveHistory[recordId] = moveRecord;
            }
        }

        /// <summary>
        /// Types with dedicated behaviour get their own subclass; every other type, including
        /// Burning and Custom, becomes a GenericStatusEffect.
        /// </summary>
        private static BaseStatusEffect Create(StatusEffectDefn defn)
        {
            if (defn == null)
            {
                return null;
            }

            switch (defn.Type)
            {
                case StatusEffectType.Armour:
                    return new ArmourStatusEffect(defn);
                case StatusEffectType.Dodge:
                    return new DodgeStatusEffect(defn);
                case StatusEffectType.HasRage:
                    return new HasRageStatusEffect(defn);
                case StatusEffectType.Rage:
                    return new RageStatusEffect(defn);
                
                case StatusEffectType.Dizzy:
                    return new DizzyStatusEffect(defn);
                case StatusEffectType.Stunned:
                    return new StunnedStatusEffect(defn);
                case StatusEffectType.Oily:
                    return new OilyStatusEffect(defn);
                case StatusEffectType.Confused:
                    return new ConfusedStatusEffect(defn);
                
                case StatusEffectType.Stabilised:
                    return new StabilisedStatusEffect(defn);
                case StatusEffectType.Focus:
                    return new FocusStatusEffect(defn);
                
                case StatusEffectType.Revenge:
                    return new RevengeEffect(defn);
                
                case StatusEffectType.Unleash:
                    return new UnleashEffect(defn);
                
                case StatusEffectType.Cold:
                    return new ColdStatusEffect(defn);
                case StatusEffectType.Frozen:
                    return new FrozenStatusEffect(defn);
            }

            return new GenericStatusEffect(defn);
        }

        /// <summary>
        /// Returns false and leaves type as Burning for a null object or one without "key";
        /// otherwise it parses the key string as the enum.
        /// </summary>
        public static bool TryGetType(Sfs2X.Entities.Data.ISFSObject obj, out StatusEffectType type)
        {
            type = StatusEffectType.Burning;
            if (obj == null)
            {
                return false;
            }

            if (!obj.ContainsKey("key"))
            {
                return false;
            }

            type = StringUtil.ParseEnum<StatusEffectType>(obj.GetUtfString("key"));
            return true;
        }

        /// <summary>
        /// Returns the first stored record whose round id equals roundId, or null when none
        /// matches.
        /// </summary>
        public MoveRecord GetMove(MoveType moveType, int roundId)
        {
            switch (moveType)
            {
                case MoveType.EndOfTurn:
                    foreach (var kvPair in endOfTurnMoveHistory)
                    {
                        if (kvPair.Key.RoundId == roundId)
                        {
                            return kvPair.Value;
                        }
                    }

                    break;
            }

            return null;
        }
        
        /// <summary>
        /// Set by UpdateState from the presence of a "stat" key.
        /// </summary>
        public bool isCustom;
    }
}
