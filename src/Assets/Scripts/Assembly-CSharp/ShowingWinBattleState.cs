/*
 * Runs the won-battle sequence: analytics, a "BattleWin" user transaction, quest events, the
 * reward panel, completion commands, staggered victory animations, and a wait until the UI panel
 * stack empties, after which GetNextState moves to LeavingBattleState. Stars come from the
 * player's synced battle rating measured against 160 minus the battle difficulty, plus a chance of
 * one bonus star from the crafting or repair stat. Rewards come from the server loot table when a
 * key is set, otherwise from the synced rewards package cut to one item slot per star.
 */
using System.Collections;
using System.Collections.Generic;
using Requests;
using Sfs2X.Entities.Data;
using UnityEngine;
using Random = UnityEngine.Random;
using Transition;
using QuestSystem;
using Item;

namespace Battle
{
    /// <summary>
    ///     Base battle state for logic when battle 
    ///     has been won
    /// </summary>
    public class ShowingWinBattleState : BaseBattleLogicState
    {
        // Ui related
        private bool isShowingUi;

        /// <summary>
        /// Order matters here: the transaction opened below wraps quest events, reward granting and
        /// completion commands, and it is closed only after those commands finish. The state itself
        /// ends only when the win UI coroutine ends.
        /// </summary>
        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            string partySize = context.CombatantManager.NumPlayers + "Player";
            Log.TrackGA("Battle:Win:" + context.MobData.TypeKey + ":" + partySize);

            Singleton<RequestManager>.Instance.UserTransactionStack.Start(context.SmartFox, "BattleWin");

            FireBattleWinQuestEvents(context);

            context.MobData.UpdateProp(true);
            // PopulatePanelWithRewards returns early if Show gives back null, so no rewards are
            // granted in that case.
            UIBattleWinPanel winPanel = UIGamePanelManager.Instance.Show<UIBattleWinPanel>(true);
            PopulatePanelWithRewards(context, winPanel);
            yield return Singleton<GameCore>.Instance.StartCoroutine(context.TryRunOnCompleteCommands());

            Singleton<RequestManager>.Instance.UserTransactionStack.End("BattleWin");
            context.UiPanel.EnableRunUi(false);

            // Animations are started but not awaited, and each waits up to 0.3 seconds, so the
            // one-second pause below covers their start before the HUD is hidden.
            CelebrateWin(context);

            yield return new WaitForSeconds(1f);

            yield return context.MonoBehaviour.StartCoroutine(ShowWinUiCoroutine());
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            return new LeavingBattleState();
        }

        /// <summary>
        /// Sends one BattleWon event, then one AutoDefeated event per distinct NPC key and one
        /// AutoWithTagDefeated event per distinct tag, each carrying its count as amount. Every
        /// event gets a room parameter only when the return data names a non-empty room.
        /// </summary>
        private void FireBattleWinQuestEvents(BattleLogicContext context)
        {
            string RoomKey = "";
            // Stick the current room name into the data so quests can check for it
            if (TransitionManager.ExplorableReturnData != null)
            {
                RoomKey = TransitionManager.ExplorableReturnData.RoomKey;
            }
            Debug.Log("Battle win quest event room " + RoomKey);

            QuestEvent questEvent = new QuestEvent("BattleWon");
            if (RoomKey != "")
            {
                questEvent.parameters["room"] = RoomKey;
            }
            QuestManager.Instance.ProcessEvent(questEvent);

            //Concatenate the number killed
            Dictionary<string, int> defeatedEnemies = new Dictionary<string, int>();
            Dictionary<string, int> defeatedEnemiesTags = new Dictionary<string, int>();
            context.CombatantManager.ForEachController(c =>
                {
                    string npcKey = string.Empty;
                    string npcTagsAsString = string.Empty;
                    // Counts by NPC key: three controllers sharing one key end as a count of 3,
                    // later sent as a single event with amount 3.
                    if (context.CombatantManager.TryFindNpcKey(c.Id, out npcKey))
                    {
                        if (defeatedEnemies.ContainsKey(npcKey))
                        {
                            defeatedEnemies[npcKey] = defeatedEnemies[npcKey] + 1;
                        }
                        else
                        {
                            defeatedEnemies[npcKey] = 1;
                        }
                    }
                    if (context.CombatantManager.TryFindNpcTags(c.Id, out npcTagsAsString) && npcTagsAsString != null)
                    {
                        // Tags are pipe-separated, so "a|b" adds one to a and one to b, and a tag
                        // listed twice in one string is counted twice.
                        foreach (string npcTag in npcTagsAsString.Split('|'))
                        {
                            if (defeatedEnemiesTags.ContainsKey(npcTag))
                            {
                                defeatedEnemiesTags[npcTag] += 1;
                            }
                            else
                            {
                                defeatedEnemiesTags[npcTag] = 1;
                            }
                        }
                    }
                }, false, false);
            // send event with amount parameters.
            foreach (KeyValuePair<string, int> kvp in defeatedEnemies)
            {
                questEvent = new QuestEvent("AutoDefeated", kvp.Key);
                questEvent.parameters["amount"] = kvp.Value;
                if (RoomKey != "")
                {
                    questEvent.parameters["room"] = RoomKey;
                }
                QuestManager.Instance.ProcessEvent(questEvent);
            }

            foreach (KeyValuePair<string, int> kvp in defeatedEnemiesTags)
            {
                questEvent = new QuestEvent("AutoWithTagDefeated", kvp.Key);
                questEvent.parameters["amount"] = kvp.Value;
                if (RoomKey != "")
                {
                    questEvent.parameters["room"] = RoomKey;
                }
                QuestManager.Instance.ProcessEvent(questEvent);
            }
        }

