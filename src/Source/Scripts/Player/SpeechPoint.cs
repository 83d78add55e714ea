using UnityEngine;

// Marks the child transform of a player or NPC where speech bubbles appear (found by BasePlayer.SpeechPoint).
public class SpeechPoint : MonoBehaviour
{
}
