/*
 * Mission board tile that shows one quest: its title, a category icon, the giver's icon and, when
 * prerequisites aren't met, a padlock with the required level. Initialise stores the quest and
 * press callback, then fills the tile and starts the icon downloads. Ready turns true once both
 * icons have loaded or were not needed. Place later reveals the tile, starts its tween object and
 * plays a placement sound, and Press hands the tile itself to the stored callback.
 */
using UnityEngine;
using System;

public class UIBoardWidget : MonoBehaviour {
    public bool Ready {
        get {
            // Both flags start false, so Ready stays false while either download is pending.
            return questIconLoaded && npcIconLoaded;
        }
    }

    public GameObject visualGroup;
    public UILabel QuestTitleLabel;
    public UITexture NPCGiverIconSwatch;
    public UITexture QuestIconSwatch;

    public UISprite PadlockSprite;
    public UILabel LevelLabel;
    public UISprite GreyedOutSprite;
    public UITweener tweenOn;

    private bool questIconLoaded = false;
    private bool npcIconLoaded = false;

    private Action<UIBoardWidget> OnPress = null;
    private QuestSystem.Quest quest = null;

    public QuestSystem.Quest Quest {
        get {
            return quest;
        }
    }

    public void Press()
    {
        if (OnPress != null)
        {
            OnPress(this);
        }
    }

    public void Initialise(QuestSystem.Quest quest, Action<UIBoardWidget> onPress)
    {
        this.quest = quest;
        this.OnPress = onPress;
        PopulateWithQuestContent();
    }

    public void PopulateWithQuestContent()
    {
        QuestTitleLabel.text = quest.name;
        
        // When the quest has a key, the category icon is fetched from a texture bundle, and its
        // flag is set only in the download callback.
        if(quest.key != null)
        {
            StartCoroutine(Bundles.BundleManager.Instance.DownloadAndDo<Texture2D>(
                QuestSystem.Quest.CreateCategoryIconBundleKey(quest.CategoryIcon), (x) =>
                {
                    QuestIconSwatch.mainTexture = x;
                    questIconLoaded = true;
                },
                Requests.RequestType.UITextureBundleDefault, false));
        }
        else
        {
            // Nothing to load counts as loaded; otherwise Ready could never turn true.
            questIconLoaded = true;
        }

        // The giver icon follows the same rule: download when a giver key exists, otherwise mark
        // it loaded at once.
        if (quest.GiverKey != null)
        {
            StartCoroutine(Bundles.BundleManager.Instance.DownloadAndDo<Texture2D>(
                NPCDefn.CreateIconBundleKey(quest.GiverKey), (x) =>
                {
                    NPCGiverIconSwatch.mainTexture = x;
                    npcIconLoaded = true;
                },
                Requests.RequestType.UITextureBundleDefault, false));
        }
        else
        {
            npcIconLoaded = true;
        }

        // Locked quests keep their title but show the padlock, the prerequisite level and a grey
        // overlay.
        if (!QuestSystem.QuestManager.Instance.MeetsPrerequisites(quest, false, false, true))
        {
            PadlockSprite.gameObject.SetActive(true);
            LevelLabel.text = QuestSystem.QuestManager.Instance.GetQuestPrereqLevel(quest).ToString();
            GreyedOutSprite.gameObject.SetActive(true);
        }
    }

    public void Place()
    {
        visualGroup.SetActive(true);
        tweenOn.gameObject.SetActive(true);
        AudioService.Instance.UI.PlayUIAudio("MissionBoardPlaceWidget", 0);
    }

    public void Remove()
    {
    }
}
