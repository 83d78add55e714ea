/*
 * Records, in a serializable form, the top-level objects that make up an explorable scene, with
 * edit-mode tools that rebuild that record from whatever scene is open. UpdateFromCurrentScene
 * finds the well-known roots by name, moves them to the scene root and renames them. It creates
 * any that are missing except MobSpawnPoints, and can give them sibling positions from one running
 * index that the room and quest-room records keep advancing. It then matches room and quest-room
 * records to the scene, drops empty ones, and sorts every remaining root object into scene, config
 * or junk lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pathfinding;
using System;
using UnityStandardAssets.Effects;
using UnityStandardAssets.ImageEffects;
using QuestSystem;
using Bundles;

/// <summary>
/// Ties together all the important elements of an explorable scene, and provides tools to grab and configure them.
/// </summary>
[ExecuteInEditMode]
public class ExplorableScene : MonoBehaviour
{
    /// <summary>
    /// Object name that GetSceneRoots searches for to include the explorable root in the scene
    /// roots.
    /// </summary>
    public const string Name = "~~ Explorable Scene ~~";
    public const string JunkHeader = "~~ Junk Section ~~";

    [SerializeField]
    ExplorableSceneContents scene;
    public ExplorableSceneContents Scene { get { return scene; } }
}

[Serializable]
public class ExplorableSceneContents
{
    public const string DefaultPrefix = "";
    public const string TutorialPrefix = "Tutorial";

    [SerializeField]
    string key;
    public string Key { get { return key; } }

    [SerializeField]
    GameObject levelRoot;
    public GameObject LevelRoot { get { return levelRoot; } }

    [SerializeField]
    AstarPath pathfinder;
    public AstarPath Pathfinder { get { return pathfinder; } }

    [SerializeField]
    RoomInfo defaultRoomInfo;
    public RoomInfo DefaultRoomInfo { get { return defaultRoomInfo; } }

    [SerializeField]
    GameObject spawnPoints;
    public GameObject SpawnPoints { get { return spawnPoints; } }

    [SerializeField]
    GameObject mobSpawnPoints;
    public GameObject MobSpawnPoints { get { return mobSpawnPoints; } }


    [SerializeField]
    List<ExplorableRoomContents> rooms = new List<ExplorableRoomContents>();
    [SerializeField]
    List<ExplorableQuestRoomContents> questRooms = new List<ExplorableQuestRoomContents>();

    [SerializeField]
    List<GameObject> sceneRoots = new List<GameObject>();
    [SerializeField]
    List<GameObject> configRoots = new List<GameObject>();
    [SerializeField]
    List<GameObject> junkRoots = new List<GameObject>();

    public IEnumerable<GameObject> SceneRoots { get { return sceneRoots; } }
    public IEnumerable<GameObject> ConfigRoots { get { return configRoots; } }
    public IEnumerable<GameObject> JunkRoots { get { return junkRoots; } }

    public IEnumerable<ExplorableRoomContents> Rooms { get { return rooms; } }
    public IEnumerable<ExplorableQuestRoomContents> QuestRooms { get { return questRooms; } }

    public void UpdateFromCurrentScene()
    {
        // Non-sorting overload; the index is a local throwaway that is never used.
        int junkRoot = 0;
        UpdateFromCurrentScene(ref junkRoot, false);
    }
    /// <summary>
    /// The caller's index advances once per root that is placed, so it ends up after the last one
    /// and the caller can keep numbering from it.
    /// </summary>
    public void UpdateFromCurrentScene(ref int index)
    {
        UpdateFromCurrentScene(ref index, true);
    }

    /// <summary>
    /// A null prefix selects the default room; Find returns null when no record matches and the
    /// first one when several do.
    /// </summary>
    public ExplorableRoomContents GetRoom(string prefix = null)
    {
        return rooms.Find(p => p.Prefix == (prefix ?? DefaultPrefix));
    }
    public ExplorableQuestRoomContents GetQuestRoom(string questKey)
    {
        return questRooms.Find(k => k.QuestKey == questKey);
    }

    /// <summary>
    /// Builds a new list, scene roots first and then junk roots, with duplicates kept.
    /// </summary>
    public List<GameObject> ConcatenateSceneAndJunkRoots()
    {
        List<GameObject> all = new List<GameObject>(sceneRoots);
        all.AddRange(junkRoots);
        return all;
    }

    public bool IsSceneOrJunkRoot(GameObject go)
    {
        return sceneRoots.Contains(go) || junkRoots.Contains(go);
    }
    public bool IsConfigRoot(GameObject go)
    {
        return configRoots.Contains(go);
    }

    /// <summary>
    /// The default configuration comes first, so its room record is updated, and its roots are
    /// ordered, before the tutorial one.
    /// </summary>
    public static string[] GetAllRoomConfigPrefixes()
    {
        return new string[]
        {
            DefaultPrefix,
            TutorialPrefix,
        };
    }

    /// <summary>
    /// Returns null when the scene has no room infos; otherwise looks up the entry under the
    /// default prefix.
    /// </summary>
    public static RoomInfo GetDefaultExplorableRoom()
    {
        var allRooms = RoomInfo.FindAllInCurrentScene();
        if (allRooms == null || allRooms.Count <= 0)
        {
            return null;
        }

        return allRooms[DefaultPrefix];
    }


    private void UpdateFromCurrentScene(ref int index, bool sortRoots)
    {
        /// grab the Level
        GameObject roomRoot;
        // GameObject.Find only returns active objects, so an inactive "Level" is not picked up and
        // the previous reference, or a new object, is used.
        if (roomRoot = GameObject.Find("Level"))
        {
            levelRoot = roomRoot;
            levelRoot.transform.parent = null;
            levelRoot.transform.Reset();
        }

        // clean up from upgrades
        if (!levelRoot)
        {
            levelRoot = new GameObject();
        }
        // Guarantees a fog controller somewhere under Level, adding it to the root itself when
        // none is found.
        if (!levelRoot.GetComponentInChildren<RoomFogController>())
        {
            levelRoot.AddComponent<RoomFogController>();
        }

        // rename to "Level"
        levelRoot.name = "Level";
        // sort roots
        if (sortRoots) levelRoot.transform.SetSiblingIndex(index++);

        /// grab the Pathfinder, from Level or root scene
        GameObject pathfinderRoot;
        AstarPath pathfinder;
        // The local variable shadows the field, hence the explicit this.pathfinder below; an
        // object named "Pathfinder" without an AstarPath is ignored.
        if (pathfinderRoot = GameObject.Find("Pathfinder"))
        {
            if (pathfinder = pathfinderRoot.GetComponent<AstarPath>())
            {
                this.pathfinder = pathfinder;
                this.pathfinder.transform.parent = null;
                this.pathfinder.transform.Reset();
            }
        }

        // clean up from upgrades
        if (!this.pathfinder)
        {
            var go = new GameObject();
            this.pathfinder = go.AddComponent<AstarPath>();
        }
        // rename to "Pathfinder"
        this.pathfinder.name = "Pathfinder";
        // sort roots
        if (sortRoots) this.pathfinder.transform.SetSiblingIndex(index++);


        // grab the SpawnPoints
        GameObject pathfinderSpawns;
        if (pathfinderSpawns = GameObject.Find("SpawnPoints"))
        {
            spawnPoints = pathfinderSpawns;
            spawnPoints.transform.parent = null;
            spawnPoints.transform.Reset();
        }

        if (!spawnPoints)
        {
            spawnPoints = new GameObject();
        }
        // rename to "SpawnPoints"
        spawnPoints.name = "SpawnPoints";
        // sort roots
        if (sortRoots) spawnPoints.transform.SetSiblingIndex(index++);


        // grab the MobSpawnPoints
        GameObject mobSpawnPointsRoot;
        if (mobSpawnPointsRoot = GameObject.Find("MobSpawnPoints"))
        {
            mobSpawnPoints = mobSpawnPointsRoot;
            mobSpawnPoints.transform.parent = null;
            mobSpawnPoints.transform.Reset();
        }

        // Unlike the other roots, MobSpawnPoints is not created when missing, so it can stay null
        // and takes no sibling slot.
        if (mobSpawnPoints)
        {
            // rename to "MobSpawnPoints"
            mobSpawnPoints.name = "MobSpawnPoints";
            // sort roots
            if (sortRoots) mobSpawnPoints.transform.SetSiblingIndex(index++);
        }



        // grab the RoomInfo from Room or root scene
        RoomInfo roomInfo = RoomInfo.FindInCurrentScene();

        // update Key
        if (roomInfo)
        {
            // The key is only updated when a RoomInfo is found; otherwise it keeps its previous
            // value.
            key = roomInfo.roomID;

            defaultRoomInfo = roomInfo;
            defaultRoomInfo.transform.parent = null;
            defaultRoomInfo.transform.Reset();
        }

        // clean up from upgrades
        if (!defaultRoomInfo)
        {
            defaultRoomInfo = RoomInfo.AddToScene();
        }

        // update/add our room prefixes
        var prefixes = GetAllRoomConfigPrefixes();
        // Every known prefix gets a record, creating one if needed, and each record updates itself
        // while continuing the shared index.
        for (int i = 0; i < prefixes.Length; i++)
        {
            string prefix = prefixes[i];

            var room = GetRoom(prefix);
            if (room == null)
            {
                room = new ExplorableRoomContents(prefix);
                rooms.Add(room);
            }

            room.UpdateFromCurrentScene(ref index, sortRoots);
        }

        // Iterates backwards so RemoveAt does not shift unvisited entries; this also drops records
        // created above that found nothing.
        for (int i = rooms.Count - 1; i >= 0; i--)
        {
            if (rooms[i].IsEmpty)
            {
                rooms.RemoveAt(i);
            }
        }


        var allQuestRooms = QuestRoom.FindAllInCurrentScene();
        // Keys are sorted so quest rooms take sibling slots in a stable order, whatever order the
        // dictionary returns.
        foreach (var questKey in allQuestRooms.Keys.OrderBy(k => k))
        {
            var room = GetQuestRoom(questKey);
            if (room == null)
            {
                room = new ExplorableQuestRoomContents(questKey);
                questRooms.Add(room);
            }

            room.UpdateFromCurrentScene(allQuestRooms[questKey], ref index, sortRoots);
        }

        for (int i = questRooms.Count - 1; i >= 0; i--)
        {
            if (questRooms[i].IsEmpty)
            {
                questRooms.RemoveAt(i);
            }
        }


        // Scene and config lists are rebuilt from scratch each time, while junk roots, below,
        // accumulate across runs.
        sceneRoots.Clear();
        {
            var all = GetSceneRoots();
            foreach (var go in all)
            {
                if (!sceneRoots.Contains(go))
                {
                    sceneRoots.Add(go);
                }
            }

            Utils.RemoveDefault(ref sceneRoots);
        }

        configRoots.Clear();
        {
            var all = GetConfigRoots();
            foreach (var go in all)
            {
                if (!configRoots.Contains(go))
                {
                    configRoots.Add(go);
                }
            }

            Utils.RemoveDefault(ref configRoots);
        }

        // update JunkRoots
        {
            var all = GetJunkRoots();
            foreach (var go in all)
            {
                if (!junkRoots.Contains(go))
                {
                    junkRoots.Add(go);
                }
            }

            // Must come after the two rebuilds above: anything now classed as a scene or config
            // root is taken out of junk.
            junkRoots.RemoveAll(g => sceneRoots.Contains(g) || configRoots.Contains(g));

            Utils.RemoveDefault(ref junkRoots);
        }
    }

    /// <summary>
    /// Level, SpawnPoints and MobSpawnPoints are added without checks, so a null MobSpawnPoints
    /// enters the list here.
    /// </summary>
    private IEnumerable<GameObject> GetSceneRoots()
    {
        var sceneRoots = new List<GameObject>();

        // grab explorableRoot
        {
            var explorableRoot = GameObject.Find(ExplorableScene.Name);
            if (explorableRoot)
            {
                sceneRoots.Add(explorableRoot);
            }
        }

        sceneRoots.Add(LevelRoot);
        if (Pathfinder)
        {
            sceneRoots.Add(Pathfinder.gameObject);
        }
        if (DefaultRoomInfo)
        {
            sceneRoots.Add(DefaultRoomInfo.gameObject);
        }
        sceneRoots.Add(SpawnPoints);
        sceneRoots.Add(MobSpawnPoints);

        return sceneRoots;
    }
    /// <summary>
    /// For each room the RoomInfo object is added only if it exists, but its three roots are added
    /// unconditionally; quest rooms add only their QuestRoom object.
    /// </summary>
    private List<GameObject> GetConfigRoots()
    {
        var configRoots = new List<GameObject>();
        // grab other room configurations (kept out of the original scene to clear clutter and deal with cycles)
        {
            // update RoomConfigurations
            foreach (var room in rooms)
            {
                if (room.RoomInfo)
                {
                    configRoots.Add(room.RoomInfo.gameObject);
                }
                configRoots.Add(room.LevelPropRoot);
                configRoots.Add(room.PropManagerRoot);
                configRoots.Add(room.MobRoot);
            }

            foreach (var room in questRooms)
            {
                if (room.QuestRoom)
                {
                    configRoots.Add(room.QuestRoom.gameObject);
                }
            }
        }

        return configRoots;
    }
    /// <summary>
    /// Junk is every object returned by GameObjectUtil.FindAllOrphanedGameObjects that is in
    /// neither list; the filter is evaluated lazily when the caller enumerates it.
    /// </summary>
    private IEnumerable<GameObject> GetJunkRoots()
    {
        var objs = GetConfigRoots();
        objs.AddRange(GetSceneRoots());

        var all = GameObjectUtil.FindAllOrphanedGameObjects();
        return all.Where(go => !objs.Contains(go));
    }
}
