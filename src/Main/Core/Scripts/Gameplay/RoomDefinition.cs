using Bundles;
using UnityEngine;

public class RoomDefinition : MonoBehaviour
{
    /// <summary>
    /// Euler angles in degrees: pitch 40, yaw 90, no roll.
    /// </summary>
    public Vector3 DefaultCameraAngles = new Vector3(40.0f, 90.0f, 0.0f);

    public Transform spawnPoint;
    public Transform mobSpawnPoint;
    public string roomID;
    public string displayedName;
    public Mesh navmesh;
    public float cameraAngle = 315f;
    public string battleID;

    /// <summary>
    /// Matches a direct child of spawnPoint by name. The fallback is the first child, and
    /// GetChild(0) throws when spawnPoint has none. Returns null when there is no match and
    /// allowDefault is false.
    /// </summary>
    public Transform GetSpawnpoint(string name, bool allowDefault = true)
    {
        var tr = spawnPoint.Find(name);
        if (!tr)
        {
            if(allowDefault)
            {
                tr = spawnPoint.GetChild(0);
            }
        }

        return tr;
    }
    /// <summary>
    /// Picks the child nearest by straight-line distance; on a tie the earlier child wins. Returns
    /// null when the root is unset or empty.
    /// </summary>
    public Transform GetMobSpawnPoint(Vector3 position)
    {
        if (mobSpawnPoint)
        {
            Transform best = null;
            foreach (Transform tr in mobSpawnPoint)
            {
                if (best == null)
                {
                    best = tr;
                    continue;
                }

                if (Vector3.Distance(tr.position, position) < Vector3.Distance(best.position, position))
                {
                    best = tr;
                }
            }
            return best;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Creates a serializable BundleKey for passing
    /// </summary>
    /// <returns>A BundleKey which readies the system to load a given explorable scene</returns>
    public static BundleKey CreateExplorableBundleKey(string roomKey)
    {
        // A null or empty key yields null rather than a key, so callers must check.
        if (string.IsNullOrEmpty(roomKey))
        {
            return null;
        }

        return new BundleKey(BundleType.ExplorableScene, roomKey, null);
    }

    /// <summary>
    /// Creates a serializable BundleKey for passing
    /// </summary>
    /// <returns>A BundleKey which readies the system to load a given battle scene</returns>
    public static BundleKey CreateBattleBundleKey(string roomKey)
    {
        if (string.IsNullOrEmpty(roomKey))
        {
            return null;
        }
        
        return new BundleKey(BundleType.BattleScene, roomKey, null);
    }
}
