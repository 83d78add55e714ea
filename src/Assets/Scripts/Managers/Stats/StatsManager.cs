/*
 * Holds the player's level, profession and stat values in a singleton component that is made on
 * first use and kept across scene loads. Init reads the level and profession from the local user's
 * server variables, recomputes the stats and requests the level table; OnLevelsResponse fills the
 * table and sets IsInitialized. After that, ProcessRpChange climbs the table while the RP held
 * reaches the current level's RequiredRP, staying below the cap, and each step goes through
 * SetLevel, which fires the profession and level events. Stats come from the worn items'
 * definitions and their Bonuses attributes, and are read as values around 100 or as modifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Item;
using QuestSystem;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;

// One row of the character level table: the RP needed to leave the level, the profession it gives and its reward package.
public class CharacterLevelData
{
    /// <summary>
    /// The level number itself: CurrentLevel is used directly as a key into the table.
    /// </summary>
    public int Id;
    /// <summary>
    /// Empty on a row means reaching that level leaves the profession unchanged; None is the
    /// default when the row has no PROFESSION.
    /// </summary>
    public StatsManager.Profession Profession = StatsManager.Profession.None;
    /// <summary>
    /// Compared with the total RP held and never deducted here, so thresholds are cumulative; 0 or
    /// less stops automatic levelling from this level.
    /// </summary>
    public int RequiredRP;
    public string Rewards;

    public Package ReturnRewardsAsPackage()
    {
        // Null or empty rewards give an empty package instead of parsing.
        return string.IsNullOrEmpty(Rewards) ? new Package(new List<PackageItem>()) : Package.FromXml(Xml.XMLNodeHandler.convert(Rewards));
    }
}

// The player's level, profession and stats: the level table comes from the server (GET_CHARACTER_LEVELS),
// the level follows the RP the player holds, the stats come from the equipped items.
public class StatsManager : MonoBehaviour
{
    public enum Profession
    {
        Empty = 0,
        None = 1,
        Soldier = 2,
        Medic = 3,
        Mechanic = 4,
        Scholar = 5,
        Nomad = 6,
    }

    public enum Stat
    {
        Accuracy,
        Critical,
        CharSpeed,
        Repair,
        FirstAid,
        Crafting,
        XPRate,
    }

    public enum ModifierType
    {
        add,
        multiply,
    }

    // A stat bonus written as "Stat=+N|ADD" or "Stat=N|MUL".
    public class StatBonus
    {
        public string StatName;
        public ModifierType modifierType;
        public int ModifierValue;

        /// <summary>
        /// "Accuracy=+10|ADD" gives StatName Accuracy, value 10 (int.Parse accepts the plus) and
        /// add; "Critical=20|MUL" is a 20 multiplier. Any suffix other than MUL, or none, means
        /// add; a missing '=' or a non-integer value throws.
        /// </summary>
        public StatBonus(string bonus)
        {
            string[] parts = bonus.Trim().Split('|');
            string[] stat = parts[0].Split('=');
            StatName = stat[0].Trim();
            ModifierValue = int.Parse(stat[1].Trim());
            modifierType = parts.Length > 1 && parts[1].Trim().ToUpperInvariant() == "MUL" ? ModifierType.multiply : ModifierType.add;
        }
    }

    public static readonly Dictionary<Profession, string> ProfessionPlural = new Dictionary<Profession, string>
    {
        { Profession.Empty, "" },
        { Profession.None, "Everyone" },
        { Profession.Soldier, "Soldiers" },
        { Profession.Medic, "Medics" },
        { Profession.Mechanic, "Mechanics" },
        { Profession.Scholar, "Scholars" },
        { Profession.Nomad, "Nomads" },
    };

    private const string LevelsCommand = "GET_CHARACTER_LEVELS";

    private static StatsManager instance;

    private readonly Dictionary<int, CharacterLevelData> levels = new Dictionary<int, CharacterLevelData>();
    private readonly Dictionary<Stat, float> stats = new Dictionary<Stat, float>();
    private readonly GameEvent<int> levelUpEventLevel = new GameEvent<int>();
    private readonly GameEvent<int> levelUpEventId = new GameEvent<int>();
    private readonly GameEvent<Profession> levelUpEventProfession = new GameEvent<Profession>();

    /// <summary>
    /// !instance uses Unity's destroyed check, so a destroyed manager is replaced by a fresh one on
    /// the next access.
    /// </summary>
    public static StatsManager Instance
    {
        get
        {
            if (!instance)
            {
                var go = new GameObject("_StatsManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<StatsManager>();
            }
            return instance;
        }
    }

    public static bool Exists
    {
        get { return instance; }
    }

    public bool IsInitialized { get; private set; }
    public int CurrentLevel { get; private set; }
    public Profession CurrentProfression { get; private set; }

    public ISubscribableGameEvent<int> LevelUpEventLevel { get { return levelUpEventLevel; } }
    public ISubscribableGameEvent<int> LevelUpEventId { get { return levelUpEventId; } }
    public ISubscribableGameEvent<Profession> LevelUpEventProfession { get { return levelUpEventProfession; } }

    private Sfs2X.SmartFox SmartFox
    {
        get { return GameCore.Instance.SmartFox; }
    }

    private void OnDestroy()
    {
        // Only the current singleton clears the static, so destroying a duplicate leaves it
        // intact.
        if (instance == this)
        {
            instance = null;
        }
        if (GameCore.IsCreated && SmartFox != null)
        {
            SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnLevelsResponse);
        }
    }

    // Takes the level and profession the server keeps in the user variables, then loads the level table.
    public void Init()
    {
        // Stays false until the level table reply arrives, which keeps ProcessRpChange idle
        // meanwhile.
        IsInitialized = false;
        var user = GameCore.Instance.LocalUser;
        // A missing user or variable gives level 1 and profession None; a stored level below 1 is
        // raised to 1.
        CurrentLevel = user != null && user.ContainsVariable("level") ? Mathf.Max(1, user.GetVariable("level").GetIntValue()) : 1;
        CurrentProfression = user != null && user.ContainsVariable("profession") ? (Profession)user.GetVariable("profession").GetIntValue() : Profession.None;
        ForceRefreshUserStats();

        // Removing first keeps repeated Init calls from registering the handler twice.
        SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnLevelsResponse);
        SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnLevelsResponse);
        SmartFox.Send(new ExtensionRequest(LevelsCommand, new SFSObject()));
    }

    private void OnLevelsResponse(BaseEvent evt)
    {
        // Every extension response reaches this handler; only the levels reply is handled, after
        // which the handler unsubscribes.
        if ((string)evt.Params["cmd"] != LevelsCommand)
        {
            return;
        }
        SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnLevelsResponse);

        var response = (ISFSObject)evt.Params["params"];
        // The old table is dropped before the result is checked, so a failed load leaves it empty
        // yet still marks the manager initialised; with no rows WantsToLevelUp stays false.
        levels.Clear();
        ISFSArray rows = response.GetSFSArray("LEVELS");
        if (response.GetUtfString("RESULT_CODE") != "OK" || rows == null)
        {
            Debug.LogError("[Stats] Failed to load the character levels");
        }
        else
        {
            for (int i = 0; i < rows.Count; i++)
            {
                ISFSObject row = rows.GetSFSObject(i);
                var data = new CharacterLevelData
                {
                    Id = row.GetInt("ID"),
                    Profession = row.ContainsKey("PROFESSION") ? (Profession)row.GetInt("PROFESSION") : Profession.None,
                    RequiredRP = row.GetInt("RP"),
                    Rewards = row.GetUtfString("REWARDS")
                };
                levels[data.Id] = data;
            }
        }
        IsInitialized = true;
    }

    public CharacterLevelData GetCachedLevelData(int levelId)
    {
        CharacterLevelData data;
        levels.TryGetValue(levelId, out data);
        return data;
    }

    // The highest level the player may reach: the current episode's cap, else the top of the table.
    public int GetLevelCap()
    {
        // The top is the highest level ID, or the current level when no table is loaded; a
        // positive episode cap lowers it, e.g. top 30 with cap 20 gives 20.
        int top = levels.Count > 0 ? levels.Keys.Max() : CurrentLevel;
        if (QuestManager.IsCreated && QuestManager.Instance.CurrentEpisode.MaxCharLevelId > 0)
        {
            return Mathf.Min(top, QuestManager.Instance.CurrentEpisode.MaxCharLevelId);
        }
        return top;
    }

    // True when the player holds the RP to leave the current level and may go higher.
    public bool WantsToLevelUp()
    {
        CharacterLevelData data = GetCachedLevelData(CurrentLevel);
        // Example: at level 5 needing 100 RP, holding 120, with level 6 in the table and a cap of
        // 10, this is true.
        return data != null && data.RequiredRP > 0 && CurrentLevel < GetLevelCap()
            && GetCachedLevelData(CurrentLevel + 1) != null && ItemManager.Instance.RP.Count >= data.RequiredRP;
    }

    // Called when the RP changes: levels up as far as the RP goes (not during a battle; the room does it on load).
    public void ProcessRpChange()
    {
        if (!IsInitialized || Battle.BattleRoomLogic.IsCreated)
        {
            return;
        }
        // One RP change can pass several levels: with level 5 needing 100, level 6 needing 150 and
        // 160 RP held, it reaches 7, if 7 exists, and stops there if 7 needs more than 160.
        while (WantsToLevelUp())
        {
            SetLevel(CurrentLevel + 1);
        }
    }

    // Puts the player on the given level and takes the profession it gives.
    public void AssignClass(int levelId)
    {
        // Sets any level ID as given, without checking the cap or the table.
        SetLevel(levelId);
    }

    private void SetLevel(int levelId)
    {
        CurrentLevel = levelId;
        Log.TrackInfo("Stats", "Level is now " + levelId);
        CharacterLevelData data = GetCachedLevelData(levelId);
        // The profession changes only when the row names one other than Empty and different from
        // the current one; its event fires before the two level events, which both carry the same
        // ID.
        if (data != null && data.Profession != Profession.Empty && data.Profession != CurrentProfression)
        {
            CurrentProfression = data.Profession;
            levelUpEventProfession.Fire(CurrentProfression);
        }
        levelUpEventLevel.Fire(levelId);
        levelUpEventId.Fire(levelId);
    }

    // Recomputes the stats from the items the avatar wears: 100 is the base, item bonuses add or multiply.
    public void ForceRefreshUserStats()
    {
        var adds = new Dictionary<string, float>();
        var muls = new Dictionary<string, float>();
        AvatarConfig config = GameCore.IsCreated ? GameCore.Instance.PlayerAvatarConfig : null;
        if (config != null)
        {
            foreach (UserItem worn in config.itemSlots.Values)
            {
                if (worn == null)
                {
                    continue;
                }
                ItemDefn defn = ItemManager.Instance.GetItemDefinition(worn.ItemKey);
                if (defn != null)
                {
                    foreach (var bonus in defn.statBonuses)
                    {
                        if (bonus.Value != 0)
                        {
                            // Definition bonuses are stored around 100, so 110 adds 10 and 90
                            // subtracts 10; 0 means no bonus.
                            AddTo(adds, bonus.Key, bonus.Value - 100);
                        }
                    }
                }
                UserItem owned = ItemManager.Instance.GetUserItem(worn.ItemKey);
                // The Bonuses attribute is read from the player's owned copy when there is one,
                // else from the worn item, as comma-separated StatBonus strings.
                string extra = (owned ?? worn).Details.GetAttribute("Bonuses");
                if (!string.IsNullOrEmpty(extra))
                {
                    foreach (string b in extra.Split(','))
                    {
                        var bonus = new StatBonus(b);
                        AddTo(bonus.modifierType == ModifierType.add ? adds : muls, bonus.StatName, bonus.ModifierValue);
                    }
                }
            }
        }

        foreach (Stat stat in Enum.GetValues(typeof(Stat)))
        {
            float add, mul;
            adds.TryGetValue(stat.ToString(), out add);
            muls.TryGetValue(stat.ToString(), out mul);
            // Adds and multiplier percents are summed separately: +10 add and two 10 MUL bonuses
            // give (100 + 10) × (1 + 20/100) = 132. Bonus names must match the Stat member names
            // exactly, because the dictionaries compare case-sensitively.
            stats[stat] = (100f + add) * (1f + mul / 100f);
        }
    }

    private static void AddTo(Dictionary<string, float> totals, string stat, float amount)
    {
        float total;
        totals.TryGetValue(stat, out total);
        totals[stat] = total + amount;
    }

    public float GetStat(Stat stat)
    {
        float value;
        // 100, the neutral value, when no refresh has stored one.
        return stats.TryGetValue(stat, out value) ? value : 100f;
    }

    public float GetStatModifier(Stat stat)
    {
        // 132 gives 1.32 here and 0.32 from GetStatRelativeModifier.
        return GetStat(stat) / 100f;
    }

    public float GetStatRelativeModifier(Stat stat)
    {
        return GetStatModifier(stat) - 1f;
    }

    public string GetAllStatsPretty()
    {
        var sb = new StringBuilder();
        sb.AppendFormat("Level {0} {1}", CurrentLevel, CurrentProfression);
        foreach (Stat stat in Enum.GetValues(typeof(Stat)))
        {
            sb.AppendFormat("\n{0}: {1}", GetStatFriendlyName(stat.ToString()), GetStat(stat));
        }
        return sb.ToString();
    }

    // "FirstAid" -> "First Aid", "XPRate" -> "XP Rate".
    public static string GetStatFriendlyName(string statName)
    {
        if (string.IsNullOrEmpty(statName))
        {
            return statName;
        }
        var sb = new StringBuilder();
        for (int i = 0; i < statName.Length; i++)
        {
            char c = statName[i];
            // A capital starts a word when it follows or precedes a lowercase letter, so in
            // "XPRate" only R qualifies; the first character never gets a space.
            bool wordStart = i > 0 && char.IsUpper(c) && (char.IsLower(statName[i - 1]) || (i + 1 < statName.Length && char.IsLower(statName[i + 1])));
            if (wordStart)
            {
                sb.Append(' ');
            }
            sb.Append(c);
        }
        return sb.ToString();
    }
}
