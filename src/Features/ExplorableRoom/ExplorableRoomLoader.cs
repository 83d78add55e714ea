/*
 * Requests an explorable room's configuration from the SmartFox server extension and merges the
 * replies into XML that PropManager caches. LoadRoom sends GET_ROOM_CONFIG with the room key and
 * the active quest keys. Its handler merges the quest props, then rebuilds the room config by
 * layering room-variable props, quest props and user props over the base, and sets IsLoaded last.
 * LoadRoomQuest is refused until then, and it appends one quest's props. LoadPropDefnitions
 * fetches prop XML and caches dialogue graphs. Each request adds a listener that removes itself
 * once a reply with its command arrives.
 */
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using System;
using System.Collections.Generic;
using Xml;
using UnityEngine;
using BeldaRel;
using System.Linq;
using System.Text;
using InteractionSystem.Manager;

public class ExplorableRoomLoader
{
    #region Public Properties

    public XMLNode config
    {
        get { return roomConfigBase; }
    }

    public XMLNode userConfig
    {
        get { return userConfigBase; }
    }

    public XMLNode questConfig
    {
        get { return questConfigBase; }
    }

    public string MusicID { get; private set; }

    public bool IsLoaded { get; private set; }

    public bool IsQuestLoaded { get; private set; }
    #endregion
    #region Private Properties

    private Sfs2X.SmartFox smartFox
    {
        // The instance is resolved through the getter on every access instead of being stored, so
        // it follows whatever the getter returns at that moment.
        get { return smartFoxGetter(); }
    }
    
    #endregion

    #region Private Members

    private Func<SmartFox> smartFoxGetter;

    private XMLNode roomConfigBase;
    private XMLNode userConfigBase;
    /// <summary>
    /// Accumulates quest props across responses. Only ParseQuestRoomConfig creates it, and only
    /// when it is null.
    /// </summary>
    private XMLNode questConfigBase;

    /// <summary>
    /// TargetRoom appears only in log text. TargetConfig is the key sent with later quest requests
    /// and used when caching in PropManager.
    /// </summary>
    private string TargetRoom;
    private string TargetConfig;
    #endregion

    #region Constructors

    public ExplorableRoomLoader(Func<SmartFox> smartFoxGetter)
    {
        this.smartFoxGetter = smartFoxGetter;
    }
    #endregion

    #region Base Extention Handling

    /// <summary>
    /// Loads the room from the SFS server. If called in rapid succession, the last request will be handled with previous ones ignored.
    /// </summary>
    /// <param name="serverRoomName">Name of the room as server sees it</param> 
    /// <param name="configRoomKey">Key of the room given by XML</param>
    /// <param name="activeQuestKeys">Keys of the quests currently active for the player</param>

    public bool LoadRoom(string serverRoomName, string configRoomKey, string[] activeQuestKeys = null)
    {
        // Returns false without sending anything when SmartFox has no current user.
        if (smartFox.MySelf == null)
        {
            return false;
        }

        TargetRoom = serverRoomName;
        TargetConfig = configRoomKey;

        var param = new SFSObject();
        param.PutUtfString("ROOM_KEY", configRoomKey);

        if(activeQuestKeys == null)
        {
            // The server receives an empty QUESTS array rather than no QUESTS entry at all.
            activeQuestKeys = new string[0];
        }
        param.PutUtfStringArray("QUESTS", activeQuestKeys);

        smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetRoomConfigExtensionResponse);           
        smartFox.Send(new ExtensionRequest("GET_ROOM_CONFIG", param));

        // Clear the results of previous loads as we wait for a new config
        roomConfigBase = null;
        userConfigBase = null;

        Debug.Log("[ExrLoad] Cleared room config and user room config and waiting to load for room=" + TargetConfig);

        // Reset here so LoadRoomQuest refuses until the new response has run through
        // parseRoomConfig.
        IsLoaded = false;

