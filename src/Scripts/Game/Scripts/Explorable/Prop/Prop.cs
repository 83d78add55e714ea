using System;
using System.Collections.Generic;
using System.Linq;
using InteractionSystem.Manager;
using InteractionSystem.Manager.Rules;
using QuestSystem;
using UnityEngine;
using Bundles;

/// <summary>
/// Component that all objects that we interact with must implement.
/// </summary>
public class Prop : MonoBehaviour {
    [HideInInspector]
    public string propKey = "";
    [HideInInspector]
    public string prefabName = "";
    [HideInInspector]
    public string roomKey = "";
    [HideInInspector]
    public bool isActive = true;
    public bool isUserSaved = false;
    public bool isRoomSaved = false;
    public bool isSpawned = false;
    [HideInInspector]
    public bool onlyForTesting = false;
    public Rule.RuleType ruleTypeToFollow;
    [HideInInspector]
    public RuleLimitPropsInStateByType.PropType propTypeForLimitRule;
    public InteractionSystem.RealtimeTriggerUserData RealtimeTriggerData { get; set; }
    /// <summary>
    /// Supports the flexibility of having more than one pick point on a prop, i.e. the point where spawn projectiles begin
    /// </summary>
    public Transform customInteractionPoint;
    public PropStateMachine stateMachine;
    public Dictionary<string, string> Variables = new Dictionary<string, string>(0);
    /// <summary>
    /// Determines whether this prop has any Item triggers on it.
    /// </summary>
    public bool HasItemTrigger { get; private set; }
    /// <summary>
    /// Determines whether this prop has any Aether triggers on it.
    /// </summary>
    public bool HasAetherTrigger { get; private set; }
    public bool IsInteractive { get; set; }
    [Obsolete("JD: Don't use this, possibly only temp until usage in LocalPlayer gets sorted out")]
    public AIPlayer Ai { get; private set; }
    public SimpleNPCPlayer Npc { get; private set; }
    /// <summary>
    /// The enable for episode.
    /// </summary>
    public EpisodeCode EnableForEpisode;

    /// <summary>
    /// The path.
    /// </summary>
    public string Path
    {
        get
        {
            // Example: roomKey "Hall" and propKey "Door" give "Hall.Door", which is the Path sent
            // with prop quest events.
            return roomKey + "." + propKey;
        }
    }

    /// <summary>
    /// Creates the bundle key.
    /// </summary>
    /// <returns>The bundle key.</returns>
    /// <param name="propType">Prop type.</param>
    public static BundleKey CreateBundleKey(string propType)
    {
        // A null or empty type yields no bundle key instead of one with an empty name.
        if (string.IsNullOrEmpty(propType))
        {
            return null;
        }

        return new BundleKey(BundleType.Prop, propType, null);
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        // Keeps a state machine assigned in the inspector; otherwise the first one found in the
        // children is used.
        if (!stateMachine) stateMachine = GetComponentInChildren<PropStateMachine>();
        // Unity objects convert to true when they exist, so this is true if either item trigger
        // type is present.
        HasItemTrigger = GetComponentInChildren<InteractionSystem.Triggers.TriggerUseItem>() ||
                         GetComponentInChildren<InteractionSystem.Triggers.TriggerUseQuestItem>();
        HasAetherTrigger = GetComponentInChildren<InteractionSystem.Triggers.TriggerUseAether>();
        IsInteractive = true;
        Ai = GetComponentInChildren<AIPlayer>();
        // Npc is null when the AI is missing or is not a SimpleNPCPlayer.
        Npc = Ai as SimpleNPCPlayer;
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
    }

    /// <summary>
    /// This method should be called when a prop should be interactive.
    /// </summary>
    public void SetActive(bool isActive)
    {
        // Activation is refused for test-only props outside test builds and for props outside the
        // current episode; deactivation always goes through.
        if (isActive && onlyForTesting && !GameCore.Instance.InTestEnvironment)
        {
            return;
        }

        if (isActive && !QuestManager.Instance.IsInEpisode(EnableForEpisode))
        {
            return;
        }

        this.isActive = isActive;
        // Only user-saved props are written back to the cache.
        if (isUserSaved)
            PropManager.Instance.UpdateCachedProp(this);

        // The quest event is sent even when the active flag did not change.
        var propActiveChangeEvent = new QuestEvent("PropChangeActive");
        propActiveChangeEvent.Path = Path;
        propActiveChangeEvent.parameters["isActive"] = isActive;
        QuestManager.Instance.ProcessEvent(propActiveChangeEvent);
    }

    /// <summary>
    /// This method should be called when a prop changes state
    /// </summary>
    public void ChangeState(string stateName)
    {
        // The state machine changes first, then the caches, then the quest event, so listeners see
        // the new state. stateMachine must be set.
        stateMachine.ChangeState(stateName);
        PropManager.Instance.UpdatePropInCache(this, stateName);

        if (isUserSaved)
            PropManager.Instance.UpdateCachedProp(this);

        var propActiveChangeEvent = new QuestEvent("PropChangeState");
        propActiveChangeEvent.Path = Path;
        propActiveChangeEvent.parameters["state"] = stateName;
        QuestManager.Instance.ProcessEvent(propActiveChangeEvent);
    }

