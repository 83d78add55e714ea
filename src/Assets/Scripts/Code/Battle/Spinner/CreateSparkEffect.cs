using UnityEngine;

// Marks a spark effect placed under a spinner; the spinner shows or hides these with itself.
public class CreateSparkEffect : MonoBehaviour
{
}
