/*
 * A logged-in user is placed on free episode EP01_B, with EP02_A as the next episode. The quest
 * requests are answered so that the only main quest is an end-of-episode one. Its HUD icon must
 * open the subscription paywall, closing the paywall must let it open again, and the user must
 * never be in EP02_A. Episode and Answer build the server objects that the login variables and
 * handlers return.
 */
using System.Linq;
using QuestSystem;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

public class J25_EpisodeTests : EngineTest
{
    /// <summary>
    /// Builds an episode login variable from name and code, with char_level_id always 10.
    /// </summary>
    static SFSObject Episode(string name, string code)
    {
        var episode = new SFSObject();
        episode.PutUtfString("name", name);
        episode.PutUtfString("episode_code", code);
        episode.PutInt("char_level_id", 10);
        return episode;
    }

    /// <summary>
    /// Wraps value under key in an OK answer: as an array when it is an SFSArray, otherwise cast to
    /// SFSObject, so any other type throws InvalidCastException.
    /// </summary>
    static SFSObject Answer(string key, object value)
    {
        var answer = new SFSObject();
        answer.PutUtfString("RESULT_CODE", "OK");
        if (value is SFSArray) answer.PutSFSArray(key, (SFSArray)value); else answer.PutSFSObject(key, (SFSObject)value);
        return answer;
    }

    [Fact]
    public void J25_EndOfAFreeEpisodeShowsThePaywallForTheSubscriptionEpisode()
    {
        GameServerStandIn.LoginVariables["episode"] = Episode("The Workshop", "EP01_B");
        GameServerStandIn.LoginVariables["nextEpisode"] = Episode("The Beach Engine", "EP02_A");
        var endOfEpisode = new SFSObject();
        endOfEpisode.PutUtfString("KEY", "MQ01_EndOfEpisode");
        endOfEpisode.PutUtfString("TYPE", "MAIN");
        endOfEpisode.PutUtfString("DEFINITION", "<defn/>");
        // The empty QUESTS list leaves the user with no main quest, so the next one is requested
        // at login.
        GameServerStandIn.OnExtension("GET_USER_QUESTS", (p, u) => Answer("QUESTS", new SFSArray()));
        GameServerStandIn.OnExtension("GET_NEXT_MAIN_QUEST", (p, u) => Answer("QUEST", endOfEpisode));
        // GET_QUEST returns the same end-of-episode quest that GET_NEXT_MAIN_QUEST does.
        GameServerStandIn.OnExtension("GET_QUEST", (p, u) => Answer("QUEST", endOfEpisode));

        // A user without a main quest gets the next one at login; it ends the free episode and the next is not paid for.
        RoomHost.EnterDefaultRoom();
        QuestManager quests = QuestManager.Instance;
        // The wait needs both Ready and a main quest, since the main quest arrives through a
        // further request.
        GameBoot.RunUntil(() => quests.Ready && quests.MainQuest != null);
        Assert.True(quests.MainQuest.IsEndEpisodeQuest);
        Assert.True(quests.IsInEpisode(EpisodeCode.EP01_B));

        // The HUD's quest icon opens the paywall; put away with its close control, it opens again, and the episode stays locked.
        UIQuestIconController icon = null;
        // SingleOrDefault requires at most one icon bound to the main quest, and throws if there
        // are more.
        GameBoot.RunUntil(() => (icon = Object.FindObjectsOfType<UIQuestIconController>().SingleOrDefault(i => i.Quest == quests.MainQuest)) != null, 10f);
        // Two rounds show the paywall can be opened again after its Close control puts it away.
        for (int opening = 0; opening < 2; opening++)
        {
            UICamera.Notify(icon.gameObject, "OnClick", null);
            var paywall = Object.FindObjectOfType<UIEpisodePaywallPanel>();
            // The description is built from the next episode's name, "The Beach Engine".
            Assert.Equal("Subscribe to continue with The Beach Engine.", paywall.descriptionLabel.text);
            UICamera.Notify(paywall.transform.Find("Close").gameObject, "OnClick", null);
            GameBoot.RunUntil(() => Object.FindObjectOfType<UIEpisodePaywallPanel>() == null, 2f);
        }
        Assert.False(quests.IsInEpisode(EpisodeCode.EP02_A));
    }
}