    /// <summary>
    /// This method instantiate a new prop from parsed user xml.
    /// </summary>
    public static void InitialiseWithUserXml(Transform newParent, Prop prop, XMLNode propNode, string roomKey)
    {
        //Set the position
        prop.InitialiseTransform(newParent, propNode);

        //Attach Definitions
        prop.FromUserXML(propNode, roomKey);
    }

    /// <summary>
    /// This method instantiate a new prop from parsed room xml.
    /// </summary>
    public static Prop InitialiseWithXml(Transform newParent, GameObject propGO, XMLNode propNode)
    {
        Prop prop = propGO.GetComponent<Prop>();

        //Set the Position
        prop.InitialiseTransform(newParent, propNode);
        // The GameObject name and propKey both come from the "key" attribute, so lookups by either
        // agree.
        prop.name = propNode.GetString("key");

        //Attach Definitions
        prop.propKey = prop.name;
        prop.InitialiseDefinition(propNode);

        return prop;
    }

    /// <summary>
    /// Initialises the transform based on the data parsed from xml
    /// </summary>
    void InitialiseTransform(Transform newParent, XMLNode propNode)
    {
        //Assign the parent
        Transform newTransform = transform;
        // The parent is assigned before the xml transform values are applied.
        newTransform.parent = newParent;

        //Assign the transform values
        GameObjectUtil.XMLToTrans(propNode.GetFirstNodeOfType("trans"), newTransform);
    }

    /// <summary>
    /// Initialises the definition based on data parsed in the xml.
    /// </summary>
    void InitialiseDefinition(XMLNode propNode)
    {
        propKey = propNode.GetString("key");
        prefabName = propNode.GetString("prefab");
        isUserSaved = propNode.GetBoolean("isUser");
        isActive = propNode.GetBoolean("isActive", true);
        // A missing "rule" becomes 0 through GetValueOrDefault. "typeForLimitRule" is read only
        // when a rule is set, which matches what ToUserXML writes.
        ruleTypeToFollow = (Rule.RuleType)propNode.GetInteger("rule").GetValueOrDefault();
        if (ruleTypeToFollow != Rule.RuleType.None)
            propTypeForLimitRule = (RuleLimitPropsInStateByType.PropType)propNode.GetInteger("typeForLimitRule").GetValueOrDefault();
    }

    /// <summary>
    /// Convert the prop to xml format with all the info needed to re-instantiate it.
    /// </summary>
    /// <returns>The xml.</returns>
    public XMLNode ToUserXML()
    {
        XMLNode propNode = new XMLNode();
        propNode.ElementName = "prop";

        //Important Attributes
        propNode.SetAttribute("prefab", prefabName);
        propNode.SetAttribute("key", propKey);
        propNode.SetAttribute("isUser", isUserSaved.ToString());
        propNode.SetAttribute("isRoom", isRoomSaved.ToString());
        propNode.SetAttribute("isActive", isActive.ToString());
        propNode.SetAttribute("onlyForTesting", onlyForTesting.ToString());
        // stateMachine must be set, because its current state name is saved here.
        propNode.SetAttribute("state", stateMachine.CurrentState.StateName);
        propNode.SetAttribute("rule", ((int)ruleTypeToFollow).ToString());
        propNode.SetAttribute("episode", ((int)EnableForEpisode).ToString());
        
        // Written only for props that follow a rule, in line with what InitialiseDefinition reads
        // back.
        if (ruleTypeToFollow != Rule.RuleType.None)
            propNode.SetAttribute("typeForLimitRule", ((int)propTypeForLimitRule).ToString());

        //Realtime Data
        if (RealtimeTriggerData != null)
            propNode.AddNode(RealtimeTriggerData.ToUserXML());

        //Position, Rotation and Scale
        propNode.AddNode(GameObjectUtil.TransformToXML(gameObject.transform, true, true, true));
        return propNode;
    }

    /// <summary>
    /// This method initialise this prop based the xml data
    /// </summary>
    private void FromUserXML(XMLNode propNode, string roomKey)
    {
        // A null node leaves the prop untouched, including roomKey and state.
        if (propNode == null) return;

        //Attach the Definition
        InitialiseDefinition(propNode);

        //Testing Props
        onlyForTesting = propNode.GetBoolean("onlyForTesting");
        // A missing "episode" becomes 0 through GetValueOrDefault.
        EnableForEpisode = (EpisodeCode)propNode.GetInteger("episode").GetValueOrDefault();
        // Test-only and out-of-episode props have their GameObject deactivated, but loading still
        // continues and the isActive field is unchanged.
        if (onlyForTesting && !GameCore.Instance.InTestEnvironment)
        {
            gameObject.SetActive(false);
        }

        if (!QuestManager.Instance.IsInEpisode(EnableForEpisode))
        {
            gameObject.SetActive(false);
        }

        // Set after InitialiseDefinition, so Path is complete only from this point.
        this.roomKey = roomKey;

        //Realtime Triggers
        var rtTrigger = propNode.GetFirstNodeOfType("rtTrigger");
        RealtimeTriggerData = InteractionSystem.RealtimeTriggerUserData.FromUserXML(rtTrigger);

        string stateName = propNode.GetString("state");

        //Initialise State machine
        if (stateMachine)
            stateMachine.Initialise(stateName);
    }
}
