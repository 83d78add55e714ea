/*
 * Empty MonoBehaviour; its constructor and body add no behaviour.
 */
using UnityEngine;

public class AvatarBase : MonoBehaviour {
    public AvatarBase() {
    }
}
