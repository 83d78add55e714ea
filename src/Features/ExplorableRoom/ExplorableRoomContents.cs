/*
 * Tracks the scene roots of one explorable room, identified by a name prefix: a RoomInfo plus
 * GameObjects for level props, mobs and prop manager rules. UpdateFromCurrentScene looks each root
 * up by prefix plus a fixed suffix. It keeps the previously stored object when a lookup finds
 * nothing. It moves found objects to the scene root with a reset transform, renames every held
 * root to its canonical prefixed name, and optionally gives them consecutive sibling indices
 * through a shared counter. The static Add and Find helpers build and search those same names.
 */
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using System;
using Xml;

using UnityEngine;

[Serializable]
public class ExplorableRoomContents
{
    const string LevelPropsGOName = "LevelProps";
    public const string MobsGOName = "Mobs";
    const string PropManagerRulesGOName = "PropManagerRules";

    [SerializeField]
    private string prefix;

    [SerializeField]
    private RoomInfo roomInfo;

    [SerializeField]
    private GameObject levelPropRoot;

    [SerializeField]
    private GameObject propManagerRoot;

    [SerializeField]
    private GameObject mobRoot;

    public bool IsEmpty
    {
        // Only the RoomInfo decides emptiness; the other three roots may be missing while this
        // still reports false.
        get { return (!roomInfo); }
    }

    public string Prefix
    {
        get { return prefix; }
    }

    public RoomInfo RoomInfo
    {
        get { return roomInfo; }
    }

    public GameObject LevelPropRoot
    {
        get { return levelPropRoot; }
    }

    public GameObject PropManagerRoot
    {
        get { return propManagerRoot; }
    }

    public GameObject MobRoot
    {
        get { return mobRoot; }
    }
    
    public ExplorableRoomContents(string prefix)
    {
        this.prefix = prefix;
    }

    /// <summary>
    /// index is shared with the caller. Each root held afterwards consumes one slot, in the order
    /// RoomInfo, level props, mobs, prop manager rules. Example: starting at 3 with all four
    /// present, they get 3, 4, 5 and 6, and index ends at 7.
    /// </summary>
    public void UpdateFromCurrentScene(ref int index, bool sortRoots)
    {
        GameObject go;

        RoomInfo roomInfoTmp = RoomInfo.FindInCurrentScene(Prefix);
        if (roomInfoTmp)
        {
            roomInfo = roomInfoTmp;
            roomInfo.transform.parent = null;
            roomInfo.transform.Reset();
        }
        // This tests the field rather than the lookup result, so a root kept from an earlier call
        // is still renamed and sorted even when it is not found now.
        if (roomInfo)
        {
            roomInfo.name = Prefix + "RoomInfo";
            if (sortRoots)
            {
                roomInfo.transform.SetSiblingIndex(index++);
            }
        }

        // The assignment inside the condition both stores the lookup result in go and tests it, so
        // a failed lookup leaves levelPropRoot unchanged.
        if ((go = FindLevelPropsGO(Prefix)))
        {
            levelPropRoot = go;
            levelPropRoot.transform.parent = null;
            levelPropRoot.transform.Reset();
        }
        if (levelPropRoot)
        {
            levelPropRoot.name = Prefix + LevelPropsGOName;
            if (sortRoots)
            {
                levelPropRoot.transform.SetSiblingIndex(index++);
            }
        }

        if ((go = FindMobsGO(Prefix)))
        {
            mobRoot = go;
            mobRoot.transform.parent = null;
            mobRoot.transform.Reset();
        }
        if (mobRoot)
        {
            mobRoot.name = Prefix + MobsGOName;
            if (sortRoots)
            {
                mobRoot.transform.SetSiblingIndex(index++);
            }
        }

        if ((go = FindPropManagerGO(Prefix)))
        {
            propManagerRoot = go;
            propManagerRoot.transform.parent = null;
            propManagerRoot.transform.Reset();
        }
        if (propManagerRoot)
        {
            propManagerRoot.name = Prefix + PropManagerRulesGOName;
            if (sortRoots)
            {
                propManagerRoot.transform.SetSiblingIndex(index++);
            }
        }
    }

    #region Static Methods

    public static GameObject AddLevelPropsGO(string prefix = null)
    {
        // A null prefix concatenates as an empty string, so the name is just the suffix.
        return new GameObject(prefix + LevelPropsGOName);
    }

    public static GameObject FindLevelPropsGO(string prefix = null)
    {
        return GameObject.Find(prefix + LevelPropsGOName);
    }

    public static GameObject AddMobsGO(string prefix = null)
    {
        return new GameObject(prefix + MobsGOName);
    }

    public static GameObject FindMobsGO(string prefix = null)
    {
        // Necessary to distinguish from Mobs going under QuestRoom
        GameObject go = GameObject.Find(prefix + MobsGOName);
        // A found object that has a parent is rejected and null is returned. Only a top-level
        // match is accepted.
        if(go && !go.transform.parent)
        {
            return go;
        }
        return null;
    }

    public static GameObject AddPropManagerGO(string prefix = null)
    {
        return new GameObject(prefix + PropManagerRulesGOName);
    }

    public static GameObject FindPropManagerGO(string prefix = null)
    {
        return GameObject.Find(prefix + PropManagerRulesGOName);
    }
    #endregion
}
