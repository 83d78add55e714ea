/*
 * Holds a serialized quest key and the QuestRoom found for it. When refreshed from the current
 * scene, it moves that room to the scene's top level.
 */
using InteractionSystem.Manager;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using System;
using Xml;

using UnityEngine;
using QuestSystem;
using BeldaRel;

[Serializable]
public class ExplorableQuestRoomContents
{
    [SerializeField]
    private string questKey;

    [SerializeField]
    private QuestRoom questRoom;

    public bool IsEmpty
    {
        get
        {
            // The contents count as empty when no room is set, or when the room now reports a
            // different quest key than the one stored, so a stale room is treated as empty.
            return (!questRoom || questKey != questRoom.GetQuestKey());
        }
    }

    public string QuestKey
    {
        get { return questKey; }
    }

    public QuestRoom QuestRoom
    {
        get { return questRoom; }
    }

    public ExplorableQuestRoomContents(string questKey)
    {
        this.questKey = questKey;
    }

    public void UpdateFromCurrentScene(QuestRoom questRoom, ref int index, bool sortRoots)
    {
        this.questRoom = questRoom;
        if (this.questRoom != null)
        {
            // The room is detached to the scene root and its transform is reset. With sortRoots it
            // takes the next sibling slot and advances the caller's shared index, so several roots
            // can be ordered in sequence.
            this.questRoom.transform.parent = null;
            this.questRoom.transform.Reset();
            if (sortRoots)
            {
                this.questRoom.transform.SetSiblingIndex(index++);
            }
        }
    }
}
