/*
 * Keeps a single persistent GameObject carrying an AudioListener and moves it onto a target
 * transform. Create returns null if a listener of this type already exists, and Start keeps the
 * object across scene loads. Each KeepAttached call copies the target's pose only once, so a
 * caller must keep calling it for the listener to follow.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AvatarListenerAdjustment : MonoBehaviour {
    ExplorableRoomCamera roomCamera;

    public static AvatarListenerAdjustment Create()
    {
        if (FindObjectOfType<AvatarListenerAdjustment>())
        {
            return null;
        }

        AvatarListenerAdjustment newListener = new GameObject("Avatar Listener").AddComponent<AvatarListenerAdjustment>();
        newListener.gameObject.AddComponent<AudioListener>();

        return newListener;
    }
    
    void Start () {
        DontDestroyOnLoad(gameObject);
	}

    public void KeepAttachedToPlayer( Transform tf )
    {
        if (tf == null)
            return;
        
        if ( ExplorableRoomLogic.instance != null)
        {
            transform.position = tf.position;
            // The position comes from the player, but the rotation comes from the room's player
            // camera. Nothing moves while no room logic instance exists.
            transform.rotation = ExplorableRoomLogic.instance.playerCamera.transform.rotation;
        }
    }

    public void KeepAttachedToObject( Transform tf )
    {
        if (tf == null)
            return;

        transform.position = tf.position;
        transform.rotation = tf.rotation;
    }
}