        private void CelebrateWin(BattleLogicContext context)
        {
            // Starts one independent coroutine per controller on the context's MonoBehaviour, and
            // nothing waits for them.
            context.CombatantManager.ForEachController(c => { context.MonoBehaviour.StartCoroutine(PlayWinAnimationCoroutine(c)); }, true, true);
        }

        private IEnumerator PlayWinAnimationCoroutine(CombatantViewController c)
        {
            if (c == null)
            {
                yield break;
            }

            // Ensure they don't all do the same movement at the same time.
            yield return new WaitForSeconds(Random.Range(0.0f, 0.3f));
            c.UpdateForVictory();
        }

        private IEnumerator ShowWinUiCoroutine()
        {
            // The flag is set before the callback is registered. If ExecuteWhenStackIsEmpty calls
            // back at once, the flag is already cleared and the loop below exits on its first
            // check instead of waiting forever.
            isShowingUi = true;

            UIGamePanelManager.Instance.HideHUD();

            UIGamePanelManager.Instance.ExecuteWhenStackIsEmpty
                (() => { isShowingUi = false; });
            while (isShowingUi)
                yield return null;
            
        }

        private static void PopulatePanelWithRewards(BattleLogicContext context, UIBattleWinPanel panel)
        {
            if (panel == null)
            {
                return;
            }

            // Calculate rating including critical chance to get bonus star
            float ratingRatio;
            // Gives 1 to 3 stars and the rating ratio, which the bonus below may raise.
            int starRating = CalculateStarRating(context, context.CombatantManager.Me, out ratingRatio);

            // Crafting above 100 gives half the excess as a percent chance, e.g. crafting 140
            // gives 20; at or below 100 it gives 0.
            float craftingPlusStarBonusChance = Mathf.Max((StatsManager.Instance.GetStat(StatsManager.Stat.Crafting) - 100f) / 2f, 0.0f);
            // Repair below 100 gives the shortfall, e.g. repair 70 gives 30. The higher of the two
            // chances is used, not their sum, so here 30.
            float repairStarBonusChance = Mathf.Max(100f - StatsManager.Instance.GetStat(StatsManager.Stat.Repair), 0.0f);
            float highestChance = Mathf.Max(craftingPlusStarBonusChance, repairStarBonusChance);

            if (Random.Range(0f, 100f) < highestChance)
            {
                Debug.Log("Got a bonus star!");
                // Stars move from the 1 to 3 range up to 2 to 4, so the result can exceed three.
                starRating++;
                // A new total of 2 adds 0.35, and 3 or 4 adds 0.3. The ratio is not clamped again,
                // so 0.8 at four stars becomes about 1.1.
                if (starRating == 1)
                {
                    ratingRatio += 0.25f;
                }
                else if (starRating == 2)
                {
                    ratingRatio += 0.35000002f;
                }
                else
                {
                    ratingRatio += 0.29999995f;
                }
            }

            ParseThenSendRewards(context, ratingRatio, starRating, panel);

            // Analytics event summarising the win: mob type, party size, final stars including any
            // bonus, rounds taken and profession counts.
            string evtName = "BattleWin";
            Plist root = new Plist();
            root.Add("key", context.MobData.TypeKey);
            root.Add("players", context.CombatantManager.NumPlayers);
            root.Add("stars", starRating);
            root.Add("duration_in_turns", context.RoundState.CurrentRoundId);
            root.Add("no_profession", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.None));
            root.Add("soldier", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.None));
            root.Add("medic", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.Medic));
            root.Add("mechanic", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.Mechanic));
            root.Add("scholar", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.Scholar));
            Log.TrackEvent(evtName, root);
        }

        private static float GetBattleRating(BattleLogicContext context, CombatantViewController c)
        {
            return context.BattleStarsRating[c.Id];
        }

        /// <summary>
        /// Syncs ratings and difficulty, then sets thresholds at 60 and 90 percent of 160 minus
        /// difficulty. Example: difficulty 60 gives a range of 100, so a rating of 95 gives 3 stars
        /// with ratio 0.95 and 70 gives 2 stars. Exactly 60 gives 1 star because the tests are
        /// strictly greater, and a rating of 200 clamps the ratio to 1.
        /// </summary>
        private static int CalculateStarRating(BattleLogicContext context, CombatantViewController c, out float ratingRatio)
        {
            context.SyncBattleStarsRating();
            context.SyncDifficulty();

            float rating = context.BattleStarsRating[c.Id];

            float maxRating = 160f;
            float oneStarRating = 0.6f * (maxRating - context.BattleDifficulty);
            float twoStarRating = 0.9f * (maxRating - context.BattleDifficulty);

            ratingRatio = Mathf.Clamp01(rating / (maxRating - context.BattleDifficulty));

            Log.TrackInfo("Battle", "Rating=" + rating + "  RatingRatio=" + ratingRatio);

            if (rating > twoStarRating)
                return 3;
            else if (rating > oneStarRating)
                return 2;
            else
                return 1;
        }

        private static Package ParseThenSendRewards(BattleLogicContext context, float rating, int stars, UIBattleWinPanel panel)
        {
            context.SyncRewardsNode();
            context.SyncLootTable();

            XMLNode returnedRewardsNode = context.RewardsNode;
            Package rewards = Package.FromXml(returnedRewardsNode);

            // A missing rewards node ends here with nothing granted and the panel left
            // unpopulated.
            if (returnedRewardsNode == null)
            {
                Debug.LogError("[BATTLE] No rewards received from the server");
                return null;
            }

            string partySize = context.CombatantManager.NumPlayers + "Player";
            Log.TrackGA("Battle:WinStars:" + stars + ":" + context.MobData.TypeKey + ":" + partySize);

            // With a loot table, Aether and RP are granted at once and the item rewards are
            // requested from the server for this star count. The panel is filled only in that
            // asynchronous callback and only for a non-null result, and null is returned.
            if (!string.IsNullOrEmpty(context.LootTableKey))
            {
                Log.TrackInfo("Battle", "Getting loot from  table " + context.LootTableKey);

                List<PackageItem> immediateRewards = new List<PackageItem>();
                immediateRewards.Add(new PackageItem("CUR_Aether", rewards.Aether));
                immediateRewards.Add(new PackageItem("CUR_RP", rewards.RP));

                ItemManager.Instance.AddPackage(new Package(immediateRewards));

                TAExtensionRequestUtility.GetLootTableRewards(Singleton<GameCore>.Instance.SmartFox, (result) =>
                {
                    if (result != null)
                    {
                        panel.Populate(rating, stars, result.rewardItemKeys, result.rewardQuantities, result.otherItemKeys, result.otherItemQuantities);
                    }
                }, context.LootTableKey, stars);
                return null;
            }
            else
            {
                Debug.LogError("No Loot Table Defined for Mob [" + context.MobData.Key + "]");

                List<PackageItem> rewardsWithLimit = new List<PackageItem>();
                int count = 0;
                // Keeps the first stars entries, with null entries still using up a slot: stars 2
                // over items A, null, B keeps only A.
                foreach (PackageItem item in rewards.Items)
                {
                    count++;
                    if (count > stars)
                    {
                        break;
                    }

                    if (item == null)
                    {
                        continue;
                    }

                    rewardsWithLimit.Add(item);
                }

                // Aether and RP are added on top of the item limit, then the trimmed package is
                // granted and returned.
                rewardsWithLimit.Add(new PackageItem("CUR_Aether", rewards.Aether));
                rewardsWithLimit.Add(new PackageItem("CUR_RP", rewards.RP));

                rewards = new Package(rewardsWithLimit);

                ItemManager.Instance.AddPackage(rewards);

                return rewards;
            }
        }
    }
}