        return true;
    }

    /// <summary>
    /// Loads the quest room from the SFS server. If called in rapid succession, the last request will be handled with previous ones ignored.
    /// </summary>
    /// <param name="questKey">Key of the quest to append to the current room</param>
    public void LoadRoomQuest(string questKey)
    {
        if(!IsLoaded)
        {
            // To avoid race conditions, always load base config first
            Debug.LogError("[" + GetType().Name + "] Cannot load quest=" + questKey + " for room=" + TargetRoom + ", base room config not yet loaded");
            return;
        }

        // Reuses GET_ROOM_CONFIG for the room key stored by the last LoadRoom, with only this
        // quest. Its handler merges just QUEST_CONFIG and does not rebuild roomConfigBase.
        var param = new SFSObject();
        param.PutUtfString("ROOM_KEY", TargetConfig);
        param.PutUtfStringArray("QUESTS", new string[] { questKey });

        smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetQuestRoomConfigExtensionResponse);
        smartFox.Send(new ExtensionRequest("GET_ROOM_CONFIG", param));

        // Stays false until the quest handler has merged and cached the reply.
        IsQuestLoaded = false;
    }

    public void LoadPropDefnitions(List<string> propKeys)
    {
        // A null or empty list sends nothing and adds no listener.
        if (propKeys != null && propKeys.Count > 0)
        {
            var param = new SFSObject();
            param.PutUtfStringArray("PROPS", propKeys.ToArray());

            smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetPropDefintionsExtensionResponse);
            smartFox.Send(new ExtensionRequest("GET_PROP_DEFINITIONS", param));
        }
    }

    /// <summary>
    /// Searches the merged room config first, then the accumulated quest config. The first node
    /// whose key matches wins, and null is returned when neither holds the key or nothing has
    /// loaded yet.
    /// </summary>
    public XMLNode GetPropNode(string propKey)
    {
        if (roomConfigBase != null)
        {
            List<XMLNode> props = roomConfigBase.GetNodesOfType("prop");
            foreach (XMLNode propNode in props)
            {
                if (propNode.GetString("key") == propKey)
                {
                    return propNode;
                }
            }
        }
        // This edge case does occur, for test rooms the world_quest cannot be appended directly, so fallback on questConfigBase
        if (questConfigBase != null)
        {
            List<XMLNode> questProps = questConfigBase.GetNodesOfType("prop");
            foreach (XMLNode propNode in questProps)
            {
                if (propNode.GetString("key") == propKey)
                {
                    return propNode;
                }
            }
        }
        return null;
    }

    private void OnGetRoomConfigExtensionResponse(BaseEvent evt)
    {
        // EXTENSION_RESPONSE fires for every extension reply, so the command name filters out
        // responses meant for other requests.
        if ((string)evt.Params["cmd"] == "GET_ROOM_CONFIG")
        {
            smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetRoomConfigExtensionResponse);

            var resObj = (SFSObject)evt.Params["params"];
            roomConfigBase = resObj.GetUtfStringOrArray("ROOM_CONFIG").convert();
            userConfigBase = resObj.GetUtfStringOrArray("USER_CONFIG").convert();
            XMLNode tmpQuestConfig = resObj.GetUtfStringOrArray("QUEST_CONFIG").convert();

            // Quest props must be merged before parseRoomConfig, because that step overlays
            // questConfigBase onto the room config.
            ParseQuestRoomConfig(tmpQuestConfig);

            parseRoomConfig();

            Debug.Log("[ExrLoad] Loaded room config for room=" + TargetConfig + ": " + roomConfigBase);
            Debug.Log("[ExrLoad] Loaded user room config for room=: " + TargetConfig + ": " + userConfigBase);
            Debug.Log("[ExrLoad] Loaded quest room config for room=: " + TargetConfig + ": " + questConfigBase);
        }
    }

    private void OnGetQuestRoomConfigExtensionResponse(BaseEvent evt)
    {
        if ((string)evt.Params["cmd"] == "GET_ROOM_CONFIG")
        {
            smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetQuestRoomConfigExtensionResponse);

            var resObj = (SFSObject)evt.Params["params"];
            XMLNode tmpQuestConfig = resObj.GetUtfStringOrArray("QUEST_CONFIG").convert();

            ParseQuestRoomConfig(tmpQuestConfig);

            // Only the quest config is recached here; roomConfigBase keeps the merge from the last
            // LoadRoom.
            PropManager.Instance.CacheQuestRoomConfig(TargetConfig, questConfigBase);

            IsQuestLoaded = true;

            Debug.Log("[ExrLoad] Appended quest room config for room=" + TargetConfig + ": " + questConfigBase);
        }
    }
    
    private void OnGetPropDefintionsExtensionResponse(BaseEvent evt)
    {
        if ((string)evt.Params["cmd"] == "GET_PROP_DEFINITIONS")
        {
            smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetPropDefintionsExtensionResponse);

            var resObj = (SFSObject)evt.Params["params"];
            var xmlResults = resObj.GetUtfStringArray("PROPS");

            foreach (string xmlText in xmlResults)
            {
                // Each PROPS entry is one prop's XML. Every beldarel child becomes its own
                // ExecutionGraph cached under the prop's key attribute, so a prop with two such
                // children calls CacheDialogue twice.
                XMLNode propNode = xmlText.convert();
                var propKey = propNode.GetAttribute("key");
                foreach (XMLNode e in propNode.GetNodesOfType("beldarel"))
                {
                    ExecutionGraph graph = new ExecutionGraph();
                    graph.FromXML(e);

                    PropManager.Instance.CacheDialogue(propKey, graph);
                }
            }
        }
    }
      
    /// <summary>
    /// A linear scan that returns the first node whose key matches, or null when there is no match.
    /// </summary>
    XMLNode findNodeByKey(List<XMLNode> list, string key)
    {
        foreach (XMLNode node in list)
        {
            if (node.GetString("key") == key)
            {
                return node;
            }
        }
        return null;
    }

    /// <summary>
    /// Props under every room node replace any existing quest prop with the same key, or are simply
    /// added, and a Copy is inserted rather than the reply's node. Example: with prop A already
    /// stored and a reply holding A and B, the old A is removed and the new A and B are added,
    /// leaving two props.
    /// </summary>
    private void ParseQuestRoomConfig(XMLNode newQuestConfig)
    {
        if (questConfigBase == null)
        {
            questConfigBase = new XMLNode("props");
        }
        List<XMLNode> questProps = questConfigBase.GetNodesOfType("prop");

        var rooms = newQuestConfig.GetNodesOfType("room");
        foreach (XMLNode roomNode in rooms)
        {
            foreach (XMLNode p in roomNode.GetNodesOfType("prop"))
            {
                XMLNode nodeToReplace = findNodeByKey(questProps, p.GetString("key"));

                questConfigBase.RemoveNode(nodeToReplace);
                questConfigBase.AddNode(p.Copy());
            }
        }
    }

    private void parseRoomConfig()
    {
        // A snapshot of the base props used for key lookups in the first two passes. It is re-read
        // before the user pass so user props can match props inserted earlier. The layers apply in
        // order, base, room variables, quests, user, and a later layer wins on a shared key.
        List<XMLNode> allRoomProps = roomConfigBase.GetNodesOfType("prop");

        // Check for props that have been seeded to room by TWA
        if (smartFox.LastJoinedRoom != null)
        {
            var rvs = smartFox.LastJoinedRoom.GetVariables();
            foreach (RoomVariable variable in rvs)
            {
                // Each room variable with the PRP_ prefix carries one prop's XML, which replaces
                // the base prop with the same key.
                if (variable.Name.StartsWith("PRP_"))
                {
                    XMLNode p = variable.GetStringValue().convert();
                    XMLNode nodeToReplace = findNodeByKey(allRoomProps, p.GetString("key"));
                    roomConfigBase.RemoveNode(nodeToReplace);
                    roomConfigBase.AddNode(p);
                }
            }
        }

        // Insert quest props
        foreach (XMLNode p in questConfigBase.GetNodesOfType("prop"))
        {
            XMLNode nodeToReplace = findNodeByKey(allRoomProps, p.GetString("key"));

            roomConfigBase.RemoveNode(nodeToReplace);
            roomConfigBase.AddNode(p.Copy());
        }

        // Check for props effected by user
        allRoomProps = roomConfigBase.GetNodesOfType("prop");
        foreach (XMLNode up in userConfigBase.GetNodesOfType("prop"))
        {
            XMLNode rp = findNodeByKey(allRoomProps, up.GetString("key"));
            // It's posisble some props are in user, but not actually in the room. Ignore those for now.
            if (rp != null)
            {
                // Switch in roomProp for userProp
                XMLNode nodeToInsert = up.Copy();
                // The user copy takes rule and typeForLimitRule from the room prop, so these two
                // attributes always come from the room side.
                nodeToInsert.SetAttribute("rule", rp.GetAttribute("rule"));
                nodeToInsert.SetAttribute("typeForLimitRule", rp.GetAttribute("typeForLimitRule"));
                roomConfigBase.RemoveNode(rp);
                roomConfigBase.AddNode(nodeToInsert);
            }
        }

        MusicID = roomConfigBase.GetAttribute("music_id");
        // The merged room config is cached together with the raw user and quest configs.
        PropManager.Instance.CacheRoomConfig(TargetConfig, roomConfigBase, userConfigBase, questConfigBase);

        // Set last, so the LoadRoomQuest gate opens only after the merged config has been cached.
        IsLoaded = true;
    }
    #endregion
}
