/*
 * Declares an empty Unity component; attaching it to a GameObject adds no behaviour.
 */
using UnityEngine;
using Bundles;


public class OfflineVisualAvatar : MonoBehaviour 
{
}
