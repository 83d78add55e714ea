using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bundles;
using QuestSystem;

[Serializable]
public class LoadingTip
{
    public string DefaultText;
    public string TouchOverrideText;
}

[Serializable]
public class LoadingTipCategory
{
    public string Name;
    public int QuestKeyMask;
    public LoadingTip[] Tips;
}

public class LoadingTipsScriptableObject : ScriptableObject
{
    public const string AssetPath = "Assets/Data/Editor/LoadingTips.asset";
    public const string DefaultTipText = "Use your items by dragging them onto characters and other objects in the world.";
    private const string DefaultQuestKey = "Other";
    
    [SerializeField]
    private List<string> questKeys = new List<string>() { DefaultQuestKey };
    [SerializeField]
    private LoadingTipCategory[] tipCategories;

    private static LoadingTipsScriptableObject instance = null;
    private Dictionary<string, List<LoadingTip>> cachedTips = new Dictionary<string, List<LoadingTip>>();

    // Use raw coroutine calls instead of the ResourceLoader so we can specify specific bundle and key directly
    // This is assumed to happen at the start of the game and stay around as a singleton to avoid re-retrieval of the bundle.
    public static void StartLoadingInstance()
    {
        if (instance == null)
        {
            IEnumerator doAndDelete = BundleManager.Instance.DownloadAndDo<LoadingTipsScriptableObject>(
                LoadingTipsScriptableObject.CreateBundleKey(),
                (LoadingTipsScriptableObject tips) => { instance = tips; },
                Requests.RequestType.DefaultHighest,
                false);
            BundleManager.Instance.StartCoroutine(doAndDelete);
        }
    }
    
    public string[] CopyQuestKeys()
    {
        return questKeys.ToArray();
    }

    public static string GetRandomTip()
    {
        if (instance == null || QuestManager.Instance.MainQuest == null)
        {
            return DefaultTipText;
        }
        return instance.ChooseTip(QuestManager.Instance.MainQuest.QuestKey);
    }
    
    private string ChooseTip(string questKey)
    {
        List<LoadingTip> tipsWithChance = GetAllTipsForQuest(questKey);

        if (tipsWithChance == null || tipsWithChance.Count <= 0)
        {
            return DefaultTipText;
        }

        LoadingTip result = tipsWithChance[UnityEngine.Random.Range(0, tipsWithChance.Count)];
        if (result == null)
        {
            return DefaultTipText;
        }
        
        // If touch and no touch specific text is set
        string resultStr = null;
        // On touch devices TouchOverrideText is preferred; an empty override falls back to
        // DefaultText, then to DefaultTipText.
        if (Utils.IsTouch)
        {
            resultStr = result.TouchOverrideText;
        }

        // Default for all
        if (string.IsNullOrEmpty(resultStr))
        {
            resultStr = result.DefaultText;
        }

        // Make sure something valid is here
        if (string.IsNullOrEmpty(resultStr))
        {
            resultStr = DefaultTipText;
        }
        return resultStr;
    }

    // This is not super efficent, basically is O(n) every time it's called.
    // However it's only executed once per loading screen, and thus shouldn't be too bad.
    // Each quest key gets cached so it's only recreated for new keys as necessary
    private List<LoadingTip> GetAllTipsForQuest(string questKey)
    {
        // Normalize for the default
        if (!string.IsNullOrEmpty(questKey))
        {
            questKey = questKeys.Find(k => k == questKey);
        }
        if (string.IsNullOrEmpty(questKey))
        {
            questKey = DefaultQuestKey;
        }

        // Return cache if available
        List<LoadingTip> cache;
        // The cache holds one list per normalized key, so unknown keys all share the default
        // entry.
        if (cachedTips.TryGetValue(questKey, out cache))
        {
            return cache;
        }
        
        // Need to create a new list for this quest
        Dictionary<int, LoadingTip> filteredAndDeduplicatedTips = new Dictionary<int, LoadingTip>();
        foreach (LoadingTipCategory category in tipCategories)
        {
            // Each key's bit is its index in questKeys: with keys "Other" and "Q1", "Q1" is bit 2,
            // so a mask of 3 includes both.
            int i = 1 << questKeys.IndexOf(questKey);
            if ((category.QuestKeyMask & i) != 0)
            {
                foreach (LoadingTip tip in category.Tips)
                {
                    // Deduplicate can be multiple on different categories
                    if (!string.IsNullOrEmpty(tip.DefaultText))
                    {
                        // The same DefaultText in several categories is kept once, and the tip
                        // from the later category wins; tips without DefaultText are never shown.
                        int hash = tip.DefaultText.GetHashCode();
                        filteredAndDeduplicatedTips[hash] = tip;
                    }
                }
            }
        }
        
        List<LoadingTip> tips = filteredAndDeduplicatedTips.Values.ToList();
        cachedTips[questKey] = tips;
        return tips;
    }

    public static BundleKey CreateBundleKey()
    {
        return new BundleKey(
            BundleType.Generic,
            "LoadingTips",
            null
        );
    }
}
