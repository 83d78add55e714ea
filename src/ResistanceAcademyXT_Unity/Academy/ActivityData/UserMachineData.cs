/*
 * Supplies the activity-specific part of a user's progress record, kept in the details XML node
 * that UserActivityData serializes. The theme machine version keeps two flags and a list of
 * claimed reward question IDs. It writes these as attributes and child nodes and restores them on
 * read. The workbook version adds nothing in either direction.
 */
using Sfs2X.Entities.Data;
using System.Collections.Generic;

namespace ResistanceAcademy
{
    public class UserThemeMachineData : UserActivityData
    {
        private const string RewardClaimedNodeName = "RewardClaimed";
        private const string RewardIdAttributeName = "Id";
        private const string ClaimedAllAttributeName = "ClaimedAll";
        private const string UnlockedNextAttributeName = "UnlockedNext";

        public bool ClaimedAllRewards { get; private set; }
        public bool UnlockedNextActivity { get; private set; }
        /// <summary>
        /// Kept free of duplicates by AddRewardClaimed. The property returns this same list object,
        /// so callers can change it directly.
        /// </summary>
        List<int> rewardQuestionIds = new List<int>();
        public List<int> RewardQuestionIds
        {
            get { return rewardQuestionIds; }
        }

        /// <summary>
        /// Adding an ID that is already present is ignored; adding 4 twice leaves a single 4.
        /// </summary>
        public void AddRewardClaimed(int id)
        {
            if (!rewardQuestionIds.Contains(id))
            {
                rewardQuestionIds.Add(id);
            }
        }

        public void SetAllRewardsClaimed()
        {
            ClaimedAllRewards = true;
        }

        public void SetUnlockedNextActivity()
        {
            UnlockedNextActivity = true;
        }

        protected override void AddToDetailsNode(XMLNode node)
        {
            if (node == null) return;

            // The flags are written as bool.ToString text, "True" or "False".
            node.SetAttribute(ClaimedAllAttributeName, ClaimedAllRewards.ToString());
            node.SetAttribute(UnlockedNextAttributeName, UnlockedNextActivity.ToString());

            // Each ID becomes its own RewardClaimed child, with the ID in an Id attribute.
            for (int i = 0; i < rewardQuestionIds.Count; i++)
            {
                XMLNode child = new XMLNode(RewardClaimedNodeName);
                child.SetAttribute(RewardIdAttributeName, rewardQuestionIds[i].ToString());
                node.AddNode(child);
            }
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
            if (node == null) return;

            // Both reads pass false as the default for a missing attribute.
            ClaimedAllRewards = node.GetBoolean(ClaimedAllAttributeName, false);
            UnlockedNextActivity = node.GetBoolean(UnlockedNextAttributeName, false);
            // A fresh list replaces the old one, so reading overwrites earlier claims instead of
            // adding to them.
            rewardQuestionIds = new List<int>();
            List<XMLNode> rewardNodes = node.GetNodesOfType(RewardClaimedNodeName);
            foreach (XMLNode child in rewardNodes)
            {
                // A missing Id reads as -1 and is skipped, so only non-negative IDs are kept.
                // Repeated IDs in the XML stay repeated, because this path bypasses
                // AddRewardClaimed.
                int id = child.GetInteger(RewardIdAttributeName, -1);
                if (id > -1)
                {
                    rewardQuestionIds.Add(id);
                }
            }
        }
    }

    public class UserWorkbookData : UserActivityData
    {
        protected override void AddToDetailsNode(XMLNode node)
        {
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
        }
    }
}
